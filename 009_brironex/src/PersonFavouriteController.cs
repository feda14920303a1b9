/*
 * Serializable favourite controller: its id, open time and optional color.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class PersonFavouriteController
    {
        [DataMember] public int controllerid;
        [DataMember] public int opentime;
        [DataMember] public int? color;
    }
}
