/*
 * Serializable record of an activity's id, caption and svgicon string.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class ActivityInfo
    {
        [DataMember] public int activityid;
        [DataMember] public string caption;
        [DataMember] public string svgicon;
    }
}
