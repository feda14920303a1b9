/*
 * Shape of the students list reply, deserialized from JSON into Person entries.
 */
using ImportExportLib.Bakalari.EntityTypes;
using System.Collections.Generic;

namespace ImportExportLib.Bakalari.Messages
{
    class StudentsReply
    {
        public string MessageType { get; set; }
        public List<Person> Students { get; set; }
    }
}
