/*
 * Process-wide singleton that routes messages by string id to registered callbacks and returns the
 * callback's result.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Livewire316.Utilities {
    public sealed class Mediator {
        private static Mediator instance = new Mediator();
        private readonly Dictionary<string, List<Func<object, object>>> callbacks = new Dictionary<string, List<Func<object, object>>>();

        private Mediator() {
        }

        public static Mediator Instance {
            get { return instance; }
        }

        /// <summary>
        /// The same callback may be added more than once; Unregister removes one copy and drops the
        /// id once its list is empty.
        /// </summary>
        public void Register(string id, Func<object, object> action) {
            if (!callbacks.ContainsKey(id)) {
                callbacks[id] = new List<Func<object, object>>();
            }

            callbacks[id].Add(action);
        }

        public void Unregister(string id, Func<object, object> action) {
            callbacks[id].Remove(action);

            if (callbacks[id].Count == 0) {
                callbacks.Remove(id);
            }
        }

        /// <summary>
        /// Only the first callback registered for the id runs; an id with none throws
        /// KeyNotFoundException.
        /// </summary>
        public object SendMessage(string id, object message) {
            Func<object, object> action = callbacks[id].First();

            return action(message);
        }
    }
}
