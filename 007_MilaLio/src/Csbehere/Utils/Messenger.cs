using System;
using System.Collections.Generic;

namespace Csbehere.Utils
{
    /// <summary>
    /// Hands a message of type T to everyone registered for it, in the sender's thread.
    /// </summary>
    public static class Messenger<T>
    {
        private static readonly List<Action<T>> _receivers = new List<Action<T>>();

        public static void Register(Action<T> receiver)
        {
            lock (_receivers)
                _receivers.Add(receiver);
        }

        public static void Send(T message)
        {
            Action<T>[] receivers;
            lock (_receivers)
                receivers = _receivers.ToArray();
            foreach (var receiver in receivers)
                receiver(message);
        }
    }
}
