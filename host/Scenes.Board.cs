// The host's Menu details for choosing a board: the board cards of BoardPanel's swiper and its
// selection, and the mentor's figures that the first cards' tips show.
using System;
using System.Linq;
using UnityEngine;

static partial class Scenes
{
    static partial void BoardDetails(Transform ui)
    {
        var panel = ui.GetComponentInChildren<BoardPanel>(true);
        var swiper = Build.Node("swiper", panel.transform, typeof(Swiper)).GetComponent<Swiper>();
        Build.Set(panel, "swiper", swiper);
        var card = Build.Prefab<BoardItem>("itemTemplate");
        Build.Node("text", Build.Get<GameObject>(card, "remainingTrophy").transform, typeof(RTLTMPro.RTLTextMeshPro));
        swiper.itemTemplate = card;
        swiper.OnChanged.AddPersistentListener(panel, nameof(BoardPanel.OnBoardSelect));
        Figures(ui.GetComponentInChildren<Mentor>(true));
        // Started with a play mode of its own (Tuning, Observing), the Menu holds the developer's Global,
        // idle until called: its Start loads the Game scene with no mode set by the menu.
        if (Options.ContainsKey("play-mode")) Build.Node("Global", null, typeof(Global)).SetActive(false);
    }

    static void Figures(Mentor mentor) =>
        Build.Set(mentor, "figures", Enum.GetNames(typeof(Mentor.Figure)).Select(n => new Sprite { name = n }).ToList());
}
