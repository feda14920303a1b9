/*
 * Serializable per-activity total: id, caption, svgicon and the summed duration.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class ActivitySum
    {
        [DataMember] public int activityid;
        [DataMember] public string caption;
        [DataMember] public string svgicon;
        [DataMember] public TimeSpan sum;
    }
}
