/*
 * Gives each component type one shared instance, found lazily in the scene.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance 
    {
        get { 
            // The lookup repeats while nothing is found, and OnDestroy clears the cache so a later
            // object is found anew.
            if(instance == null)
            {   
                instance = FindObjectOfType(typeof(T)) as T;
            }

            return instance;
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
