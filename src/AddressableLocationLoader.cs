/*
 * Looks up every Addressables resource location tagged with a label and appends them to a
 * caller-owned list, so several label results can be collected in one list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

public static class AddressableLocationLoader
{
    public static async Task GetAll(string label, List<IResourceLocation> loadedLocations)
    {
        var locations = await Addressables.LoadResourceLocationsAsync(label, null).Task;

        // The list is appended to and never cleared, so a reused list keeps its earlier entries.
        loadedLocations.AddRange(locations);
    }
}
