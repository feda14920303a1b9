/*
 * A report file entry for the report list, identified by a sequential Id and displayed by its file
 * name.
 */
using System;

namespace Installer.Installers
{
    class ReportItem : IItem
    {
        private static int counter = 0;

        public string FullName { get; set; }
        public String Name { get; set; }

        /// <summary>
        /// This initializer runs for each instance before the constructor body, so ids start at 0
        /// and rise by one with each ReportItem created.
        /// </summary>
        private int _id = counter++;

        public ReportItem(string fullName)
        {
            FullName = fullName;
            // Keeps the text after the last backslash: C:\r\Sales.rdl gives Sales.rdl. With no
            // backslash, LastIndexOf is -1, so the index is 0 and the whole string is kept.
            Name = FullName.Substring(FullName.LastIndexOf('\\')+1);
        }

        public int Id()
        {
            return _id;
        }


        public string Text()
        {
            return Name;
        }
    }
}
