/*
 * Serializable pair of an area id and its caption.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class AreaAndCaption
    {
        [DataMember] public int areaid;
        [DataMember] public string caption;
    }
}
