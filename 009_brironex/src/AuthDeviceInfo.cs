/*
 * Serializable authentication-device record: name, id, door open time, optional color and show
 * flag.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class AuthDeviceInfo
    {
        [DataMember] public string name;
        [DataMember] public int authentdeviceid;
        [DataMember] public short mobileappdooropentime;
        [DataMember] public int? color;
        [DataMember] public bool show;
    }
}
