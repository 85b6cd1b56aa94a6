using UnityEngine;

/// <summary>
/// One component of type T for the whole run. Instance finds the one in the loaded scenes, or makes
/// a new GameObject named after T to hold it, and keeps it across scene loads. A second one that
/// wakes while another is alive removes its own GameObject, so a scene loaded again does not bring a
/// copy; once the kept one is destroyed, the next Instance finds or makes a new one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = (T)this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
}
