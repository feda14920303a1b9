/*
 * Serializable pair of an activity id and its caption.
 */
using System;
using System.Runtime.Serialization;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class ActivityIdAndCaption
    {
        [DataMember] public int activityid;
        [DataMember] public string caption;
    }
}
