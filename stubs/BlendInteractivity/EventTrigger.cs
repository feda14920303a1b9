// Stands in for System.Windows.Interactivity.EventTrigger and InvokeCommandAction of the Blend SDK (no package here
// serves it): the trigger, put in Interaction.Triggers of an element, runs its actions whenever the element raises the
// event named EventName; the action executes its Command with its CommandParameter.
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Animatable
    {
        static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), null);

        public EventTrigger()
        {
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        /// <summary>
        /// EventName is a plain property here, so it cannot be bound. It is null until set, and
        /// attaching without it throws. In the Blend SDK it is a dependency property that defaults
        /// to Loaded.
        /// </summary>
        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty);

        /// <summary>
        /// The handler added here is never removed, whereas the Blend SDK removes it when the
        /// trigger is detached.
        /// </summary>
        internal void Attach(DependencyObject obj)
        {
            EventInfo e = obj.GetType().GetEvent(EventName) ?? throw new ArgumentException($"{obj.GetType()} has no event {EventName}.");
            MethodInfo handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, this, handler));
        }

        void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions)
                action.Invoke();
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public class InvokeCommandAction : Animatable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        internal void Invoke()
        {
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
