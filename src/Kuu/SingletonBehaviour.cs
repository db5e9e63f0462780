// Singleton components: one found in the current scene, or one created on demand and kept across scenes.
using UnityEngine;

/// <summary>gi() returns the instance in the current scene (the one that woke, else the first found).</summary>
public class SingletonBehaviourInScene<T> : CacheBehaviour where T : MonoBehaviour
{
    static T sInstance;

    public static T gi()
    {
        if (sInstance == null) sInstance = FindObjectOfType<T>();
        return sInstance;
    }

    protected virtual void Awake()
    {
        if (sInstance == null) sInstance = this as T;
    }
}

/// <summary>gi() returns the live instance, creating it on a DontDestroyOnLoad GameObject when missing.</summary>
public class SingletonBehaviourCreateDontDestroy<T> : CacheBehaviour where T : MonoBehaviour
{
    static T sInstance;

    public static T gi()
    {
        if (sInstance == null)
        {
            var go = new GameObject(typeof(T).Name);
            DontDestroyOnLoad(go);
            sInstance = go.AddComponent<T>();
        }
        return sInstance;
    }

    /// <summary>The latest woken instance wins (e.g. the one Global adds to itself).</summary>
    protected virtual void Awake()
    {
        sInstance = this as T;
    }
}
