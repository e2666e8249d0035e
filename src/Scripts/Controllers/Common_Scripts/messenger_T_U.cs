/*
 * Two-argument version of Messenger that stores Callback<T, U> handlers per name in the table
 * shared with the other Messenger classes. Mixing argument types under one name throws on add or
 * remove, and on broadcast when the stored delegate is not a Callback<T, U>.
 */
using System;
using System.Collections.Generic;

public static class Messenger<T, U>
{
    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        Messenger<T, U>.Broadcast(eventType, arg1, arg2, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode)
    {
        // A name with no entry is a silent no-op in the default mode; REQUIRE_LISTENER makes
        // OnBroadcasting throw first.
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            var callback = d as Callback<T, U>;
            if (callback != null)
                callback(arg1, arg2);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }

}
