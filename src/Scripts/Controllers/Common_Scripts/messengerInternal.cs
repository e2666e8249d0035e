/*
 * Holds the state and checks behind Messenger, Messenger<T> and Messenger<T,U>: one table maps
 * each event name to a combined delegate. While a name has listeners it is bound to one delegate
 * type, so a Callback<int> and a Callback<string> cannot share it. Once its last listener is
 * removed, the entry goes and the name is free again. By default, a broadcast does not require a
 * listener.
 */
using System;
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

public enum MessengerMode
{
    DONT_REQUIRE_LISTENER,
    REQUIRE_LISTENER,
}

public static class MessengerInternal
{
    /// <summary>
    /// A key with a null value exists only briefly, between the placeholder added by the Adding or
    /// Removing check and the following combine or cleanup.
    /// </summary>
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
    public static readonly MessengerMode DEFAULT_MODE = MessengerMode.DONT_REQUIRE_LISTENER;

    public static void OnListenerAdding(string eventType, Delegate listenerBeingAdded)
    {
        if (!eventTable.ContainsKey(eventType))
        {
            eventTable.Add(eventType, null);
        }

        Delegate d = eventTable[eventType];
        // Compares exact runtime types, so even Callback<int> against Callback<long> throws.
        if (d != null && d.GetType() != listenerBeingAdded.GetType())
        {
            throw new Exception(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}", eventType, d.GetType().Name, listenerBeingAdded.GetType().Name));
        }
    }

    // Removing a listener of an event nobody listens to does nothing.
    public static void OnListenerRemoving(string eventType, Delegate listenerBeingRemoved)
    {
        if (!eventTable.ContainsKey(eventType))
        {
            eventTable.Add(eventType, null);
        }

        Delegate d = eventTable[eventType];
        if (d != null && d.GetType() != listenerBeingRemoved.GetType())
        {
            throw new Exception(string.Format("Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}", eventType, d.GetType().Name, listenerBeingRemoved.GetType().Name));
        }
    }

    public static void OnListenerRemoved(string eventType)
    {
        // Delegate subtraction yields null once the last handler is gone, which is the signal to
        // drop the key.
        if (eventTable[eventType] == null)
        {
            eventTable.Remove(eventType);
        }
    }

    public static void OnBroadcasting(string eventType, MessengerMode mode)
    {
        if (mode == MessengerMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType))
        {
            throw new Exception(string.Format("Broadcasting message {0} but no listener found.", eventType));
        }
    }

    public static Exception CreateBroadcastSignatureException(string eventType)
    {
        return new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", eventType));
    }
}
