/*
 * One-argument version of Messenger that stores Callback<T> handlers per name in the shared table.
 * While listeners remain, a name used here cannot also be used by Messenger or by Messenger<T>
 * with another T. MessengerInternal throws on such an add or remove, and Broadcast throws when the
 * stored delegate is not a Callback<T>.
 */
using System;
using System.Collections.Generic;

public static class Messenger<T>
{
    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, Callback<T> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T>)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1)
    {
        Messenger<T>.Broadcast(eventType, arg1, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            var callback = d as Callback<T>;
            if (callback != null)
                callback(arg1);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }

}
