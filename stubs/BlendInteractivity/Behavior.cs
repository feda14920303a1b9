// Stands in for System.Windows.Interactivity.Behavior and Behavior<T> of the Blend SDK (no package here serves it):
// a behaviour put in Interaction.Behaviors of an element gets that element and is told it was attached.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : Media.Animation.Animatable
    {
        internal abstract void Attach(DependencyObject obj);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject obj)
        {
            AssociatedObject = (T)obj;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }
}
