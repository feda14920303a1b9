/*
 * Shape of the staff list reply, deserialized from JSON into Person entries.
 */
using ImportExportLib.Bakalari.EntityTypes;
using System.Collections.Generic;

namespace ImportExportLib.Bakalari.Messages
{
    class StaffReply
    {
        public string MessageType { get; set; }
        public List<Person> Staff { get; set; }
    }
}
