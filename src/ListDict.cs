using System;
using System.Collections.Generic;

/// <summary>
/// A list kept in step with a dictionary: List holds the values in the order they were added,
/// and the dictionary finds a value by its key. Adding an existing key replaces its value.
/// </summary>
public class ListDict<K, V> where V : class
{
    private Dictionary<K, V> dict = new Dictionary<K, V>();

    public List<V> List { get; private set; } = new List<V>();

    public int Count
    {
        get
        {
            return List.Count;
        }
    }

    public void Add(V value, K key)
    {
        Remove(key);
        dict.Add(key, value);
        List.Add(value);
    }

    /// <summary>
    /// Returns null for a key that is not there.
    /// </summary>
    public V Get(K key)
    {
        V value;
        return dict.TryGetValue(key, out value) ? value : null;
    }

    public bool ContainsKey(K key)
    {
        return dict.ContainsKey(key);
    }

    public bool Remove(K key)
    {
        V value;
        if (!dict.TryGetValue(key, out value))
        {
            return false;
        }
        dict.Remove(key);
        List.Remove(value);
        return true;
    }

    public void Clear()
    {
        dict.Clear();
        List.Clear();
    }

    public void ForEach(Action<V> action)
    {
        List.ForEach(action);
    }
}
