/*
 * Copies prebuilt service, client or web files from fixed folders into a caller-chosen target
 * directory, writing each step to the caller's log. Each public entry point first checks that its
 * source folder exists, throwing InvalidOperationException if not, then hands off to
 * CopyDirectory. CopyDirectory walks the whole source tree, recreates subfolders and overwrites
 * existing files. A copy failure is logged and rethrown, so true is the only value ever returned.
 */
using System;
using System.Linq;
using System.IO;
using Csbehere.commoncs;
using MilaLio.Const;

namespace csbehereupd
{
    public class BinariesUpdater
    {
        /// <summary>
        /// Relative paths, so they resolve against the process's current working directory.
        /// </summary>
        const string SERVICE_ARCHIVE_PATH = "srv";
        const string CLIENT_ARCHIVE_PATH = "client";
        const string WEB_ARCHIVE_PATH = "web";
        public static bool UpdateService(string path, StringWriter log)
        {
            if (!Directory.Exists(SERVICE_ARCHIVE_PATH))
            {
                throw new InvalidOperationException("Service binaries not found");
            }

            return CopyDirectory(SERVICE_ARCHIVE_PATH, path, log);
        }

        public static bool UpdateClient(string path, StringWriter log)
        {
            if (!Directory.Exists(CLIENT_ARCHIVE_PATH))
            {
                throw new InvalidOperationException("Client binaries not found");
            }
            return CopyDirectory(CLIENT_ARCHIVE_PATH, path, log);
        }

        public static bool UpdateWebApp(string path, StringWriter log)
        {
            if (!Directory.Exists(WEB_ARCHIVE_PATH))
            {
                throw new InvalidOperationException("Web binaries not found");
            }
            return CopyDirectory(WEB_ARCHIVE_PATH, path, log);
        }

        private static bool CopyDirectory(string source, string outputDir, StringWriter log)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(source);


            // The full recursive file list is taken up front; an empty source copies nothing and
            // still returns true.
            var fileInfos = directoryInfo.GetFiles("*", SearchOption.AllDirectories).ToList();

            try
            {
                foreach (FileInfo fileInfo in fileInfos)
                {

                    string relativePath = fileInfo.FullName.Substring(directoryInfo.FullName.Length + 1);

                    string destinationPath = Path.Combine(outputDir, relativePath);

                    log.WriteLine("copying " + relativePath + " to " + destinationPath);

                    new FileInfo(destinationPath).Directory.Create(); // создаем папку для файла если она еще не создана

                    // Passing true replaces any file already at the destination.
                    File.Copy(fileInfo.FullName, destinationPath, true);
                }

            }
            catch (Exception ex)
            {
                log.WriteLine(ex.Message);
                // Rethrowing keeps the original stack trace; files copied before the failure stay
                // in place.
                throw;
            }

            return true;
        }
    }
}
