/*
 * Serializable pairing of UsedActivity entries with PresenceItem entries.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class ActivityList
    {
        [DataMember] public UsedActivity[] UsedActivities;
        [DataMember] public PresenceItem[] Presence;
    }
}
