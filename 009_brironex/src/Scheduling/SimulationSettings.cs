using System;
using System.Runtime.Serialization;

namespace brironex.Scheduling
{
    /// <summary>
    /// How NetworkSimulation treats the network: normal, or swinging between OnTime connected and
    /// OffTime disconnected.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SimulationSettings
    {
        public enum SimulationType
        {
            Normal,
            NetworkSwinging,
        }

        [DataMember] public SimulationType Type;
        [DataMember] public TimeSpan OnTime;
        [DataMember] public TimeSpan OffTime;
    }
}
