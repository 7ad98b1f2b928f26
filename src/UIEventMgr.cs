using System;
using System.Collections.Generic;

/// <summary>
/// The UI's event bus: handlers subscribe to an event key (a value of UIEventType or of
/// UIHudEvent.HudEvent) and Fire calls each of them with the sender and the arguments.
/// </summary>
public class UIEventMgr
{
    public static readonly UIEventMgr Pool = new UIEventMgr();

    Dictionary<Enum, List<Delegate>> handlers = new Dictionary<Enum, List<Delegate>>();

    public void Subscribe(Enum key, Action<object, EventArgs> handler)
    {
        Subscribe<EventArgs>(key, handler);
    }

    public void Subscribe<T>(Enum key, Action<object, T> handler) where T : EventArgs
    {
        List<Delegate> list;
        if (!handlers.TryGetValue(key, out list))
        {
            handlers[key] = list = new List<Delegate>();
        }
        list.Add(handler);
    }

    public void Unsubscribe(Enum key, Action<object, EventArgs> handler)
    {
        Unsubscribe<EventArgs>(key, handler);
    }

    public void Unsubscribe<T>(Enum key, Action<object, T> handler) where T : EventArgs
    {
        List<Delegate> list;
        if (handlers.TryGetValue(key, out list))
        {
            list.Remove(handler);
        }
    }

    /// <summary>
    /// Each handler of the key gets the arguments; handlers that subscribe or unsubscribe while
    /// it runs take effect from the next Fire.
    /// </summary>
    public void Fire(Enum key, object sender = null, EventArgs args = null)
    {
        List<Delegate> list;
        if (!handlers.TryGetValue(key, out list))
        {
            return;
        }
        foreach (var handler in list.ToArray())
        {
            handler.DynamicInvoke(sender, args ?? EventArgs.Empty);
        }
    }
}
