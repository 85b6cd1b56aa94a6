/*
 * Starts the main-menu music as the scene starts and stops it when this object is destroyed. If
 * the last match result's board data has a key containing "inv_", it also opens a board prize
 * popup. Both steps rely on shared singletons and static game data.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class MainmenuEffects : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(Sounds.Instance.PlayMainMenuMusic());
        if (GameData.endMatchResult != null)
        {
            // Only the first matching "inv_" key is used, followed by the selected board's title
            // string, so the popup metadata always has exactly two entries.
            if (GameData.endMatchResult.board.data.Keys.Any(x => x.Contains("inv_")))
            {
                var invItemsList = new System.Collections.Generic.List<string>
                {
                    GameData.endMatchResult.board.data.Keys.First(x => x.Contains("inv_"))
                };
                invItemsList.Add(string.Format("board_{0}_title", GameData.selectedBoard.order).L());
                PopUpManager.Instance.PopUp(
                    new Popup.Data
                    {
                        mode = Popup.Mode.BoardPrizePopup,
                        metadata = invItemsList
                    });
            }
        }
    }

    private void OnDestroy()
    {
        if (Sounds.Instance != null)
        {
            Sounds.Instance.StopMusic();
        }
    }
}
