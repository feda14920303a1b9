using System;

namespace csbeheresrv.Licensing
{
    /// <summary>
    /// What the customer notes about this installation: Item1 is the customer's external id,
    /// Item2 a note.
    /// </summary>
    [Serializable]
    public class LicenceClientProperties : Tuple<string, string>
    {
        public LicenceClientProperties(string customerExternalID, string customerNote) : base(customerExternalID, customerNote)
        {
        }
    }
}
