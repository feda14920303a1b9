/*
 * Base attribute describing a module class: name, caption, tree position, access level names,
 * optional sub-items and a small icon. Its constructors are protected, so modules use derived
 * attributes, and GetModulesInAssembly finds the types that carry one. Notices that the small icon
 * changed travel through a weakly held event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Lantavex.UI.Desktop;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class ModuleInfoAttribute : Attribute
{
    public string ModuleName { get; set; }
    internal  string Caption { get; }
    public string[] LevelNames { get; set; }
    public (string Title,string ImageKey)[] TreePos { get; }
    public Dictionary<string, string> ModuleSubItems { get; }
    public virtual FrameworkElement SmallIcon { get; }

    public event EventHandler<EventArgs> smallIconChanged;

    /// <summary>
    /// Subscriptions go through WeakEventManager, which finds the event by the name
    /// smallIconChanged, so subscribers are held weakly and RaiseSmallIconChanged reaches them
    /// through that backing event.
    /// </summary>
    public event EventHandler<EventArgs> SmallIconChanged
    {
        add => WeakEventManager<ModuleInfoAttribute, EventArgs>.AddHandler(this, nameof(smallIconChanged), value);
        remove => WeakEventManager<ModuleInfoAttribute, EventArgs>.RemoveHandler(this,nameof(smallIconChanged), value);
    }

    protected ModuleInfoAttribute(string modulename,(string Title,string ImageKey)[]  atreepos, string acaption, Type aaccesslevelnames)
    {
        ModuleName = modulename;
        Caption = acaption;
        TreePos = atreepos;
        // Names must be a public static method without parameters on the given type, because it is
        // invoked with no target and no arguments; a missing method or a null result throws.
        var met = aaccesslevelnames.GetMethod("Names");
        if (met == null)
            throw new ArgumentException("Trida " + aaccesslevelnames.FullName + " v parametru aaccesslevelnames neobsahuje metodu Names.");
        LevelNames = (string[])(met.Invoke(null, null) ?? throw new Exception("accesslevel names vratilo null?!"));
        ModuleSubItems = null;
    }

    protected ModuleInfoAttribute(string modulename,(string Title,string ImageKey)[]  atreepos, string acaption, string[] aaccesslevelnames, Dictionary<string, string> amodulesubitems=null)
    {
        ModuleName = modulename;
        Caption = acaption;
        TreePos = atreepos;
        LevelNames = aaccesslevelnames;
        ModuleSubItems = amodulesubitems;
    }

    public static IEnumerable<Type> GetModulesInAssembly(Assembly a)
    {
        // SingleOrDefault throws if a type yields more than one matching attribute.
        return from t in a.GetTypes() where t.GetCustomAttributes<ModuleInfoAttribute>().SingleOrDefault() is not null select t;
    }

	protected void RaiseSmallIconChanged()
	{
        smallIconChanged?.Invoke(this, EventArgs.Empty);
	}

}
