/*
 * Shows a single text toast by activating its object. Calling Show again with the same text while
 * the toast is visible does nothing, and Hide deactivates it.
 */
using TMPro;
using UnityEngine;
using RTLTMPro;

public class Toast : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro textDisplay;

    public void Show(string text)
    {
        if (gameObject.activeSelf && textDisplay.text == text)
            return;
        gameObject.SetActive(true);
        textDisplay.text = text;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
