using System.IO;

namespace Lantavex.Base
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// Makes linkPath a directory junction to targetPath (mklink /J), in place of an earlier link
        /// there; the tool's output goes to log.
        /// </summary>
        public static void MakeHardLink(string linkPath, string targetPath, TextWriter log)
        {
            linkPath = linkPath.TrimEnd('\\');
            if (Directory.Exists(linkPath))
                Directory.Delete(linkPath);
            int exitCode = ProcessUtils.Run("cmd.exe", $"/c mklink /J \"{linkPath}\" \"{targetPath}\"", out string output);
            log.Write(output);
            if (exitCode != 0)
                throw new IOException("mklink /J failed with exit code " + exitCode);
        }
    }
}
