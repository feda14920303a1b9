using System;
using Lantavex.Base;

namespace Library
{
    /// <summary>
    /// Runs a Windows tool (sc, netsh, appcmd, dism).
    /// </summary>
    static class Tool
    {
        public static int Run(string file, string arguments, out string output) => ProcessUtils.Run(file, arguments, out output);

        /// <summary>
        /// Throws with the tool's output when it fails.
        /// </summary>
        public static string Run(string file, string arguments)
        {
            if (Run(file, arguments, out string output) != 0)
                throw new ApplicationException(file + " " + arguments + ":\n" + output);
            return output;
        }

        public static string Quote(string s) => "\"" + s + "\"";
    }
}
