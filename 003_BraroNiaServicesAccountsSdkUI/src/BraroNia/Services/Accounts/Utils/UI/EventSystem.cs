/*
 * A static event bus for the UI. Listeners are stored per event as one combined delegate. A
 * broadcast may log the event, then calls whatever is stored, provided its type matches the
 * broadcast.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public enum NewUIEventEnum
    {
        OpenPhoneRegisteView,
        OpenChangeAccountPasswordView,
        CloseLoginView,
        OpenAccountDataView,
    }

    /// <summary>
    /// Hands each UI event to the listeners registered for it.
    /// </summary>
    public static class EventSystem
    {
        private static readonly ConcurrentDictionary<NewUIEventEnum, Delegate> Listeners = new ConcurrentDictionary<NewUIEventEnum, Delegate>();

        public static void AddListener(NewUIEventEnum uiEvent, Action listener)
        {
            // The first listener is stored as it is, and later ones are combined into a multicast
            // delegate. Adding an Action<T> where an Action is stored, or the reverse, throws.
            Listeners.AddOrUpdate(uiEvent, listener, (_, listeners) => Delegate.Combine(listeners, listener));
        }

        public static void AddListener<T>(NewUIEventEnum uiEvent, Action<T> listener)
        {
            Listeners.AddOrUpdate(uiEvent, listener, (_, listeners) => Delegate.Combine(listeners, listener));
        }

        /// <param name="log">whether the broadcast is written to the log</param>
        public static void Broadcast(NewUIEventEnum uiEvent, bool log)
        {
            Log(uiEvent, log);
            (Listeners.GetValueOrDefault(uiEvent) as Action)?.Invoke();
        }

        /// <summary>
        /// When the stored delegate is not an Action&lt;T&gt; of this T, the cast gives null and
        /// nothing runs, with no error.
        /// </summary>
        public static void Broadcast<T>(NewUIEventEnum uiEvent, T arg, bool log)
        {
            Log(uiEvent, log);
            (Listeners.GetValueOrDefault(uiEvent) as Action<T>)?.Invoke(arg);
        }

        private static void Log(NewUIEventEnum uiEvent, bool log)
        {
            if (log)
            {
                Debug.Log("UI event " + uiEvent);
            }
        }
    }
}
