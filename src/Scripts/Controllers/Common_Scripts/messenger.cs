/*
 * Event bus for parameterless events, keyed by event name in the table it shares with the generic
 * Messenger classes. Handlers for one name are combined into a single multicast Callback.
 * MessengerInternal checks each add and remove for a matching delegate type, and Broadcast throws
 * if the stored delegate has another signature.
 */
using System;
using System.Collections.Generic;

public static class Messenger
{
    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, Callback handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType)
    {
        Messenger.Broadcast(eventType, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            var callback = d as Callback;
            if (callback != null)
                callback();
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }

}
