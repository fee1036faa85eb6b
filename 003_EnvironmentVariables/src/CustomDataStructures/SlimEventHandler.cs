using System;
using System.Collections.Generic;

namespace CustomDataStructures
{
    /// <summary>
    /// A plain list of EventHandlers that can be kept in a public field: add with +=,
    /// remove with -=, Call raises them all in the order added, Clear drops them.
    /// </summary>
    public class SlimEventHandler
    {
        private readonly List<EventHandler> handlers = new List<EventHandler>();

        public static SlimEventHandler operator +(SlimEventHandler slim, EventHandler handler)
        {
            lock (slim.handlers)
            {
                slim.handlers.Add(handler);
            }
            return slim;
        }

        public static SlimEventHandler operator -(SlimEventHandler slim, EventHandler handler)
        {
            lock (slim.handlers)
            {
                slim.handlers.Remove(handler);
            }
            return slim;
        }

        public void Clear()
        {
            lock (handlers)
            {
                handlers.Clear();
            }
        }

        /// <summary>
        /// Calls every handler once with sender and EventArgs.Empty.
        /// </summary>
        public void Call(object sender)
        {
            EventHandler[] current;
            lock (handlers)
            {
                current = handlers.ToArray();
            }
            foreach (EventHandler handler in current)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
