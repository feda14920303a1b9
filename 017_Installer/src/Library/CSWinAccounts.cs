using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Library
{
    /// <summary>
    /// Local accounts and groups of this machine (the WinNT directory provider).
    /// </summary>
    public static class CSWinAccounts
    {
        static DirectoryEntry Machine() => new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

        public static IEnumerable<DirectoryEntry> GetGroups()
        {
            return Machine().Children.Cast<DirectoryEntry>().Where(e => e.SchemaClassName == "Group");
        }

        /// <summary>
        /// A Windows user name: at most 20 characters, none of "/\[]:;|=,+*?&lt;&gt;@, not only dots
        /// and spaces.
        /// </summary>
        public static bool IsAccountNameValid(string name)
        {
            return name.Length <= 20 && name.IndexOfAny("\"/\\[]:;|=,+*?<>@".ToCharArray()) < 0 && name.Trim('.', ' ').Length > 0;
        }

        public static bool ExistsUser(string name)
        {
            return Machine().Children.Cast<DirectoryEntry>().Any(e => e.SchemaClassName == "User" && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A new local user with the password, member of the group.
        /// </summary>
        public static void CreateUser(string name, string password, string group)
        {
            using (var machine = Machine())
            {
                var user = machine.Children.Add(name, "user");
                user.Invoke("SetPassword", password);
                user.CommitChanges();
                machine.Children.Find(group, "group").Invoke("Add", user.Path);
            }
        }
    }
}
