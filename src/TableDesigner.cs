/*
 * Skins the pool table and ball for the current play mode. Init picks one Table entry and copies
 * its table sprite to every renderer in the table array and its rail sprite to reil, then sets the
 * ball's material and mesh. Play modes other than online, computer and lucky shot leave everything
 * unchanged.
 */
using System;
using Nakama.TinyJson;
using System.Linq;
using UnityEngine;

public class TableDesigner : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] table;
    [SerializeField] private SpriteRenderer reil;
    [SerializeField] private Table[] tables;
    [SerializeField] private Table luckyTable;
    [SerializeField] private Table goldenTable;
    [SerializeField] private Material goldenBallMaterial;
    [SerializeField] private Mesh goldenBallMesh;
    [SerializeField] private Material normalBallMaterial;
    [SerializeField] private Mesh normalBallMesh;
    [SerializeField] private MeshRenderer ballRenderer;

    [Serializable]
    public class Table
    {
        public string id;
        public Sprite table;
        public Sprite reil;
    }

    public void Init()
    {
        if (GameData.playMode == PlayMode.Online || GameData.playMode == PlayMode.Computer)
        {
            // An entry is matched when its id equals the localized board name, so ids must equal
            // the translated text; First throws if nothing matches.
            var gameTable = tables.First(x => x.id == $"board_{GameData.selectedBoard.order}_name".L());
            foreach (var t in table)
                t.sprite = gameTable.table;
            reil.sprite = gameTable.reil;
            ballRenderer.material = normalBallMaterial;
            ballRenderer.GetComponent<MeshFilter>().mesh = normalBallMesh;
        }
        else if (GameData.playMode == PlayMode.LuckyShot)
        {
            // VIP lucky shots use the golden table and the others use the lucky table; both get
            // the golden ball.
            var gameTable = GameData.fortuneLuckyShotData.isVIP ? goldenTable : luckyTable;
            foreach (var t in table)
                t.sprite = gameTable.table;
            reil.sprite = gameTable.reil;
            ballRenderer.material = goldenBallMaterial;
            ballRenderer.GetComponent<MeshFilter>().mesh = goldenBallMesh;
        }
    }
}
