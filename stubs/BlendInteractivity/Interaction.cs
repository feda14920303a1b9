// Stands in for System.Windows.Interactivity.Interaction of the Blend SDK (no package here serves it): the attached
// collections Interaction.Behaviors and Interaction.Triggers, whose items are attached to the element that holds them.
// The collections are kept in dependency properties of the element, so that bindings in their items find its data context.
using System.Collections.Specialized;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Registered under other names than Behaviors/Triggers, so that XAML adds to the collection that the getter makes.
        static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(FreezableCollection<Behavior>), typeof(Interaction));
        static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction));

        public static FreezableCollection<Behavior> GetBehaviors(DependencyObject obj) =>
            GetCollection<Behavior>(obj, BehaviorsProperty, b => b.Attach(obj));

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject obj) =>
            GetCollection<EventTrigger>(obj, TriggersProperty, t => t.Attach(obj));

        static FreezableCollection<T> GetCollection<T>(DependencyObject obj, DependencyProperty property, Action<T> attach) where T : DependencyObject
        {
            if (obj.GetValue(property) is FreezableCollection<T> items)
                return items;
            items = new FreezableCollection<T>();
            ((INotifyCollectionChanged)items).CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (T item in e.NewItems)
                        attach(item);
            };
            obj.SetValue(property, items);
            return items;
        }
    }
}
