/*
 * File-system helpers: a recursive folder copy and adding one access rule to a file's ACL.
 */
using System.IO;
using System.Security.AccessControl;

namespace Library
{
    public static class CSDirectoriesFiles
    {
        /// <summary>
        /// Copies the folder with its subfolders into the destination, creating it.
        /// </summary>
        public static void CopyAll(string source, string destination, bool overwrite)
        {
            // CreateDirectory does nothing when the folder exists; with overwrite false, File.Copy
            // throws on a file that is already there.
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
            // Recursion keeps the tree shape, e.g. source\sub\b.txt becomes destination\sub\b.txt.
            foreach (var dir in Directory.GetDirectories(source))
                CopyAll(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite);
        }

        public static void AddFileSecurity(string path, string identity, FileSystemRights rights, AccessControlType type)
        {
            // The ACL is read, the rule is added to the existing rules and the whole ACL is
            // written back.
            var security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(identity, rights, type));
            File.SetAccessControl(path, security);
        }
    }
}
