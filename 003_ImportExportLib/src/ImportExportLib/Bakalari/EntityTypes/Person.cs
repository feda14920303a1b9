/*
 * Holds one student or staff member as read from the Bakaláři JSON, with its extra fields
 * collected by name into ExtraItems. The JsonIgnore properties are filled in afterwards by
 * LoadPeople. Through IPerson they expose the person to the import code, including a chip key
 * derived from the configured extra field.
 */
using CSBeHereEFModel;
using static ImportExportLib.Import;
using System;
using System.Collections.Generic;
using ImportExportLib.Bakalari.Messages;
using Newtonsoft.Json;
using KeyInfo = ImportExportLib.Import.keyinfo;
namespace ImportExportLib.Bakalari.EntityTypes
{
    public class Person : IPerson
    {
        public string ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Deleted { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// Looks up the extra field named by FieldWithChip; if that field is missing, the result is
        /// null.
        /// </summary>
        [JsonIgnore]
        public string PersonKeyCode { get { if (!ExtraItems.TryGetValue(FieldWithChip, out var value)) return null; return value; } }
        [JsonIgnore]
        public string PersonType { get; set; }
        /// <summary>
        /// Extra field items by name.
        /// </summary>
        [JsonConverter(typeof(ArrayToDictionaryConverter<string, string>), "Name", "Value")]
        public Dictionary<string, string> ExtraItems { get; set; }
        [JsonIgnore]
        public string Group { get { return ClassName; } }
        [JsonIgnore]
        public KeyInfo[] Keys
        {
            get
            {
                // With no chip value there are no keys, and an empty array is returned rather than
                // null.
                if (String.IsNullOrEmpty(PersonKeyCode))
                    return new KeyInfo[0];
                KeyInfo keyInfo;
                // Any exception while converting the code with PersonChipFormat is caught and also
                // yields an empty array, so this getter does not throw on a badly formatted chip.
                // Otherwise exactly one key is returned.
                try
                {
                    keyInfo = new KeyInfo(Import.GetKeyTechId(PersonChipFormat), Import.GetKeyBytes(PersonKeyCode, PersonChipFormat), PersonKeyCode);
                }
                catch
                {
                    return new KeyInfo[0];
                }
                return new KeyInfo[] { keyInfo };
            }
        }
        [JsonIgnore]
        public int TeamId { get; set; }
        [JsonIgnore]
        public bool ForceTeam { get; set; }
        [JsonIgnore]
        public ChipImportFormat PersonChipFormat { get; set; }
        [JsonIgnore]
        public string FieldWithChip { get; set; }

        /// <summary>
        /// Produces "ID FirstName LastName [ClassName]", the class shown in brackets after the
        /// names.
        /// </summary>
        public override string ToString()
        {
            return ID + " " + FirstName + " " + LastName + " [" + ClassName + "]";
        }

        #region IPerson Members
        [JsonIgnore]
        public bool UpdateOnly
        {
            get { return false; }
        }

        [JsonIgnore]
        public bool NoTeamRoles
        {
            get { return false; }
        }

        [JsonIgnore]
        public persidinfo[] AdditPersIds
        {
            get { return new persidinfo[0]; }
        }

        [JsonIgnore]
        public string Nick//Not supported
        {
            get { return null; }
        }
        #endregion
    }
}
