/*
 * The constructor resolves the target personsettingsset once. After that, each Set method passes
 * Replace a navigation collection, its DbSet and new rows built from the ids. Nothing is saved
 * here, so the caller keeps the context and calls its SaveChanges.
 */
namespace CSBeHereEFModel
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// Writes the lists of a person's settings set of the given name, creating the set when the
    /// person has none yet. Each call replaces that list; changes are saved with the context.
    /// </summary>
    public class PersonSettingsSetter
    {
        private readonly CsbehereDbContext _ctx;
        private readonly personsettingsset _set;

        public PersonSettingsSetter(CsbehereDbContext ctx, int personid, string settingname)
        {
            _ctx = ctx;
            // Local is checked first so that a set added earlier on this context, but not yet
            // saved, is reused rather than duplicated. The database is queried next, and a new set
            // is added only when both miss. SingleOrDefault throws if two matching sets exist.
            _set = ctx.personsettingssets.Local.SingleOrDefault(s => s.personid == personid && s.pssetname == settingname)
                ?? ctx.personsettingssets.SingleOrDefault(s => s.personid == personid && s.pssetname == settingname)
                ?? ctx.personsettingssets.Add(new personsettingsset { personid = personid, pssetname = settingname });
        }

        public void SetPersons(int?[] personids)
        {
            // Ids are neither checked nor deduplicated. A null id gives a row with a null
            // personid, and { 3, 3 } adds two rows.
            Replace(_set.personsettingspersons, _ctx.personsettingspersons, personids.Select(id => new personsettingsperson { personid = id }));
        }

        public void SetAuthentDevices(int?[] authentdeviceids)
        {
            Replace(_set.personsettingsauthentdevices, _ctx.personsettingsauthentdevices, authentdeviceids.Select(id => new personsettingsauthentdevice { authentdeviceid = id }));
        }

        public void SetTerminals(int?[] terminalids)
        {
            Replace(_set.personsettingsterminals, _ctx.personsettingsterminals, terminalids.Select(id => new personsettingsterminal { terminalid = id }));
        }

        private static void Replace<T>(ICollection<T> rows, DbSet<T> set, IEnumerable<T> newrows) where T : class
        {
            // ToList takes a copy because removing from the collection while enumerating it would
            // throw.
            foreach (var row in rows.ToList())
            {
                rows.Remove(row);
                // Removing the row from the navigation collection alone only breaks the link.
                // set.Remove also marks the row for deletion.
                set.Remove(row);
            }
            foreach (var row in newrows)
                rows.Add(row);
        }
    }
}
