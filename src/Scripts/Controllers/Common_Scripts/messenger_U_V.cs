/*
 * Three-argument front end to the shared event table: each event name holds one multicast
 * Callback<T, U, V>, built by delegate combination and invoked by Broadcast.
 */
using System;
using System.Collections.Generic;

public static class Messenger<T, U, V>
{
    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, Callback<T, U, V> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // The indexer read throws unless OnListenerAdding has left the key present; combining a
        // null entry with handler yields just handler.
        eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U, V> handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3)
    {
        Messenger<T, U, V>.Broadcast(eventType, arg1, arg2, arg3, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        // Unregistered events do nothing; a stored value that isn't a Callback<T, U, V>, null
        // included, raises the signature exception.
        if (eventTable.TryGetValue(eventType, out d))
        {
            var callback = d as Callback<T, U, V>;
            if (callback != null)
                callback(arg1, arg2, arg3);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }

}
