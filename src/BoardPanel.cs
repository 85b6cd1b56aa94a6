/*
 * Builds the board-selection swiper from the remote board configs, attaching to each board its
 * stored record fetched by RPC. On selection it checks the board's cost before starting a game. A
 * board the account can't afford opens a popup that leads to the shop. Otherwise, boards with
 * order at or below zero request a computer match, and the rest load the Game scene in online
 * mode.
 */
using System.Collections.Generic;
using System.Linq;
using Nakama.TinyJson;
using UnityEngine.SceneManagement;

public class BoardPanel : Page
{
    [UnityEngine.SerializeField]
    private Swiper swiper;

    public override async void Open(Data data)
    {
        base.Open(data);
        var configs = NakamaConnection.Instance.remoteConfigs;
        // The RPC payload is JSON that maps a board id to its record.
        var records = (await NakamaConnection.Instance.RPC("board_records_get", "")).Payload
            .FromJson<Dictionary<string, BoardRecord>>();
        // Every configured board ends up with a record, an empty one when the server has none;
        // records for ids not in the configs are ignored.
        foreach (var (id, _) in configs.boards.items)
        {
            if (records.ContainsKey(id))
                configs.boards.items[id].record = records[id];
            else configs.boards.items[id].record = new BoardRecord();
        }

        swiper.metadata = configs;
        swiper.dataProvider = new List<Card>();
        var boards = configs.boards.items.Values.ToList();
        for (int i = 0; i < boards.Count; i++)
        {
            swiper.dataProvider.Add(boards[i]);
        }
        swiper.Init();
    }

    public void OnBoardSelect()
    {
        // -1 means nothing is selected. It is set back to -1 below, so the same pick isn't handled
        // twice.
        if (swiper.selectedIndex <= -1) return;
        var board = (Board)swiper.dataProvider[swiper.selectedIndex];
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.CitySelectPanel, board.id);
        swiper.selectedIndex = -1;
        if (!NakamaConnection.Instance.account.Has(board.cost))
        {
            PopUpManager.Instance.PopUp(new Popup.Data
            {
                message  = "board_enought_message".L(),
                decline  = "buy_coin".L(),
                onDecline = GotoShop
            });
            return;
        }

        GameData.selectedBoard = board;
        if (board.order <= 0)
        {
            NakamaConnection.Instance.RequestComputerMatch();
            return;
        }
        GameData.playMode = PlayMode.Online;
        SceneManager.LoadScene("Game");
    }
    private void GotoShop()
    {
        Close();
        Navigator.instance.OpenPage(Mode.Shop);
    }
}
