/*
 * Static front for an IDocumentManager stored by Init, which must run before any other call. The
 * _DDC create methods build a view that supplies its own DataContext, while the _EDC forms assign
 * a caller-made view-model to a fresh view. In both, the type handed to the manager is redirected
 * through AccessControlViaAttribute. FindOrCreate methods first ask the manager to select an open
 * document and create one only when that returns null. Lookup, close and title methods find a
 * document by the reference identity of its DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop;
/// <summary>
/// Marks a view class whose documents are created under MasterType instead of under the class
/// itself.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AccessControlViaAttribute:Attribute
{
    public Type MasterType { get; set; }

    public AccessControlViaAttribute(Type aMasterType)
    {
        MasterType = aMasterType;
    }
}

public static class DocumentManager
{
    static IDocumentManager instance;

    public static void Init(IDocumentManager ainstance)
    {
        instance = ainstance;
    }

    private static Type GetRightType(Type t)
    {

        // SingleOrDefault throws if more than one such attribute is found; with none, the view's
        // own type is used.
        var ac = t.GetCustomAttributes<AccessControlViaAttribute>().SingleOrDefault();
        if (ac == null)
            return t;
        else return ac.MasterType;
    }

    static VM TrySelectDocument<V, VM>(Func<VM, bool> f = null, Action<VM> doBeforeGoTo=null)
    where V : FrameworkElement
    where VM :class
    {
        // A null finder matches every view of type V; the selected view's DataContext is cast to
        // VM and returned, or null when nothing was selected.
        return (VM)instance.TrySelectDocument<V>(v => f ==null || f((VM)v.DataContext), v=> doBeforeGoTo?.Invoke((VM)v.DataContext))?.DataContext;
    }

    static T TrySelectDocument<T>(Func<T, bool> f = null, Action<T> doBeforeGoTo=null)
    where T : FrameworkElement
    {
        return instance.TrySelectDocument<T>(f,doBeforeGoTo);
    }

    public static T CreateDocument_DDC<T>(Action<T> i = null) where T : FrameworkElement, new()
    {
        return instance.CreateDocument<T>(GetRightType(typeof(T)), () => { var p = new T(); i?.Invoke(p); return p; });
    }

    public static FrameworkElement CreateDocument_DDC(Type t)
    {
        return instance.CreateDocument<FrameworkElement>(GetRightType(t), () =>
        {
            var ctor = t.GetConstructor(Type.EmptyTypes);
            if (ctor == null) throw new ArgumentException("type does not have parameterless constructor!", nameof(t));
            return (FrameworkElement)ctor.Invoke(Array.Empty<object>());
        });
    }

    public static T CreateDocument_DDC<T>(Func<T> creator) where T : FrameworkElement
    {
        return instance.CreateDocument<T>(GetRightType(typeof(T)), creator);
    }

    public static VM CreateDocument_DDC<V, VM>(Action<VM> initializer) where V : FrameworkElement, new()
    {
        // The view must create its own DataContext, which the initializer receives and which is
        // returned.
        return (VM)instance.CreateDocument<V>(GetRightType(typeof(V)), () => { var n = new V(); initializer?.Invoke((VM)n.DataContext); return n; }).DataContext;
    }

    public static VM CreateDocument_EDC<V, VM>(Func<VM> vmcreator) where V : UserControl, new()
    {
        return (VM)instance.CreateDocument<V>(GetRightType(typeof(V)), () =>
         {
             var vm = vmcreator();
             var nv = new V();
             // A view that already set its own DataContext is rejected, so the supplied view-model
             // never silently replaces it.
             if (nv.DataContext != null)
                 throw new InvalidOperationException("view " + typeof(V).FullName + " has already datacontext of type " + nv.DataContext.GetType().FullName + "?!");
             nv.DataContext = vm;
             return nv;
         }).DataContext;
    }

    public static T FindOrCreateDocument_DDC<T>(Action<T> initializer) where T : FrameworkElement, new()
    {
        // The initializer runs either on the selected document, as doBeforeGoTo, or on a new one,
        // so it must suit both cases.
        return TrySelectDocument(doBeforeGoTo:initializer)
           ?? CreateDocument_DDC(initializer);
    }

    public static T FindOrCreateDocument_DDC<T>() where T : FrameworkElement, new()
    {
        return TrySelectDocument<T>()
           ?? CreateDocument_DDC<T>();
    }

    public static FrameworkElement FindOrCreateDocument_DDC(Type t)
    {
        // Matches the exact runtime type only; views of subclasses of t are not selected.
        return TrySelectDocument<FrameworkElement>(v => v.GetType() == t)
           ?? CreateDocument_DDC(t);
    }

    public static VM FindOrCreateDocument_DDC<V, VM>(Func<VM, bool> finder, Action<VM> initializer) where V : UserControl, new() where VM :class
    {
        return TrySelectDocument<V, VM>(finder,initializer)
           ?? CreateDocument_DDC<V, VM>(initializer);
    }

    public static VM FindOrCreateDocument_EDC<V, VM>(Func<VM, bool> finder, Action<VM> foundinitializer, Func<VM> notfoundcreator)
    where V : UserControl, new()
    where VM : class
    {
        return TrySelectDocument<V, VM>(finder, foundinitializer)
           ?? CreateDocument_EDC<V, VM>(notfoundcreator);
    }

    public static VM FindOrCreateDocument_EDC<V, VM>(Func<VM> vmcreator)
    where V : UserControl, new()
    where VM : class
    {
        // Selects an open V without a predicate; when one is found, its DataContext is replaced by
        // a freshly created view-model and the old one is dropped.
        var r = TrySelectDocument<V>();
        if (r == null)
            return CreateDocument_EDC<V, VM>(vmcreator);
        else
        {
            var n = vmcreator();
            r.DataContext = n;
            return n;
        }
    }

    public static IEnumerable<IDocumentInfo> GetDocuments()
    {
        return instance.GetDocuments();
    }

    public static IDocumentInfo GetDocumentWithContext(object datacontext)
    {
        // Compares by reference; Single throws when no document or more than one document has this
        // DataContext.
        return instance.GetDocuments().Single(d => d.Document.DataContext == datacontext);
    }

    public static void CloseDocumentWithContext(object datacontext)
    {
        instance.CloseDocument(GetDocumentWithContext(datacontext));
    }

    public static string GetTitleOfDocumentWithVM(object vm)
    {
        // Prefers a non-null Title property on the view, then a TabTitle property on the
        // view-model, both found by reflection; otherwise returns null.
        var uo = GetDocumentWithContext(vm).Document;
        var uotitle = uo.GetType().GetProperty("Title");
        if (uotitle!=null && uotitle.GetValue(uo)!=null)
            return (string)uotitle.GetValue(uo);
        var p = vm.GetType().GetProperty("TabTitle");
        if (p != null)
        {
            return (string)p.GetValue(vm);
        }
        return null;
    }
    public static bool CloseDocumentsByVM<T>(Func<T,bool> f)
    {
        // This query is lazy. ToList takes a snapshot before closing, and the final Any runs the
        // query again, so the result is true when no matching document remains open.
        var found=GetDocuments().Where(d => d.Document.DataContext is T se && f(se));
        foreach (var d in found.ToList())
        {
            instance.ForceCloseDocument(d);
        }
        return !found.Any();
    }
    public static void ReplaceDocumentContent(object oldcontent, object newcontent)
    {
        var oldinfo=GetDocumentWithContext( oldcontent);
        if(oldinfo==null) throw new InvalidOperationException("documentinfo not found!");
        var o = oldinfo.Document;
        if (o == null) throw new InvalidOperationException("documentinfo has no document!");
        o.DataContext = newcontent;

    }
    public static IEnumerable<VM> GetDocumentsWithVMClass<VM>()
    {
        // OfType drops documents whose DataContext is null or of another type.
        return GetDocuments().Select(d => d.Document.DataContext).OfType<VM>();
    }
}
