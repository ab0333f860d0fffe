/*
 * Gives a MonoBehaviour type one live instance reached through Instance: the one registered in its
 * Awake, else the one found in the scene, else a new GameObject named after the type. The instance
 * is kept across scene loads.
 */
using UnityEngine;

namespace TelneDor.Core
{
    public abstract class AutoLoadSingleton<T> : MonoBehaviour where T : AutoLoadSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                if (_instance == null)
                {
                    // Awake runs inside AddComponent and registers the new instance.
                    new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = (T)this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public abstract class AutoLoadManager<T> : AutoLoadSingleton<T> where T : AutoLoadManager<T>
    {
    }

    public abstract class AutoCreateSingleton<T> : AutoLoadSingleton<T> where T : AutoCreateSingleton<T>
    {
    }
}
