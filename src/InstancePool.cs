/*
 * Keeps one queue of inactive GameObject instances for each key. A pool is filled once when it is
 * created: later calls for the same key change nothing. Pull takes an instance off the queue
 * without returning it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// keep track of every key and respective pool.
/// keeps track of which instances are in the pool.
/// </summary>
public class InstancePool : Singleton<InstancePool>
{
    private readonly Dictionary<string, Queue<GameObject>> poolDictionary = new();

    public GameObject Pull(string key)
    {
        if (poolDictionary.ContainsKey(key))
        {
            // Dequeue throws InvalidOperationException once every instance of this key has been
            // pulled.
            return poolDictionary[key].Dequeue();
        }

        // An unknown key gives null instead of an exception.
        return null;
    }

    public bool HasKey(string key)
    {
        return poolDictionary.ContainsKey(key);
    }

    public void MakePoolForKey(string key, int poolSize, GameObject asset)
    {
        if (poolDictionary.ContainsKey(key))
            return;

        poolDictionary.Add(key, new Queue<GameObject>(poolSize));
        for (int i = 0; i < poolSize; i++)
        {
            // Created without a parent and deactivated, so pooled copies stay idle until pulled.
            var instance = Instantiate(asset);

            instance.SetActive(false);

            poolDictionary[key].Enqueue(instance);
        }
    }
}
