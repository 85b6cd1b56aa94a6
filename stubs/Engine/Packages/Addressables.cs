// Stand-in for Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): answers
// from a registry that the host fills with Register(key, asset, labels). Locations are found by label
// or key; loads and instantiations complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public readonly struct AsyncOperationHandle<T>
    {
        public Task<T> Task { get; }
        internal AsyncOperationHandle(Task<T> task) { Task = task; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        sealed class Location : IResourceLocation
        {
            public string PrimaryKey { get; set; }
            public string[] labels;
            public object asset;
        }

        static readonly List<Location> registry = new List<Location>();

        /// <summary>The host's side: an asset under its key (such as "Assets/Prefabs/InGame/Tooltip.prefab")
        /// and the labels it is found by (such as "Prefabs").</summary>
        public static void Register(string key, object asset, params string[] labels)
        {
            registry.RemoveAll(l => l.PrimaryKey == key);
            registry.Add(new Location { PrimaryKey = key, asset = asset, labels = labels });
        }

        /// <summary>
        /// In this stub this completes at once, unlike Addressables, which finds locations
        /// asynchronously; a key that is not a string throws InvalidCastException here.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            IList<IResourceLocation> found = registry
                .Where(l => (l.PrimaryKey == (string)key || l.labels.Contains((string)key)) && (type == null || type.IsInstanceOfType(l.asset)))
                .ToList<IResourceLocation>();
            return Done(found);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(IResourceLocation location)
        {
            var asset = ((Location)location).asset;
            if (asset is T t) return Done(t);
            if (asset is Sprite s && typeof(T).IsAssignableFrom(typeof(List<Sprite>))) return Done((T)(object)new List<Sprite> { s });
            return new AsyncOperationHandle<T>(Task.FromException<T>(new InvalidCastException(location.PrimaryKey + " is not a " + typeof(T).Name)));
        }

        /// <summary>
        /// In this stub the object is instantiated before the handle is returned, whereas
        /// Addressables completes the instantiation later.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(IResourceLocation location) =>
            Done(Object.Instantiate((GameObject)((Location)location).asset));

        static AsyncOperationHandle<T> Done<T>(T value) => new AsyncOperationHandle<T>(Task.FromResult(value));
    }
}
