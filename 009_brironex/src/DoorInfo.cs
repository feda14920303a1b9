/*
 * Serializable door record: name, controller id, open time and optional color.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class DoorInfo
    {
        [DataMember] public string name;
        [DataMember] public int controllerid;
        [DataMember] public int opentime;
        [DataMember] public int? color;
    }
}
