// The host's Game scene: the table, its balls and cue stick, the in-game UI.
using UnityEngine;

static partial class Scenes
{
    static void GameScene()
    {
        Build.Shared.Clear();
        var ui = Canvas();
        Build.Make<Game>(ui);
    }
}
