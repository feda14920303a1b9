/*
 * Base for the installer steps. Install first calls Ready, which by default returns the name of
 * the first public string property still null. When Ready returns nothing, Install runs the
 * subclass's Run and keeps its result in Installed. Otherwise it throws
 * InstallerIsNotReadyException naming the type and that property, for example "ClientInstaller
 * isn't ready: Server".
 */
using System;
using System.Reflection;

namespace Installer.Installers
{
    abstract class AInstaller
    {
        protected IInstallerMain Owner;

        abstract protected bool Run();

        public bool Installed { get; private set; }

        protected AInstaller(IInstallerMain owner)
        {
            Owner = owner;
        }

        public bool Install()
        {
            string notReady = Ready();
            if (notReady == null)
            {
                // If Run throws, Installed keeps whatever value it had before.
                Installed = Run();
                return Installed;
            }
            throw new InstallerIsNotReadyException(GetType().Name + " isn't ready: " + notReady);
        }

        protected virtual string Ready()
        {
            //get all string properties
            foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.PropertyType == typeof(string))
                {
                    // Only properties with both a public getter and a public setter count, so
                    // private or read-only strings are never checked. An empty string passes,
                    // since only null fails. GetProperties has no fixed order, so when several are
                    // null, which one gets reported may vary.
                    if (!pi.CanWrite || !pi.CanRead)
                        continue;
                    MethodInfo getMethod = pi.GetGetMethod(false);
                    MethodInfo setMethod = pi.GetSetMethod(false);

                    if (getMethod == null || setMethod == null)
                        continue;

                    Object value = pi.GetValue(this);
                    if (value == null)
                        return pi.Name;
                }
            }
            return null;
        }
    }
}
