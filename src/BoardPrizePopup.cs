/*
 * Shows a board prize popup from metadata that must be a list of strings: the first entry picks
 * the prize sprite and the second fills the localized prize text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardPrizePopup : Popup
{
    [SerializeField]
    private RTLTMPro.RTLTextMeshPro prizeBoardText;

    [SerializeField]
    private Image prizeImage;

    public override void Show(Data data)
    {
        base.Show(data);

        print(data.metadata);

        var metaData = (List<string>)data.metadata;
        prizeBoardText.text = LocalizationExt.L("board_prize", metaData[1]);
        SpriteManager.SetPrizeSprite(metaData[0], prizeImage);
    }
}
