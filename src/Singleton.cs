using UnityEngine;

// 씬에 단 하나만 존재해야 하는 MonoBehaviour (ex GameManager, AudioManager 등)
// 어디서든 Instance로 접근할 수 있게 하고, persistAcrossScenes면 씬 전환 시 파괴되지 않도록 함
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    [SerializeField]
    protected bool persistAcrossScenes;

    static T instance;

    /// <summary>
    /// Null until the first instance's Awake has run, and again after that instance is destroyed.
    /// </summary>
    public static T Instance
    {
        get
        {
            return instance;
        }
    }

    protected virtual void Awake()
    {
        // The first instance to wake up wins.
        if (instance == null)
        {
            instance = this as T;
            if (persistAcrossScenes)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
        else
        {
            // Later duplicates destroy their whole GameObject, not only this component.
            Destroy(gameObject);
        }
    }

    // 싱글톤 Instance 해제
    protected virtual void OnDestroy()
    {
        // A destroyed duplicate must not clear the surviving instance.
        if (instance == this as T)
        {
            instance = null;
        }
    }
}
