using System;

namespace Lantavex.Base
{
    /// <summary>
    /// An action that does not keep its target alive: once the target is collected, Invoke does nothing.
    /// </summary>
    public class WeakAction
    {
        private readonly WeakReference _target;
        private readonly System.Reflection.MethodInfo _method;
        private readonly Action _static;

        public WeakAction(Action action)
        {
            if (action.Target == null)
                _static = action;
            else
            {
                _target = new WeakReference(action.Target);
                _method = action.Method;
            }
        }

        public void Invoke()
        {
            if (_static != null)
            {
                _static();
                return;
            }
            var target = _target.Target;
            if (target != null)
                _method.Invoke(target, null);
        }
    }
}
