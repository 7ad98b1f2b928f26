using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine.Networking;

/// <summary>
/// Extension methods the game reads server replies with. The server sends numbers either as
/// numbers or as strings, so the As* readers take both. The Get* and Try* readers give the
/// default when the key is missing or null; Try* also when the value can't be read.
/// </summary>
public static class MyExtensions
{
    #region JsonData

    public static int AsInt(this JsonData jsd)
    {
        if (jsd.IsInt) return (int)jsd;
        if (jsd.IsLong) return (int)(long)jsd;
        if (jsd.IsDouble) return (int)(double)jsd;
        if (jsd.IsBoolean) return (bool)jsd ? 1 : 0;
        return int.Parse((string)jsd, CultureInfo.InvariantCulture);
    }

    public static double AsDouble(this JsonData jsd)
    {
        if (jsd.IsDouble) return (double)jsd;
        if (jsd.IsInt) return (int)jsd;
        if (jsd.IsLong) return (long)jsd;
        return double.Parse((string)jsd, CultureInfo.InvariantCulture);
    }

    public static bool AsBool(this JsonData jsd)
    {
        if (jsd.IsBoolean) return (bool)jsd;
        if (jsd.IsString) return (string)jsd == "1" || string.Equals((string)jsd, "true", StringComparison.OrdinalIgnoreCase);
        return jsd.AsDouble() != 0;
    }

    /// <summary>
    /// Strings as they are, other values as their JSON text.
    /// </summary>
    public static string AsString(this JsonData jsd)
    {
        if (null == jsd) return null;
        return jsd.IsString ? (string)jsd : jsd.ToJson();
    }

    public static IEnumerable<JsonData> AsArray(this JsonData jsd)
    {
        for (int i = 0; null != jsd && jsd.IsArray && i < jsd.Count; i++)
        {
            yield return jsd[i];
        }
    }

    /// <summary>
    /// The child under key, or null when jsd is no object or has no such key.
    /// </summary>
    public static JsonData TryKey(this JsonData jsd, string key)
    {
        if (null == jsd || !jsd.IsObject || !jsd.ContainsKey(key)) return null;
        return jsd[key];
    }

    public static int GetInt(this JsonData jsd, string key, int def)
    {
        var child = jsd.TryKey(key);
        return null == child ? def : child.AsInt();
    }

    public static double GetDouble(this JsonData jsd, string key, double def)
    {
        var child = jsd.TryKey(key);
        return null == child ? def : child.AsDouble();
    }

    public static string GetString(this JsonData jsd, string key, string def = null)
    {
        var child = jsd.TryKey(key);
        return null == child ? def : child.AsString();
    }

    public static int TryInt(this JsonData jsd, string key, int def = 0)
    {
        try
        {
            return jsd.GetInt(key, def);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return def;
        }
    }

    public static string TryString(this JsonData jsd, string key, string def)
    {
        var child = jsd.TryKey(key);
        return null == child || child.IsArray || child.IsObject ? def : child.AsString();
    }

    /// <summary>
    /// The child array under key; the server may also send it as a string holding the array.
    /// </summary>
    public static JsonData TryChildStr2Array(this JsonData jsd, string key, JsonData def = null)
    {
        var child = Str2Json(jsd.TryKey(key));
        return null != child && child.IsArray ? child : def;
    }

    /// <summary>
    /// The child object under key; the server may also send it as a string holding the object.
    /// </summary>
    public static JsonData TryChildStr2Object(this JsonData jsd, string key)
    {
        var child = Str2Json(jsd.TryKey(key));
        return null != child && child.IsObject ? child : null;
    }

    static JsonData Str2Json(JsonData child)
    {
        if (null == child || !child.IsString) return child;
        try
        {
            return JsonMapper.ToObject((string)child);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Each element of an array (each value of an object); nothing for null.
    /// </summary>
    public static void ForEach(this JsonData jsd, Action<JsonData> action)
    {
        if (null == jsd) return;
        if (jsd.IsObject)
        {
            foreach (var key in new List<string>(jsd.Keys)) action(jsd[key]);
            return;
        }
        for (int i = 0; jsd.IsArray && i < jsd.Count; i++)
        {
            action(jsd[i]);
        }
    }

    #endregion

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }

    public static int TryParseInt(this string s, int def)
    {
        int v;
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
    }

    /// <summary>
    /// The request's error, or null when it succeeded.
    /// </summary>
    public static string WWWerror(this UnityWebRequest www)
    {
        if (www.isNetworkError || www.isHttpError)
        {
            return string.IsNullOrEmpty(www.error) ? "error" : www.error;
        }
        return null;
    }

    /// <summary>
    /// A screen's list of rows, element 0 the template: clones it until there are count rows,
    /// shows the first count (show gets the row and its index) and hides the rest.
    /// </summary>
    public static void ShowRows<T>(this List<T> rows, int count, Action<T, int> show) where T : UnityEngine.Component
    {
        for (int i = rows.Count; i < count; i++)
        {
            rows.Add(UnityEngine.Object.Instantiate(rows[0], rows[0].transform.parent, false));
        }
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].gameObject.SetActive(i < count);
            if (i < count)
            {
                show(rows[i], i);
            }
        }
    }
}
