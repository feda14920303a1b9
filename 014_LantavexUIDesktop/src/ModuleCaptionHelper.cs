/*
 * Reads the internal Caption of a type's ModuleInfoAttribute and throws NullReferenceException
 * when the attribute is absent.
 */
using System;
using System.Reflection;

namespace Lantavex.UI.Desktop;

public static class ModuleCaptionHelper
{
    public static string GetModuleCaption(this Type module)
    {
        return module.GetCustomAttribute<ModuleInfoAttribute>().Caption;
    }
}
