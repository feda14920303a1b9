/*
 * Serializable permission set holding a single nfcmanagement flag.
 */
using System;
using System.Runtime.Serialization;
namespace brironex
{
    [Serializable]
    [DataContract]
    public class UserPermissions
    {
        [DataMember] public bool nfcmanagement;
    }
}
