using ImportExportLib.Bakalari.EntityTypes;
using System.Collections.Generic;

namespace ImportExportLib.Bakalari.Messages
{
    /*
    contract WriteAccessData
    {
      [string] MessageType - typ zprávy (identifikátor pro kontrolu a pro debug účely na straně Bakaláři)
      [List<InputPassage>] Data - zadané informace o průchodech
    }
    */
    class WritePresenceRequest
    {
        /// <summary>
        /// Fixed message type the service uses to identify the request; it is serialized along with
        /// Data.
        /// </summary>
        public string MessageType => "Access.NewPassages";
        public List<Presence> Data { get; set; }
    }
}
