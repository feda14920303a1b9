/*
 * Serializable snapshot of one person: name, team, current activity with icon and nullable start,
 * area, and optional person group.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class PersonState
    {
        [DataMember] public string firstname;
        [DataMember] public string lastname;
        [DataMember] public int teamid;
        [DataMember] public string teamname;
        [DataMember] public string activitycaption;
        [DataMember] public string activitysvgicon;
        [DataMember] public DateTime? activitystart;
        [DataMember] public string area;
        [DataMember] public int? persongroupid;
        [DataMember] public string persongroupname;
    }
}
