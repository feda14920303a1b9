using Csbehere.Arduino;
using CSBeHereEFModel;
using MilaLio.Utils;
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace brironex
{
    /// <summary>
    /// What a listener knows of one controller, by its serial number: where it last sent from, the
    /// nonce counters of the exchange, what its last heartbeat said, and whether its being offline
    /// is reported (from the controllers table). The endpoint and the nonce stay on the server.
    /// </summary>
    [DataContract]
    public class ControllerInfo
    {
        public IPEndPoint ip;
        public Nonce Nonce;

        [DataMember] public byte[] serialnr;
        [DataMember] public string name;
        [DataMember] public DateTime lastmsgtime;
        [DataMember] public DateTime lastFailedSdDataDownload;
        [DataMember] public DateTime SDMissingReportedAt;
        [DataMember] public bool IsResponding_Lantavex;
        [DataMember] public bool IsResponding_Mail;
        [DataMember] public bool DoReport_Lantavex;
        [DataMember] public bool DoReport_Mail;
        [DataMember] public bool hasdata;
        [DataMember] public bool isvis;
        [DataMember] public bool SetDoorStateUnsupported;
        [DataMember] public ArduinoSdState sdstate;

        public ControllerInfo(IPEndPoint ip, byte[] serial)
        {
            this.ip = ip;
            serialnr = serial;
        }

        /// <summary>
        /// No table holds periods in which a door stays open by itself, so none are sent.
        /// </summary>
        public OpenDoorIntervals GetOpenDoorIntervals() => new OpenDoorIntervals { from = new uint[4], to = new uint[4] };

        public controller FindController(CsbehereDbContext db)
        {
            var serial = serialnr;
            return db.controllers.SingleOrDefault(c => c.serialnr == serial);
        }
    }
}
