using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Windows Script Host's shell object (ProgID WScript.Shell), reached late-bound.
    /// </summary>
    public class WshShell
    {
        readonly object _shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public object CreateShortcut(string PathLink)
        {
            return _shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, _shell, new object[] { PathLink });
        }
    }
}
