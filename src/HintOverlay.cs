/*
 * Sets the overlay's message and activates the object to show it; deactivating the object hides
 * it.
 */
using RTLTMPro;
using UnityEngine;

public class HintOverlay : MonoBehaviour
{
    [SerializeField] RTLTextMeshPro messageText;

    public void Show(string message)
    {
        messageText.text = message;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
