/*
 * Base page: Open stores the data, fires the open trigger and shows the object, while Close only
 * fires the close trigger. ImmediateClose hides the object and sends the navigator back to Main.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class Page : MonoBehaviour
{
    public enum Mode { Main, Board, MiniGames, Friends, Tower, Profile, CueStick, Ranking, Shop, MessageBox, Settings }

    public bool isOpen;

    public Data data;

    protected Animator animator;

    public virtual void Open(Data data = null)
    {
        this.data = data;

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        animator.SetTrigger("open");
        gameObject.SetActive(true);
        isOpen = true;
    }

    public virtual void Close()
    {
        // A page that was never opened returns here, before its uncached Animator would be used.
        if (!isOpen)
        {
            return;
        }

        animator.SetTrigger("close");
    }

    void ImmediateClose()
    {
        gameObject.SetActive(isOpen = false);
        Navigator.instance?.ClosePage(this);
    }

    public void OpenPage(int mode)
    {
        // The int is cast by enum position, so 2 opens MiniGames.
        var pageMode = (Mode)mode;
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MainPage, pageMode.ToString());
        Navigator.instance?.OpenPage(pageMode);
    }

    protected void DestroyRows(Transform container)
    {
        // Destruction waits until frame end, so iterating the children is not disturbed.
        foreach (Transform row in container)
        {
            Destroy(row.gameObject);
        }
    }

    public class Data
    {
        public object metadata;
    }
}
