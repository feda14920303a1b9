using CSBeHereEFModel;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace CSBeHereEFPlus
{
    /// <summary>
    /// A filter's settings object kept per person under its property names: a List&lt;person&gt;
    /// as the person settings set, a bool as the checkbox, an int as the number. What is not saved
    /// keeps the object's default.
    /// </summary>
    public static class FuturePersonSettings
    {
        public static T LoadSettings<T>(CsbehereDbContext ctx, int? personid) where T : new()
        {
            var settings = new T();
            var props = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
            var bools = props.Where(p => p.PropertyType == typeof(bool)).ToList();
            var checkboxes = ctx.PreparePersonCheckboxes(personid, bools.Select(p => p.Name).ToArray());
            var ints = props.Where(p => p.PropertyType == typeof(int)).Select(p => (p, value: ctx.PreparePersonInt(personid, p.Name))).ToList();
            var lists = props.Where(p => p.PropertyType == typeof(List<person>)).Select(p => (p, value: ctx.PersonSettingsPersonList(personid, p.Name).Future_Null())).ToList();
            foreach (var p in bools)
                if (checkboxes[p.Name] is bool b)
                    p.SetValue(settings, b);
            foreach (var (p, value) in ints)
                if (value.Value() is int i)
                    p.SetValue(settings, i);
            foreach (var (p, value) in lists)
                if (value.Value() is IEnumerable<person> people)
                    p.SetValue(settings, people.ToList());
            return settings;
        }

        public static void WriteSettings(CsbehereDbContext ctx, int personid, object settings)
        {
            var owner = ctx.persons.Include(p => p.personbits).Include(p => p.personints).Single(p => p.personid == personid);
            foreach (var prop in settings.GetType().GetProperties())
            {
                if (prop.PropertyType == typeof(bool))
                    owner.checkboxes[prop.Name] = (bool)prop.GetValue(settings);
                else if (prop.PropertyType == typeof(int))
                    owner.ints[prop.Name] = (int)prop.GetValue(settings);
                else if (prop.PropertyType == typeof(List<person>))
                    new PersonSettingsSetter(ctx, personid, prop.Name).SetPersons(((List<person>)prop.GetValue(settings)).Select(p => (int?)p.personid).ToArray());
            }
            ctx.SaveChanges();
        }
    }
}
