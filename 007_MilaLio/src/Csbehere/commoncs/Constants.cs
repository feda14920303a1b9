/*
 * Pairs fixed values with their display text: the twelve Wiegand keypad keys and the three
 * sub-item access types.
 */
using CSBeHereEFModel;
using Csbehere.Properties;
using System.Collections.Generic;
using System.Linq;

namespace Csbehere.commoncs
{
    /// <summary>
    /// Digits 0–9 keep their own byte value, * gets 10 and # gets 11; ToList builds the twelve
    /// pairs once, when the type is initialized.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The keys of a Wiegand keypad a person presses before his chip to choose an activity
        /// (wiegandbuttons.wiegandid): the digits, * and #.
        /// </summary>
        public static readonly IEnumerable<KeyValuePair<byte, string>> WiegandActivitiesList =
            Enumerable.Range(0, 10).Select(i => new KeyValuePair<byte, string>((byte)i, "Tlačítko " + i))
            .Concat(new[] { new KeyValuePair<byte, string>(10, "Tlačítko *"), new KeyValuePair<byte, string>(11, "Tlačítko #") })
            .ToList();
    }

    public static class EnumNames
    {
        /// <summary>
        /// One label comes from the Labels resources and two are written here; the pairs are
        /// enumerated in the order written.
        /// </summary>
        public static readonly IEnumerable<KeyValuePair<SubItemAccessType, string>> SubItemAccessTypeNames = new[]
        {
            new KeyValuePair<SubItemAccessType, string>(SubItemAccessType.FullAccess, Labels.PlnyPrisstup),
            new KeyValuePair<SubItemAccessType, string>(SubItemAccessType.OnlySelected, "Jen vybrané"),
            new KeyValuePair<SubItemAccessType, string>(SubItemAccessType.SubItemNoAccess, "Bez přístupu"),
        };
    }
}
