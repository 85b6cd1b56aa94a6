/*
 * Indexes Addressables content by label, then creates prefab instances and hands out audio clips
 * and sprites by short key. LoadAssets must finish before any other call: it fully loads every
 * prefab, but only records the locations of sounds and sprites. Clips and sprites are loaded on
 * first request and cached by key. Pooled instantiation goes through InstancePool, which gets one
 * pool per prefab path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;


public class AddressableManager : Singleton<AddressableManager>
{
    /// <summary>
    /// Holds loaded prefab assets keyed by full asset path, such as
    /// "Assets/Prefabs/UI/Button.prefab".
    /// </summary>
    private readonly Dictionary<string, GameObject> loadedPrefabs = new();
    private Dictionary<string, IResourceLocation> soundsLocations = new();
    private Dictionary<string, AudioClip> cachedAudioClips = new();
    private Dictionary<string, IResourceLocation> spritesLocations = new();
    private Dictionary<string, Sprite> cachedSprites = new();

    [SerializeField]
    private string prefabLabel = "Prefabs";
    private bool initialized = false;

    public bool soundsReady { get; private set; } = false;

    public async Task LoadAssets()
    {
        // The flag is only set at the very end, so a second call made before the first finishes
        // runs again; the ContainsKey checks and TryAdd keep that from adding duplicates.
        if (initialized) return;
        List<IResourceLocation> loadedLocations = new();

        await AddressableLocationLoader.GetAll(prefabLabel, loadedLocations);

        foreach (var item in loadedLocations)
        {
            if (loadedPrefabs.ContainsKey(item.PrimaryKey))
            {
                continue;
            }

            var asset = await Addressables.LoadAssetAsync<GameObject>(item);

            loadedPrefabs.TryAdd(item.PrimaryKey, asset);
        }

        loadedLocations = new();
        await AddressableLocationLoader.GetAll("Sounds", loadedLocations);

        foreach (var item in loadedLocations)
        {
            // Strips the folder and extension, so "Assets/Sounds/Musics/Theme.mp3" becomes
            // "Musics/Theme.mp3", then "Musics/Theme", then "Theme"; if two files reduce to the
            // same name, the first one wins.
            var name = item.PrimaryKey.Replace("Assets/Sounds/", "").Replace(".mp3", "").Replace("Musics/", "");
            if (soundsLocations.ContainsKey(name))
                continue;
            soundsLocations.Add(name, item);
        }
        // Set before the sprite locations are gathered, so sounds can be requested while sprites
        // are still being indexed.
        soundsReady = true;

        loadedLocations = new();
        await AddressableLocationLoader.GetAll("Sprites", loadedLocations);

        foreach (var item in loadedLocations)
        {
            // Keeps only the file name without its extension, so "Assets/Sprites/UI/coin.png"
            // becomes "coin".
            var name = item.PrimaryKey.Split('/').Last().Split('.')[0];
            if (spritesLocations.ContainsKey(name))
                continue;
            spritesLocations.Add(name, item);
        }

        initialized = true;
    }

    public List<T> InstantiateByFolderKey<T>(string key, Transform parent, bool usePool)
        where T : UnityEngine.Object
    {
        // Matches by path prefix under the prefab folder; each match is then instantiated again by
        // its folder key plus the prefab's name, so that name must match the file name.
        var pathPrefix = "Assets/" + prefabLabel + "/" + key;
        return loadedPrefabs
            .Where(pair => pair.Key.StartsWith(pathPrefix))
            .ToList()
            .Select(prefab => InstantiateByKey<T>(key + "/" + prefab.Value.name, parent, usePool))
            .ToList();
    }

    public T InstantiateByKey<T>(string key, Transform parent, bool usePool) where T : UnityEngine.Object
    {
        // The key omits the root folder and the extension, so "UI/Button" becomes
        // "Assets/Prefabs/UI/Button.prefab"; a key that was not loaded throws
        // KeyNotFoundException.
        var prefabFullName = "Assets/" + prefabLabel + "/" + key + ".prefab";

        if (!usePool)
        {
            var component = Instantiate(loadedPrefabs[prefabFullName], parent).GetComponent<T>();
            // Replaces Unity's default "(Clone)" name with the prefab's own name.
            component.name = loadedPrefabs[prefabFullName].name;
            return component;
        }
        else
        {
            if (InstancePool.Instance.HasKey(prefabFullName))
            {
                // A pooled object is returned as it is queued: inactive, not placed under the
                // given parent, and removed from the queue, so an empty queue makes Dequeue throw.
                return InstancePool.Instance.Pull(prefabFullName).GetComponent<T>();
            }
            else
            {
                var instance = Instantiate(loadedPrefabs[prefabFullName], parent);
                instance.name = loadedPrefabs[prefabFullName].name;

                // The instance returned here is not itself pooled; the pool gets one separate
                // inactive copy.
                InstancePool.Instance.MakePoolForKey(prefabFullName, 1, instance);

                return instance.GetComponent<T>();
            }
        }
    }

    public T InstantiateByKey<T>(string key) where T : UnityEngine.Object => InstantiateByKey<T>(key, null, false);
    public T InstantiateByKey<T>(string key, Transform parent) where T : UnityEngine.Object => InstantiateByKey<T>(key, parent, false);

    public List<T> InstantiateMultipleByKey<T>(string key, Transform parent, int count, bool usePool)
        where T : UnityEngine.Object
    {
        var list = new List<T>();
        // A count of zero or less returns an empty list.
        for (int i = 0; i < count; i++)
        {
            list.Add(InstantiateByKey<T>(key, parent, usePool)); ;
        }
        return list;
    }

    public static async Task ByLoadedAddress<T>(List<IResourceLocation> loadedLocations, List<T> objects) where T : UnityEngine.Object
    {
        foreach (var item in loadedLocations)
        {

            // Instances are created one after another, in list order.
            var instance = await Addressables.InstantiateAsync(item).Task;
            // InstantiateAsync yields a GameObject, so for any T that GameObject is not assignable
            // to, the list receives null.
            objects.Add(instance as T);
        }
    }

    /// <summary>
    /// Delivers the clip only through the callback, and only when a clip was found; an unknown key
    /// logs an error and the callback is not called.
    /// </summary>
    public async void LoadSound(string key, Action<AudioClip> onComplete = null)
    {
        var asset = default(AudioClip);

        if (cachedAudioClips.ContainsKey(key))
        {
            asset = cachedAudioClips[key];
        }
        else
        {
            if (soundsLocations.ContainsKey(key))
            {
                asset = await Addressables.LoadAssetAsync<AudioClip>(soundsLocations[key]);

                // Checked again after the await, because another call with the same key may have
                // cached the clip in the meantime.
                if (!cachedAudioClips.ContainsKey(key))
                {
                    cachedAudioClips.Add(key, asset);
                }
            }
            else
            {
                Debug.LogError("Sound is not found in folder, Key: " + key);
            }
        }

        if (asset) onComplete?.Invoke(asset);
    }

    /// <summary>
    /// Loads the asset as a list of sprites and returns the one at index. The cache is keyed by
    /// name alone, so once a name is cached, later index values are ignored. A key with no recorded
    /// location throws inside this async void method.
    /// </summary>
    public async void LoadSprite(string key, Action<Sprite> onComplete = null, int index = 0)
    {
        if (cachedSprites.ContainsKey(key))
        {
            onComplete?.Invoke(cachedSprites[key]);
        }
        else
        {
            var sprite = (await Addressables.LoadAssetAsync<IList<Sprite>>(spritesLocations[key]))[index];

            if (!cachedSprites.ContainsKey(key))
            {
                cachedSprites.Add(key, sprite);
            }

            onComplete?.Invoke(sprite);
        }
    }
}
