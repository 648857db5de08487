/*
 * Runs a coroutine from code that has no MonoBehaviour of its own. Each call creates a new
 * GameObject that survives scene loads and destroys itself once the wrapped coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coroutiner
{
    public static Coroutine StartCoroutine (IEnumerator iterationResult)
    {
        var coroutinerInstantiator = new GameObject("Coroutiner");
        var coroutinerInstance = coroutinerInstantiator.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
        return coroutinerInstance.ProcessWork(iterationResult);
    }
}

public class CoroutinerInstance : MonoBehaviour
{
    void Awake()
    {
        // Keeping the host alive across scene loads stops the coroutine from being cut off
        // partway.
        DontDestroyOnLoad(this);
    }

    public Coroutine ProcessWork (IEnumerator iterationResult)
    {
        return StartCoroutine(DestroyWhenComplete(iterationResult));
    }

    public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
    {
        // Yielding on the nested coroutine holds back the Destroy until that coroutine has
        // finished.
        yield return StartCoroutine(iterationResult);
        Destroy(gameObject);
    }
}
