// The host's Game scene: the table, its balls and cue stick, the in-game UI.
using UnityEngine;

static partial class Scenes
{
    static void GameScene()
    {
        Build.Shared.Clear();
        var ui = Canvas();
        Build.Make<Game>(ui);
        LuckyShotDetails(ui);
        OnlineDetails(ui);
    }

    // What the lucky shot and online play add to the Game scene, one file each.
    static partial void LuckyShotDetails(Transform ui);
    static partial void OnlineDetails(Transform ui);
}
