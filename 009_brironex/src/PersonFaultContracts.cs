/*
 * Empty fault types signalling a person that wasn't found or wasn't specified.
 */
using System;
using System.Runtime.Serialization;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class PersonNotFoundFault { }

    [Serializable]
    [DataContract]
    public class PersonNotSpecifiedFault { }
}
