using UnityEngine;

/// <summary>
/// One instance of T at a time, reachable through instance. With keepAlive the instance is kept
/// across scene loads, and a later copy destroys itself.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T instance { get; private set; }

    [SerializeField] protected bool keepAlive;

    public virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            if (keepAlive)
            {
                Destroy(gameObject);
                return;
            }
        }

        instance = (T)this;
        if (keepAlive)
            DontDestroyOnLoad(gameObject);
    }
}
