/*
 * Serializable favourite authentication device: its id and optional color.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class PersonFavouriteAuthentDevice
    {
        [DataMember] public int authentdeviceid;
        [DataMember] public int? color;
    }
}
