using UnityEngine;

/// <summary>
/// Base of the scene's single components. Instance is set when the component wakes and cleared
/// when it is destroyed; nothing is created on demand, so callers test it for null.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        Instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
