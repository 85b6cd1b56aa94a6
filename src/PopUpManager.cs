/*
 * Queues popup requests and shows them one at a time. Update takes the next request whenever no
 * popup is active, loads the prefab named after its mode from Resources/Popups under the object
 * named UI, and shows it. HidePopup clears the active slot so the next popup can appear, and fires
 * onAllPopupsClosed when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopUpManager : Singleton<PopUpManager>
{
    Popup activePopup = null;
    Queue<Popup.Data> popupQueue = new Queue<Popup.Data>();

    public Action onAllPopupsClosed;

    public int QueueCount
    {
        get { return popupQueue.Count; }
    }

    public bool HasActivePopup
    {
        get
        {
            return this.activePopup != null;
        }
    }

    public void PopUp(Popup.Data data)
    {
        print($"DATA: {data.mode} {data.message}");
        var parentTransform = GameObject.Find("UI").transform;

        // A request whose mode is already waiting in the queue is dropped, unless it is a
        // SimplePopup. The popup on screen is no longer queued, so its mode can be queued again.
        if (popupQueue.Count > 0 && !data.mode.Equals(Popup.Mode.SimplePopup) && 
            popupQueue.Any(d => d.mode.Equals(data.mode)))
        {
            return;
        }

        popupQueue.Enqueue(data);
    }

    public void HidePopup(Popup popup)
    {
        activePopup = null;

        if (QueueCount == 0)
        {
            onAllPopupsClosed?.Invoke();
        }
    }

    public Popup GetPopUpInstance(Popup.Mode mode)
    {
        var parentTransform = GameObject.Find("UI").transform;
        return (Instantiate(Resources.Load("Popups/" + mode), parentTransform) as GameObject).GetComponent<Popup>();
    }

    private void Update()
    {
        // Escape goes to the active popup as an overlay click, and a new popup is dequeued only in
        // frames without it.
        if (Input.GetKeyUp(KeyCode.Escape) && activePopup != null)
        {
            activePopup.OnOverlayClick();
        }
        else if (popupQueue.Count > 0 && activePopup == null)
        {
            Popup.Data currentPopup = popupQueue.Dequeue();

            if (currentPopup == null)
            {
                return;
            }

            Popup popup = GetPopUpInstance(currentPopup.mode);
            try
            {
                activePopup = popup;
                popup.Show(currentPopup);
            }
            catch (KeyNotFoundException exception)
            {
                print($"Popup: {currentPopup.mode} not loaded yet. {exception.Message}");
                activePopup = null;
            }
        }
    }

    /// <summary>
    /// Drops the active reference and all pending requests without destroying a popup object
    /// already on screen.
    /// </summary>
    public void Clear()
    {
        activePopup = null;
        popupQueue.Clear();
    }
}
