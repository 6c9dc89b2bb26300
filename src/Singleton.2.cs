using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    [SerializeField]
    protected bool persistAcrossScenes;
    
    public static T Instance { get; private set; }
    
    // 싱글톤, 씬이 로드될때 게임오브젝트 파괴
    protected virtual void Awake()
    {
        // 첫 로드면 Instance에 등록 후 파괴 방지
        if (Instance == null)
        {
            Instance = this as T;
            if (persistAcrossScenes)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
        // 첫 로드가 아니면 현재 게임오브젝트 파괴
        else
        {
            Destroy(gameObject);
        }
    }
    // 싱글톤 Instance 해제
    protected virtual void OnDestroy()
    {
        if (Instance == this as T)
        {
            Instance = null;
        }
    }
}
