/*
 * Pass record holding an authentdevice string and a timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace brironex
{
    public class PassInformation
    {
        [DataMember]
        public string authentdevice { get; set; }

        [DataMember]
        public DateTime datetime { get; set; }
    }
}
