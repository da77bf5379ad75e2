/*
 * Routes named notifications to registered handlers through a lazily created singleton. Each flag
 * maps to a table from observer object to handler, so an observer holds at most one handler per
 * flag and a second AddObserver for the same pair is ignored. PostNotify calls every handler
 * registered for a flag, passing args only to NotifiHandlerParams handlers, and drops the flag
 * once its table is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;


public class ObserverNotificationCenter
{
    public delegate void NotifiHandlerParams(params object[] args);

    private static ObserverNotificationCenter instance;

    /// <summary>
    /// Keys are flags and values are Hashtables keyed by observer; Hashtable has no defined order,
    /// so the handlers of one flag run in no set order.
    /// </summary>
    private Hashtable notifications;

    private ObserverNotificationCenter()
    {
        this.notifications = new Hashtable();
    }

    public static ObserverNotificationCenter Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObserverNotificationCenter();
            }
            return instance;
        }
    }

    /// <summary>
    /// Parameterless overload; args given to PostNotify are not delivered to handlers added this
    /// way.
    /// </summary>
    public void AddObserver(object obj, string flag, Action action)
    {
        AddNotificationFun(obj, flag, action);
    }

    public void AddObserver(object obj, string flag, NotifiHandlerParams handler)
    {
        AddNotificationFun(obj, flag, handler);
    }

    /// <summary>
    /// Unknown flags and observers are ignored; an emptied flag is removed, so the next add creates
    /// a fresh table.
    /// </summary>
    public void RemoveObserver(object obj, string flag)
    {
        if (this.notifications.Contains(flag))
        {
            Hashtable table = this.notifications[flag] as Hashtable;
            if (table.Contains(obj))
            {
                table.Remove(obj);
            }
            if (table.Keys.Count == 0)
            {
                this.notifications.Remove(flag);
            }
        }
    }

    public void PostNotify(string flag, params object[] args)
    {
        if (this.notifications.Contains(flag))
        {
            Hashtable table = this.notifications[flag] as Hashtable;
            // Removals are collected first because a Hashtable cannot be changed while its keys
            // are being enumerated.
            List<object> toRemove = new List<object>();
            foreach (object key in table.Keys)
            {
                // For a destroyed Unity object used as an observer key, UnityEngine.Object's
                // Equals override returns true here, so its entry is dropped.
                if (key.Equals(null) || table[key].Equals(null))
                {
                    Debug.LogError(string.Format("Check u .cs ! message is {0}, the observer is null, u destory it", flag));
                    toRemove.Add(key);
                }
            }
            toRemove.ForEach(data => { table.Remove(data); });

            if (table.Keys.Count == 0)
            {
                this.notifications.Remove(flag);
            }
            else
            {
                // Handlers must not add or remove observers for this same flag while they run,
                // because the table is being enumerated.
                foreach (object handler in table.Values)
                {
                    if (handler is Action)
                    {
                        (handler as Action).Invoke();
                    }
                    else
                    {
                        (handler as NotifiHandlerParams).Invoke(args);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For an observer and flag pair that is already present, the first handler is kept.
    /// </summary>
    private void AddNotificationFun(object obj, string flag, object handler)
    {
        if (notifications.Contains(flag))
        {
            Hashtable table = notifications[flag] as Hashtable;
            if (!table.Contains(obj))
            {
                table.Add(obj, handler);
            }
        }
        else
        {
            Hashtable table = new Hashtable();
            table.Add(obj, handler);

            notifications.Add(flag, table);
        }
    }
}
