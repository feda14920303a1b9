/*
 * Loads and saves a plain settings object by reflection over its public properties. bool
 * properties map to the person's checkboxes, int properties to ints and List<person> properties to
 * named people lists, each stored under the property's name. LoadSettings registers every read as
 * a future before reading any value, so all reads are fetched in one batch. WriteSettings writes
 * each property through the person entity or a settings setter and calls SaveChanges once at the
 * end.
 */
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;

namespace CSBeHereEFPlus
{
    /// <summary>
    /// A settings object kept in a person's settings, each property under its own name: bool as a
    /// checkbox, int as an int, List&lt;person&gt; as a people list. What is not saved keeps the
    /// object's default.
    /// </summary>
    public static class FuturePersonSettings
    {
        public static T LoadSettings<T>(CsbehereDbContext ctx, int? personId) where T : new()
        {
            var settings = new T();
            // Only writable properties are considered. Properties of any type other than bool, int
            // or List<person> are ignored.
            var props = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
            // All futures, for checkboxes, ints and lists, are registered before any Value() call,
            // so the first read below runs them together.
            var checkboxes = ctx.PreparePersonCheckboxes(personId, props.Where(p => p.PropertyType == typeof(bool)).Select(p => p.Name).ToArray());
            var ints = props.Where(p => p.PropertyType == typeof(int)).Select(p => (p, ctx.PreparePersonInt(personId, p.Name))).ToList();
            var lists = props.Where(p => p.PropertyType == typeof(List<person>)).Select(p => (p, ctx.PersonSettingsPersonList(personId, p.Name).Future_Null())).ToList();

            // A property keeps the value from new T() when nothing is saved, because a null result
            // fails the pattern test and is skipped.
            foreach (var p in props.Where(p => p.PropertyType == typeof(bool)))
                if (checkboxes[p.Name] is bool b)
                    p.SetValue(settings, b);
            foreach (var (p, value) in ints)
                if (value.Value() is int i)
                    p.SetValue(settings, i);
            // Future_Null lets an unsaved list keep its default, while a saved empty list sets an
            // empty List<person>.
            foreach (var (p, value) in lists)
                if (value.Value() is IEnumerable<person> people)
                    p.SetValue(settings, people.ToList());
            return settings;
        }

        public static void WriteSettings<T>(CsbehereDbContext ctx, int personId, T settings)
        {
            // Single throws InvalidOperationException if no person has this id.
            var person = ctx.persons.Single(p => p.personid == personId);
            // Uses the runtime type of settings, not T, and takes readable properties. A null
            // settings throws NullReferenceException here.
            foreach (var p in settings.GetType().GetProperties().Where(p => p.CanRead))
            {
                // Type patterns never match null, so a null property value, including a null
                // List<person>, hits no case and leaves that saved setting unchanged.
                switch (p.GetValue(settings))
                {
                    case bool b:
                        person.checkboxes[p.Name] = b;
                        break;
                    case int i:
                        person.ints[p.Name] = i;
                        break;
                    case List<person> people:
                        // A null entry in the list becomes a null id in the array passed to
                        // SetPersons.
                        new PersonSettingsSetter(ctx, personId, p.Name).SetPersons(people.Select(x => (int?)x?.personid).ToArray());
                        break;
                }
            }
            // Saves once, after every property has been handled in the loop.
            ctx.SaveChanges();
        }
    }
}
