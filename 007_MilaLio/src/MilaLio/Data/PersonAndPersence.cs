/*
 * Holds one person record together with a list of presence entries.
 */
using CSBeHereEFModel;
using System.Collections.Generic;

namespace MilaLio.Data
{
    public class PersonAndPersence
    {
        public person Person { set; get; }
        public List<PersonPresence> Presence { set; get; }
    }
}
