// What the lucky shot adds to the Game scene: the golden-shot popup (the four prizes in its header and
// body, the play and purchase buttons, the footer with the won prize), the target on the table, whose
// rings, from the centre out, pay the prizes 4 down to 1, and ball 1 as the one the table dresses golden.
using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    static partial void LuckyShotDetails(Transform ui)
    {
        var popUp = ui.GetComponentInChildren<GoldenShotPopUp>(true);
        var body = Build.Get<GameObject>(popUp, "body");
        body.AddComponent<Image>();
        Build.Node("bodyTitle", body.transform, typeof(RTLTextMeshPro));
        var frame = Within(popUp, "body", "bodyPrizeFrame");
        Within(popUp, "body", "playButton");
        Build.Node("priceText", Within(popUp, "body", "purchaseButton"), typeof(RTLTextMeshPro));
        Build.Set(popUp, "titles", new[] { "goldenTitle", "luckyTitle" }.Select(name => Build.Node(name, body.transform)).ToArray());
        Build.Set(popUp, "headerPrizes", Prizes(Build.Get<Image>(popUp, "header").transform));
        Build.Set(popUp, "bodyPrizes", Prizes(frame));
        Build.Set(popUp, "bodySkins", new[] { new Sprite { name = "goldenBody" }, new Sprite { name = "luckyBody" } });
        Build.Set(popUp, "headerSkins", new[] { new Sprite { name = "goldenHeader" }, new Sprite { name = "luckyHeader" } });
        Within(popUp, "footer", "prizeText");
        Within(popUp, "footer", "prizeTextAd");
        foreach (var part in new[] { "body", "footer", "dimPanel" }) Build.Get<GameObject>(popUp, part).SetActive(false);

        var table = (TableDesigner)Build.Shared[typeof(TableDesigner)];
        var golden = Build.Get<BallObj[]>(Build.Shared[typeof(Game)], "balls")[1];
        Build.Set(table, "ballRenderer", golden.GetComponent<MeshRenderer>());
        foreach (var mesh in new[] { "goldenBallMesh", "normalBallMesh" })
            Build.Set(table, mesh, new Mesh { name = mesh, bounds = golden.GetComponent<MeshFilter>().mesh.bounds });

        var target = new GameObject("Target") { tag = "Target" };
        for (var prize = 4; prize > 0; prize--) Build.Node("ring" + prize, target.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().enabled = false;
    }

    static GoldenShotPopUp.PrizeUI[] Prizes(Transform parent) => Enumerable.Range(1, 4).Select(i =>
    {
        var prize = Build.Node("prize" + i, parent).transform;
        Image Part(string name) => Build.Make<Image>(name, prize);
        return new GoldenShotPopUp.PrizeUI { circle = Part("circle"), checkMark = Part("checkMark"), icon = Part("icon"), prizeCount = Build.Make<RTLTextMeshPro>("prizeCount", prize) };
    }).ToArray();
}
