// The host's Game scene: the table, its balls and cue stick, the in-game UI.
// The table lies in the x, y plane (x along its length), the bed at z = 0 and the balls' centres at
// z = -3.5; down is +z, so a ball that drops through a hole has z > 0.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    /// <summary>
    /// TableX and TableY are half sizes, so the bed spans x from -112 to 112 and y from -56 to 56.
    /// Corner holes sit 2 past each corner on both axes, and side holes sit 4 past the long rails
    /// at x = 0.
    /// </summary>
    const float TableX = 112, TableY = 56, BallRadius = 2.5f, HoleRadius = 5;
    static readonly Vector2[] holes = { new(-TableX - 2, TableY + 2), new(0, TableY + 4), new(TableX + 2, TableY + 2), new(-TableX - 2, -TableY - 2), new(0, -TableY - 4), new(TableX + 2, -TableY - 2) };

    static void GameScene()
    {
        // Clearing Shared makes this scene's references resolve to components made here, not to
        // the previous scene's.
        Build.Shared.Clear();
        // Down is +z, so gravity points along +z.
        Physics.gravity = new Vector3(0, 0, 9.81f);
        var ui = Canvas();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -100);
        // An orthographic size of 66 keeps 10 units beyond the table's half width in view.
        camera.orthographicSize = TableY + 10;

        // Ball numbers 0 to 15 are cast to the Ball enum.
        var balls = Enumerable.Range(0, 16).Select(Ball).ToArray();
        var table = Table();
        // Make wires the stick, so fields such as cuePoint and line get children named after them,
        // and the next lines adjust those.
        var cueStick = Build.Make<CueStick>("CueStick");
        Build.Set(cueStick, "aimDist", 10f);
        Build.Get<Transform>(cueStick, "cuePoint").localPosition = new Vector3(0, -10, 0);
        Build.Node("sprite", Build.Get<Transform>(Build.Get<HintLine>(cueStick, "line"), "cleaner"), typeof(SpriteRenderer));
        var drag = Build.Make<DraggableObject>("DraggableObject");
        drag.gameObject.tag = Tags.DRAG;
        // The hand that picks up the cue ball: a ball-sized sphere that the pointer's ray finds.
        drag.gameObject.layer = LayerMask.NameToLayer(Tags.DRAG);
        drag.gameObject.AddComponent<SphereCollider>().radius = BallRadius;
        // The kitchen runs from the left end to x = -56, the left quarter of the length, across
        // the full width; full covers the whole bed.
        drag.Kitchen = Area(-TableX, TableY, -TableX / 2, -TableY);
        drag.full = Area(-TableX, TableY, TableX, -TableY);
        Build.Node("BallShadow", null, typeof(BallShadow));
        Brain(table);

        var slider = Build.Bare("powerSlider", ui, typeof(PowerSlider), typeof(CanvasGroup)).GetComponent<PowerSlider>();
        Build.Wire(slider);
        Build.Get<GameObject>(slider, "tutorHint").SetActive(false);
        // Bare lets "ball" be set to the BallImage child before Wire, which fills only null fields
        // and so leaves it.
        var spin = Build.Bare("spinSelector", ui, typeof(SpinSelector)).GetComponent<SpinSelector>();
        Build.Set(spin, "ball", Build.Node("BallImage", spin.transform, typeof(Image)).GetComponent<Image>());
        Build.Wire(spin);
        ScoreBoard(ui);
        MatchPanel(ui);
        // These objects join Shared as they are made, so when Game is wired, its references of
        // these types point here.
        Build.Node("popup", ui, typeof(Popup)).SetActive(false);
        Build.Node("toast", ui, typeof(Toast)).SetActive(false);
        Build.Node("cueStickPanel", ui, typeof(CueStickPanel)).SetActive(false);
        Build.Node("goldenShotPopUp", ui, typeof(GoldenShotPopUp)).SetActive(false);
        var mentor = Build.Make<Mentor>("Mentor", ui);
        Figures(mentor);
        mentor.gameObject.SetActive(false);
        Build.Node("HintOverlay", ui, typeof(HintOverlay)).SetActive(false);

        // The balls, networkProblem and the play mode are set before Wire, which keeps non-null
        // fields.
        var game = Build.Bare("Game", null, typeof(Game), typeof(Tracker)).GetComponent<Game>();
        Build.Set(game, "balls", balls);
        Build.Set(game, "networkProblem", Build.Node("networkProblem", ui));
        Build.Get<GameObject>(game, "networkProblem").SetActive(false);
        // The option is parsed by member name, and an unknown name throws while the scene is
        // built.
        if (Options.TryGetValue("play-mode", out var mode)) Build.Set(game, "playMode", Enum.Parse<PlayMode>(mode));
        Build.Wire(game);
        Buttons(ui, game);
        // Animate runs after every page and popup under ui exists, the inactive ones included.
        Build.Animate(ui.gameObject);
        LuckyShotDetails(ui);
        OnlineDetails(ui);
    }

    static BallObj Ball(int number)
    {
        // Bare leaves the ball unwired until its number is set. The object is named from the enum,
        // as in ((Ball)0).ToString().
        var go = Build.Bare(((Ball)number).ToString(), null, typeof(BallObj), typeof(Rigidbody), typeof(SphereCollider), typeof(MeshRenderer), typeof(MeshFilter), typeof(Animator), typeof(ReturnAnimController));
        go.tag = Tags.BALL;
        go.layer = LayerMask.NameToLayer(Tags.BALL);
        Build.Node("number", go.transform, typeof(SpriteRenderer));
        // The tuned values that TunerPlayer starts from.
        var body = go.GetComponent<Rigidbody>();
        var tuned = TunerPlayer.Chromosome.Default();
        (body.mass, body.drag, body.angularDrag) = (tuned.ballMass, tuned.ballDrag, tuned.ballAngDrag);
        var collider = go.GetComponent<SphereCollider>();
        collider.radius = BallRadius;
        collider.material = tuned.ballMat;
        // The mesh carries only bounds, a cube of the ball's diameter, 5.
        go.GetComponent<MeshFilter>().mesh = new Mesh { name = "ball", bounds = new Bounds(Vector3.zero, Vector3.one * BallRadius * 2) };
        // Every ball starts at the same point, x = -60, with its centre at the height z = -3.5.
        go.transform.position = new Vector3(-60, 0, -3.5f);
        // The return-rail clip, played once the ball is pocketed: it takes the ball under the table and down the rail.
        var rail = go.GetComponent<Animator>();
        (rail.enabled, rail.motion) = (false, new Vector3(0, -150, 150));
        var ball = go.GetComponent<BallObj>();
        ball.ball = (Ball)number;
        Build.Wire(ball);
        return ball;
    }

    static TableDesigner Table()
    {
        var designer = Build.Make<TableDesigner>("Table");
        // The six entries give sprites named like "classic_table" and "classic_reil". The first
        // four are the regular tables, index 4 is lucky and index 5 is golden.
        var art = new[] { "classic", "park", "city", "palace", "lucky", "golden" }.Select(id => new TableDesigner.Table { id = id, table = new Sprite { name = id + "_table" }, reil = new Sprite { name = id + "_reil" } }).ToArray();
        Build.Set(designer, "tables", art.Take(4).ToArray());
        Build.Set(designer, "luckyTable", art[4]);
        Build.Set(designer, "goldenTable", art[5]);
        Build.Set(designer, "table", new[] { Build.Node("bed", designer.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>() });
        foreach (var (name, tag) in new[] { ("Bed", Tags.BED), ("Cushion", Tags.CUSHION) })
        {
            var part = Build.Node(name, designer.transform, typeof(MeshCollider));
            part.tag = tag;
            part.layer = LayerMask.NameToLayer(tag);
            if (tag == Tags.CUSHION) Cushions(part);
        }
        // Pairing each hole with its index names them Hole0 to Hole5 in the order of holes.
        foreach (var (at, i) in holes.Select((h, i) => (h, i)))
        {
            var hole = Build.Node("Hole" + i, designer.transform, typeof(SphereCollider));
            hole.tag = Tags.HOLE;
            hole.layer = LayerMask.NameToLayer(Tags.HOLE);
            hole.transform.position = new Vector3(at.x, at.y, 0);
            var collider = hole.GetComponent<SphereCollider>();
            (collider.radius, collider.isTrigger) = (HoleRadius, true);
        }
        // ballRenderer exists here because Make wired it as a child; it gets a MeshFilter to hold
        // a mesh.
        Build.Get<MeshRenderer>(designer, "ballRenderer").gameObject.AddComponent<MeshFilter>();
        return designer;
    }

    // The rails' cushions that the balls bounce off: boxes whose faces lie a ball's radius beyond the balls' reach,
    // open 12 wide at the side holes and from 2 short of the corners, so that only a ball going into a hole passes.
    static void Cushions(GameObject part)
    {
        var material = TunerPlayer.Chromosome.Default().cushionMat;
        void Box(float x, float y, float width, float height)
        {
            var box = part.AddComponent<BoxCollider>();
            (box.center, box.size, box.material) = (new Vector3(x, y, -5.5f), new Vector3(width, height, 9), material);
        }
        foreach (var side in new[] { -1, 1 })
        {
            // End boxes are centred at x = ±119.5 and are 10 wide, so their faces lie at ±114.5.
            // Their height of 108 covers y from -54 to 54, 2 short of each corner.
            Box(side * (TableX + BallRadius + 5), 0, 10, 2 * TableY - 4);
            // Long-rail faces lie at y = ±58.5. Boxes centred at x = ±58 and 104 wide cover x from
            // 6 to 110, which leaves a 12-wide gap at x = 0 and stops 2 short of 112.
            Box(-58, side * (TableY + BallRadius + 5), 104, 10);
            Box(58, side * (TableY + BallRadius + 5), 104, 10);
        }
    }

    // The aim lines across each hole's mouth that the bot aims at.
    static void Brain(TableDesigner table)
    {
        var brain = Build.Make<BotBrain>("BotBrain");
        var curve = new[] { AnimationCurve.Linear(0, 0, 1, 1) };
        foreach (var field in new[] { "aimTimingWithStop", "aimTimingWithoutStop", "aimTimingOnBall" }) Build.Set(brain, field, curve);
        // Wire gave holesPoints a new empty list, which is filled here.
        var points = Build.Get<List<HolePoints>>(brain, "holesPoints");
        // Only the table's direct children tagged as holes are used.
        foreach (Transform hole in table.transform)
        {
            if (hole.tag != Tags.HOLE) continue;
            // toCentre points 3 toward the origin, and across is 3 along the rail. For the hole
            // (0, 60), toCentre is (0, -3) and across is (-3, 0). That gives a front line from (3,
            // 57) to (-3, 57) and a back line from (3, 60) to (-3, 60), each lifted to z = -3.5.
            Vector3 toCentre = -hole.position.normalized * 3, across = Vector3.Cross(toCentre, Vector3.forward).normalized * 3;
            Transform Point(string name, Vector3 at) { var t = Build.Node(name, hole).transform; t.position = at + new Vector3(0, 0, -3.5f); return t; }
            points.Add(new HolePoints
            {
                fromFront = Point("fromFront", hole.position + toCentre - across), toFront = Point("toFront", hole.position + toCentre + across),
                fromBack = Point("fromBack", hole.position - across), toBack = Point("toBack", hole.position + across),
            });
        }
    }

    /// <summary>
    /// The corners are set by field name; top is the larger y.
    /// </summary>
    static Area Area(float left, float top, float right, float bottom)
    {
        var area = new Area();
        Build.Set(area, "tLeft", new Vector2(left, top));
        Build.Set(area, "bRight", new Vector2(right, bottom));
        return area;
    }

    static void ScoreBoard(Transform ui)
    {
        var board = Build.Bare("scoreBoard", ui, typeof(ScoreBoard)).GetComponent<ScoreBoard>();
        // The list is set before Wire, which keeps it, and each side is added once built.
        board.sides = new List<BoardSide>();
        for (var s = 0; s < 2; s++)
        {
            var side = Build.Bare("side" + s, board.transform, typeof(BoardSide)).GetComponent<BoardSide>();
            Build.Set(side, "balls", Enumerable.Range(0, 16).Select(i => new Sprite { name = "ball_" + i }).ToList());
            side.emojies = Enumerable.Range(0, 12).Select(i => new Sprite { name = "emoji_" + i }).ToList();
            Build.Set(side, "slots", Enumerable.Range(0, 7).Select(i => Build.Node("slot" + i, side.transform, typeof(Image)).GetComponent<Image>()).ToList());
            var timer = Build.Node("timeSlider", side.transform, typeof(Image)).GetComponent<Image>();
            // A Filled image makes Show print its fill amount.
            timer.type = Image.Type.Filled;
            Build.Set(side, "timeSlider", timer);
            Build.Set(side, "lifeTimeColor", new Gradient());
            Build.Wire(side);
            board.sides.Add(side);
        }
        Build.Wire(board);
        // Only the first side's profile panel is hidden.
        Build.Get<ProfilePanel>(board.sides[0], "profilePanel").gameObject.SetActive(false);
    }

    static void MatchPanel(Transform ui)
    {
        var panel = Build.Bare("matchPanel", ui, typeof(MatchPanel)).GetComponent<MatchPanel>();
        // Two makes the children name0 and name1 under the panel, each with the given components.
        T[] Two<T>(string name, params Type[] types) where T : Component => new[] { 0, 1 }.Select(i => Build.Node(name + i, panel.transform, types).GetComponent<T>()).ToArray();
        Build.Set(panel, "nameTexts", Two<RTLTMPro.RTLTextMeshPro>("nameText", typeof(RTLTMPro.RTLTextMeshPro)));
        Build.Set(panel, "levelTexts", Two<RTLTMPro.RTLTextMeshPro>("levelText", typeof(RTLTMPro.RTLTextMeshPro)));
        Build.Set(panel, "avatarImages", Two<Image>("avatarImage", typeof(Image)));
        Build.Wire(panel);
        // Wire made these three groups, and they start hidden.
        foreach (var name in new[] { "loadingOverlay", "versusGroup", "resultGroup" }) Build.Get<GameObject>(panel, name).SetActive(false);
    }

    // The in-game buttons: the menu button and the chat emojis, tagged "InGame" as the tutorial hides them.
    static void Buttons(Transform ui, Game game)
    {
        var menu = Build.Node("MenuButton", ui, typeof(Image), typeof(Button));
        menu.tag = "InGame";
        // The persistent listener calls Game.MainMenu on the Game made above.
        menu.GetComponent<Button>().onClick.AddPersistentListener(game, nameof(Game.MainMenu));
        var chat = Build.Node("ChatPanel", ui);
        for (var i = 0; i < 12; i++)
        {
            var emoji = Build.Node("emoji" + i, chat.transform, typeof(Image), typeof(Button));
            emoji.tag = "InGame";
            // Each emoji button passes its own index, 0 to 11, to SendChat.
            emoji.GetComponent<Button>().onClick.AddPersistentListener(game, nameof(Game.SendChat), i);
        }
    }

    // What the lucky shot and online play add to the Game scene, one file each.
    static partial void LuckyShotDetails(Transform ui);
    static partial void OnlineDetails(Transform ui);
}
