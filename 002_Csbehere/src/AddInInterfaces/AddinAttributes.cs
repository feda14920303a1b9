/*
 * Attributes an add-in assembly uses to identify itself by name and to mark classes whose static
 * constructors the loader runs.
 */
using System;

namespace Csbehere.AddInInterfaces
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class AddinMetadataAttribute : Attribute
    {
        public string AddinName { get; private set; }

        public AddinMetadataAttribute(string name)
        {
            AddinName = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class AddinStartupCodeAttribute : Attribute
    {
    }

}
