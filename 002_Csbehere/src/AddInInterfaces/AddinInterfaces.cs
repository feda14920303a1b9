using System;
using System.Collections.Generic;
using System.Windows;

namespace Csbehere.AddInInterfaces
{
    /// <summary>
    /// An add-in's modules: views carrying a module attribute, registered in the program's module registry.
    /// </summary>
    public interface IModuleOwner
    {
        IEnumerable<Type> Modules { get; }
    }

    /// <summary>
    /// Resources that an add-in merges into the application's resources.
    /// </summary>
    public interface IPluginResource
    {
        ResourceDictionary Resources { get; }
    }
}
