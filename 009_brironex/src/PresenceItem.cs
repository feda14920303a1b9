using System;
using System.Runtime.Serialization;
namespace brironex
{
    /// <summary>
    /// One presence interval of a person, raw and rounded.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PresenceItem
    {
        [DataMember] public int activityid;

        /// <summary>
        /// réálná raw/skutečná/načipnutá data
        /// </summary>

        [DataMember] public DateTime? rawfrom;

        /// <summary>
        /// Null means the interval has no recorded end.
        /// </summary>
        [DataMember] public DateTime? rawto;

        /// <summary>
        /// data reflektující aktuální zaokrouhlení
        /// </summary>

        [DataMember] public DateTime? processedfrom;

        /// <summary>
        /// Null here when the raw end is also missing.
        /// </summary>
        [DataMember] public DateTime? processedto;

        /// <summary>
        /// případné jiné informace
        /// </summary>

        [DataMember] public int? vacationid;

        /// <summary>
        /// Set when the interval comes from a holiday rather than a vacation.
        /// </summary>
        [DataMember] public int? holidayid;

        [DataMember] public string note;

        [DataMember] public int? areaid;
    }
}
