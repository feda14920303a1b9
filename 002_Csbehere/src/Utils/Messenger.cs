using System;
using System.Collections.Generic;

namespace Csbehere.Utils
{
    /// <summary>
    /// Hands a message of type T to every handler registered for it, in the order of registration.
    /// </summary>
    public static class Messenger<T>
    {
        static readonly List<Action<T>> handlers = new List<Action<T>>();

        public static void Register(Action<T> handler)
        {
            handlers.Add(handler);
        }

        public static void Send(T message)
        {
            foreach (var handler in handlers.ToArray())
                handler(message);
        }
    }
}

namespace Csbehere.Messages
{
    /// <summary>
    /// The logged person's favourites changed.
    /// </summary>
    public class RefreshCurrentPersonFavourites
    {
    }
}
