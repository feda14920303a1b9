/*
 * Serializable vacation record whose daypart is derived from the fractional start and end times.
 */
using System;
using System.Runtime.Serialization;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class VacationInfo
    {
        [DataMember] public DateTime datefrom;
        [DataMember] public DateTime dateto;
        [DataMember] public decimal timefrom;
        [DataMember] public decimal timeto;
        [DataMember] public int activityid;
        [DataMember] public string note;
        /// <summary>
        /// SecondPart if timefrom isn't 0, else FirstPart if timeto isn't 1, else empty. For
        /// example, 0.5–1 gives SecondPart and 0–0.5 gives FirstPart. The setter discards incoming
        /// values.
        /// </summary>
        [DataMember]
        public string daypart
        {
            get
            {
                return
                    timefrom != 0.0m ? "SecondPart" :
                    timeto != 1.0m ? "FirstPart" :
                    "";
            }
            set
            {
            }
        }
    }
}
