using UnityEngine;

/// <summary>
/// The content of a scrolling list: rows are instantiated under its transform, and errorFallback is
/// what shows when the list has nothing.
/// </summary>
public class ListContainer : MonoBehaviour
{
    public GameObject errorFallback;

    public void Clear()
    {
        foreach (Transform row in transform)
        {
            if (row.gameObject != errorFallback)
                Destroy(row.gameObject);
        }
    }
}
