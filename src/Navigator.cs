/*
 * Switches pages by Page.Mode through a static instance. It also handles Escape when no popup is
 * up: it closes the current page, or on the main page asks whether to quit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Navigator : MonoBehaviour
{
    public static Navigator instance;
    Dictionary<Page.Mode, Page> pageMap;
    public Page.Mode activePage = Page.Mode.Main;

    [SerializeField] List<Page> pages;
    [SerializeField] Header header;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && !PopUpManager.Instance.HasActivePopup)
        {
            if (activePage != Page.Mode.Main)
            {
                pageMap[activePage].Close();
            }
            else
            {
                PopUpManager.Instance.PopUp(new Popup.Data()
                {
                    message = LocalizationExt.L("popup_exit_message"),
                    decline = LocalizationExt.L("popup_exit_submit"),
                    declineColor = Popup.Colors.Red,
                    onDecline = Application.Quit,
                    accept = LocalizationExt.L("button_decline")
                });
            }
        }
    }

    public void OpenPage(Page.Mode mode, Page.Data data = null)
    {
        // The map is built lazily from object names minus their last five characters, so an object
        // named BoardPanel maps to Board. A name that does not parse, or a repeated one, throws.
        if (pageMap == null)
        {
            pageMap = new Dictionary<Page.Mode, Page>();
            foreach (Page page in pages)
            {
                pageMap.Add((Page.Mode)Enum.Parse(typeof(Page.Mode), page.name.Substring(0, page.name.Length - 5)), page);
            }
        }

        // Main stays open under MiniGames, and any other target closes it. Leaving Board also
        // closes Board.
        if (mode != Page.Mode.MiniGames && mode != Page.Mode.Main)
            pageMap[Page.Mode.Main].Close();

        if (mode != Page.Mode.Board && activePage == Page.Mode.Board)
            pageMap[Page.Mode.Board].Close();

        activePage = mode;
        pageMap[mode].Open(data);
    }

    /// <summary>
    /// Whichever page closed, navigation returns to Main.
    /// </summary>
    public void ClosePage(Page page)
    {
        OpenPage(Page.Mode.Main);
    }

    public void UpdateHeader()
    {
        header.RefereshElements();
    }
}
