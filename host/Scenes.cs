/*
 * Builds the five scenes in code. Each public method creates one scene's cameras, panels, buttons
 * and game scripts and wires the fields those scripts read, using blank 1280x1280 textures and
 * atlases whose sprites carry only names. Host registers Home, Loading, Ingame, LoadGame and Stats
 * as the scene builders. Each builder calls Begin first, which restarts the button layout and
 * makes an inactive Templates object for prefabs and list-row models. Buttons work through a
 * collider plus a UIButtonMessage naming a target and a function, and dialogs sit under their own
 * camera, whose depth stacks them over the scene's UI camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Marks an object the printer lists as a panel or dialog.
public class Panel : MonoBehaviour { }

// Scene wiring no script does: a selector's "custom" button opens the shared number dialog for that selector.
public class NumberButton : MonoBehaviour
{
    public dialogScript dialog;
    public textSelector selector;
    /// <summary>
    /// One number dialog serves both the Timer and the Increment selectors. Each click therefore
    /// points it at this button's selector first and then shows it.
    /// </summary>
    void OnClick() { dialog.selector = selector; dialog.gameObject.SetActive(true); }
}

// Scene wiring no script does: the stats scene's Home button.
public class SceneButton : MonoBehaviour
{
    /// <summary>
    /// Stats sets this to "home".
    /// </summary>
    public string scene;
    void OnClick() { LoadSceneScript.LoadLevel(scene); }
}

// The five scenes, built as their scene files would be: every field the scripts read wired, blank art.
public static class Scenes
{
    /// <summary>
    /// Index of the next button in the current scene. Begin resets it to 0, and every Button call
    /// takes one slot and advances it, so the layout depends on the order of Button calls.
    /// </summary>
    static int slot;
    /// <summary>
    /// Kinds and Plain are index-aligned, so PieceNames pairs each Elm name with the classic name
    /// at the same index. The order differs from Printer's lists, which look names up rather than
    /// relying on position.
    /// </summary>
    static readonly string[] Kinds = { "Pion", "Reine", "Cavalier", "Tour", "Fou", "Roi" };
    static readonly string[] Plain = { "Pawn", "Queen", "Knight", "Rook", "Bishop", "King" };
    /// <summary>
    /// Seven display names, one for each difficulty value "0" to "6".
    /// </summary>
    static readonly string[] Levels = { "Child", "Beginner", "Easy", "Medium", "Hard", "Expert", "Master" };

    static GameObject Go(string name, GameObject parent, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        // The position is set after parenting, so x and y are relative to the parent.
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component { return Go(name, parent).AddComponent<T>(); }

    static UILabel Label(GameObject parent, string name, string text = "")
    {
        var l = Add<UILabel>(name, parent);
        l.text = text;
        return l;
    }

    static UISprite Sprite(GameObject parent, string name, UIAtlas atlas, int depth = 0)
    {
        var s = Add<UISprite>(name, parent);
        s.atlas = atlas;
        s.depth = depth;
        return s;
    }

    /// <summary>
    /// The texture width matters, because Printer divides by it when scaling saved-game previews.
    /// </summary>
    static Texture2D Tex(string name) { return new Texture2D(1280, 1280) { name = name }; }

    static UIAtlas Atlas(GameObject parent, string name, IEnumerable<string> names)
    {
        var a = Add<UIAtlas>(name, parent);
        // Every sprite gets the same 64x64 outer and 46x63 inner rectangles; only the names
        // differ.
        a.spriteList = names.Select(n => new UIAtlas.Sprite { name = n, inner = new Rect(0, 0, 46, 63), outer = new Rect(0, 0, 64, 64) }).ToList();
        return a;
    }

    static IEnumerable<string> PieceNames(bool elm)
    {
        // Twelve names, the six white ones first. Classic names run "Pawn_W" to "King_B". Elm
        // names use "Elm_B_" for white and "Elm_N_" for black, as in "Elm_B_Pion", which is the
        // layout Printer.Letter parses.
        return new[] { "W", "B" }.SelectMany(c => Enumerable.Range(0, 6).Select(i => elm ? "Elm_" + (c == "W" ? "B" : "N") + "_" + Kinds[i] : Plain[i] + "_" + c));
    }

    // Buttons take distinct 80x20 spots along the top of the screen, clear of the board and of each other.
    static GameObject Button(GameObject parent, string name, GameObject target, string fn, bool? check = null)
    {
        var go = Go(name, parent);
        // Eight buttons per row, 90 apart starting at x -320, with rows 24 apart going down from y
        // 630; slot 9 lands at (-230, 606). The world position is set, so the parent's placement
        // does not move the button.
        go.transform.position = new Vector3(-320 + slot % 8 * 90, 630 - slot / 8 * 24, 0);
        slot++;
        // The 80x20 collider fits inside the 90x24 pitch, so neighbouring buttons never overlap.
        go.AddComponent<BoxCollider>().size = new Vector3(80, 20, 1);
        // A value for check adds a checkbox starting in that state, which Printer shows as [x] or
        // [ ].
        if (check != null) go.AddComponent<UICheckbox>().isChecked = check.Value;
        // Without a function name the button has only its collider; NumberButton and SceneButton
        // react through OnClick instead.
        if (fn != null)
        {
            var m = go.AddComponent<UIButtonMessage>();
            m.target = target;
            m.functionName = fn;
        }
        return go;
    }

    static GameObject Panel(string name, GameObject parent, bool active)
    {
        var go = Go(name, parent);
        go.AddComponent<Panel>();
        // Inactive panels stay reachable through the script fields that hold them, but Host.Find
        // and the printer ignore them until they are activated.
        go.SetActive(active);
        return go;
    }

    static UICamera Cam(string name, float depth)
    {
        var go = new GameObject(name);
        // Camera depth orders drawing: scene UI cameras sit at 0 or 1, dialogs at 1 or 2.
        go.AddComponent<Camera>().depth = depth;
        return go.AddComponent<UICamera>();
    }

    static TweenScale Tween(GameObject go)
    {
        var t = go.AddComponent<TweenScale>();
        t.duration = 0.2f;
        // Created disabled with a 0.2 s duration, so it only plays when a script enables it.
        t.enabled = false;
        return t;
    }

    static T Settings<T>(GameObject go) where T : SettingsScript
    {
        var s = go.AddComponent<T>();
        s.tween = Tween(go);
        return s;
    }

    static textSelector TextSel(GameObject parent, string name, GameObject target, string fn, int index, string[] values, string[] texts = null)
    {
        var s = Add<textSelector>(name, parent);
        // Prev, the label and Next are built in that order, so Prev takes the lower button slot.
        // Both buttons send their message to the selector object.
        Button(parent, name + "Prev", s.gameObject, "onPrev");
        s.label = Label(s.gameObject, "Label");
        Button(parent, name + "Next", s.gameObject, "onNext");
        s.values = values.ToList();
        // values are what the selector sends to target through functionName; texts, when given,
        // are what it shows.
        s.texts = texts == null ? null : texts.ToList();
        s.index = index;
        s.target = target;
        s.functionName = fn;
        return s;
    }

    static selectorScript PicSel(GameObject parent, string name, GameObject target, string fn, bool sendIndex, params Object[] pictures)
    {
        var s = Add<selectorScript>(name, parent);
        Button(parent, name + "Prev", s.gameObject, "onPrev");
        Button(parent, name + "Next", s.gameObject, "onNext");
        s.pictures = pictures.Select(p => new selectorScript.Picture { picture = p }).ToList();
        s.target = target;
        s.functionName = fn;
        // sendIndex is true only for the in-game Mode selector.
        s.sendIndex = sendIndex;
        return s;
    }

    // A dialog under its own camera (its mycam), so the masks it sets block the rest.
    static GameObject Dialog(string name, float depth, out UICamera cam, bool active = false)
    {
        cam = Cam(name + "Cam", depth);
        // The panel is a child of its camera object, so Host's tap by name finds this camera when
        // it walks up the parents.
        return Panel(name, cam.gameObject, active);
    }

    static GameObject Begin()
    {
        slot = 0;
        var held = new GameObject("Templates");
        // Because the holder is inactive, every template under it is inactive in hierarchy, so
        // Host.Find and the printer skip these originals.
        held.SetActive(false);
        return held;
    }

    public static void Home()
    {
        Begin();
        var ui = Cam("UICam", 0).gameObject;
        var hm = Go("Home", null).AddComponent<HomeManager>();
        var h = hm.gameObject;
        // Only Menu starts active; the other home panels stay hidden until HomeManager shows them
        // through its fields.
        var menu = Panel("Menu", ui, true);
        Button(menu, "OnePlayer", h, "SetOnePlayer");
        Button(menu, "TwoPlayers", h, "SetTwoPlayers");
        Button(menu, "Settings", h, "OnClickSettings");
        var ps = Button(menu, "PlayServices", h, "OnClickPlayServices");
        // The PlayServices button also carries a sprite for playservicesStatusColor.
        ps.AddComponent<UISprite>();
        ps.AddComponent<playservicesStatusColor>();
        Button(menu, "GameCenter", h, "OnClickGameCenter");
        Button(menu, "Stats", h, "onClickStats");
        Button(menu, "Share", h, "share");
        Button(menu, "Facebook", h, "facebook");
        Button(menu, "AppOfDay", h, "appofday");

        var what = Panel("whatToDo", ui, false);
        hm.whatToDo = what;
        hm.titleWhatToDo = Label(what, "Title");
        hm.settingsHome = Settings<SettingsHome>(what);
        Button(what, "NewGame", h, "GotoInGame");
        // The LoadGame button is also handed to SettingsHome through its loadGame field.
        hm.settingsHome.loadGame = Button(what, "LoadGame", h, "OnShowSaved");

        var one = Panel("settingsOnePlayer", ui, false);
        hm.settingsOnePlayer = Settings<SettingsScript>(one);
        // Difficulty starts at index 1, shown as "Beginner". PlayAs starts on White, with values
        // "0" to "2".
        TextSel(one, "Difficulty", h, "onChangeDifficulty", 1, Enumerable.Range(0, 7).Select(i => "" + i).ToArray(), Levels);
        TextSel(one, "PlayAs", h, "OnChangePlayAs", 0, new[] { "0", "1", "2" }, new[] { "White", "Black", "Random" });
        Button(one, "Play", h, "onPlay");

        UICamera cam;
        // Depth 2 puts the number dialog above the depth-1 dialogs and the UI camera at 0.
        var num = Dialog("numberDialog", 2, out cam);
        var ds = num.AddComponent<dialogScript>();
        ds.mycam = cam;
        ds.titre = Label(num, "Title", "Choose a value");
        ds.valeurLbl = Label(num, "Value");
        Button(num, "Plus", num, "incr");
        Button(num, "Minus", num, "decr");
        Button(num, "Ok", num, "ok");
        Button(num, "Cancel", num, "no");

        var two = Panel("settingsTwoPlayers", ui, false);
        hm.settingsTwoPlayers = Settings<SettingsScript>(two);
        // Timer starts at index 2 ("5") and Increment at index 3 ("5"). The custom buttons send no
        // message and open the number dialog through NumberButton.
        var timer = TextSel(two, "Timer", h, "onChangeGameTimer", 2, new[] { "Off", "1", "5", "10", "30" });
        var tb = Button(two, "TimerCustom", null, null).AddComponent<NumberButton>();
        tb.dialog = ds;
        tb.selector = timer;
        var inc = TextSel(two, "Increment", h, "OnChangeTimerMoves", 3, new[] { "Off", "0", "2", "5", "10" });
        var ib = Button(two, "IncrementCustom", null, null).AddComponent<NumberButton>();
        ib.dialog = ds;
        ib.selector = inc;
        Button(two, "Play", h, "onPlay");

        var sa = Panel("settingsSoundAbout", ui, false);
        hm.settingsSoundAbout = Settings<SettingsHome>(sa);
        // The Sound checkbox starts checked only when the listener volume is above zero.
        Button(sa, "Sound", h, "OnSound", AudioListener.volume > 0);
        Button(sa, "About", h, "onAbout");
        Button(sa, "Privacy", h, "onPrivacPolicies");

        var about = Panel("about", ui, false);
        Settings<SettingsScript>(about);
        hm.aboutGameObject = about;
        var tf = about.AddComponent<txtFormat>();
        // txtFormat gets a "%1$s" placeholder, with param1 as its value.
        tf.format = "About %1$s";
        tf.param1 = "Chess";
        tf.lbl = Label(about, "Text");

        var pl = Dialog("playServices", 1, out cam);
        var dp = hm.playServices = pl.AddComponent<dialogPlayServices>();
        dp.mycam = cam;
        dp.tw = Tween(pl);
        dp.gray = Color.gray;
        dp.connect = new TranslatedString { key = "Connect" };
        dp.disconnect = new TranslatedString { key = "Disconnect" };
        dp.connection = Label(pl, "Connection");
        dp.achievments = Label(pl, "AchievementsText", "Achievements");
        dp.leaderboards = Label(pl, "LeaderboardsText", "Leaderboards");
        foreach (var l in new[] { dp.connection, dp.achievments, dp.leaderboards })
            l.gameObject.AddComponent<TextScale>().camera = cam.GetComponent<Camera>();
        Button(pl, "SignIn", pl, "OnSignInSignOut");
        Button(pl, "Achievements", pl, "OnAchievments");
        Button(pl, "Leaderboards", pl, "OnLeaderboards");
        Button(pl, "Close", pl, "hide");

        // The continue dialog is the only dialog built active, so the home scene opens with it
        // showing.
        var co = Dialog("continuer", 1, out cam, true);
        var dc = hm.continuer = co.AddComponent<dialogContinue>();
        dc.mycam = cam;
        var tw = Tween(co);
        // Its tween shrinks from full size to zero and then calls hide_continue_last_game_aux.
        tw.from = Vector3.one;
        tw.to = Vector3.zero;
        tw.callWhenFinished = "hide_continue_last_game_aux";
        dc.tw = tw;
        Label(co, "Text", "Continue the last game?");
        Button(co, "Continue", co, "continue_last_game");
        Button(co, "Dismiss", co, "hide_continue_last_game");

        var back = Dialog("back", 1, out cam);
        var dq = back.AddComponent<dialogQuit>();
        // quit is set for the home back dialog only; the in-game backConfirm leaves it at its
        // default.
        dq.quit = true;
        dq.mycam = cam;
        hm.back = back;
        Label(back, "Text", "Quit?");
        Button(back, "Yes", back, "onHome");
        Button(back, "No", back, "onCancel");
    }

    public static void Loading()
    {
        Begin();
        Go("Loading", null).AddComponent<LoadSceneScript>();
    }

    static PlayerScript Player(GameObject ui, string name, ChessRules r, UIAtlas atlas, bool white, float x)
    {
        var p = Add<PlayerScript>(name, ui);
        var g = p.gameObject;
        // Both player blocks sit at y 360, one on each side of centre by x.
        g.transform.localPosition = new Vector3(x, 360, 0);
        p.rules = r;
        p.white = white;
        p.name = Label(g, "Name");
        p.label = Label(g, "Clock");
        p.bound = Go("Bound", g);
        p.sprite = Sprite(g, "Header", atlas);
        p.sprite.gameObject.AddComponent<UIStretch>();
        p.bg = Sprite(g, "Bg", atlas);
        // Stack sits 80 above the player, and Printer lists the sprites parented directly to it as
        // captured pieces.
        p.stack = Go("Stack", g, 0, 80);
        return p;
    }

    static GameObject PromoSet(GameObject box, string name, Piece.Color c, GameObject rules, UIAtlas atlas)
    {
        var set = Go(name, box);
        var kinds = new[] { Piece.Kind.Reine, Piece.Kind.Tour, Piece.Kind.Cavalier, Piece.Kind.Fou };
        var names = new[] { "Queen", "Rook", "Knight", "Bishop" };
        var fns = new[] { "onPromotionReine", "onPromotionTour", "onPromotionCavalier", "onPromotionFou" };
        // kinds, names and fns are index-aligned, so the Queen button sends onPromotionReine and
        // its sprite has kind Reine.
        for (int i = 0; i < 4; i++)
        {
            var b = Button(set, names[i], rules, fns[i]);
            var ps = b.AddComponent<PieceSprite>();
            ps.ui = b.AddComponent<UISprite>();
            ps.ui.atlas = atlas;
            ps.color_ = c;
            ps.kind_ = kinds[i];
        }
        return set;
    }

    static GoodJobScript Job(GameObject ui, string name, string title, GameObject rules)
    {
        var go = Panel(name, ui, false);
        var j = go.AddComponent<GoodJobScript>();
        j.title = Label(go, "Title", title);
        j.points = Label(go, "Points");
        var elo = j.points.gameObject.AddComponent<eloManager>();
        // The Points label is wired as the won, lost or draw label according to the panel name.
        // Any name other than goodJob or badJob gets the draw label.
        if (name == "goodJob") elo.wonLabel = j.points;
        else if (name == "badJob") elo.lostLabel = j.points;
        else elo.drawLabel = j.points;
        j.sound1 = Go("Sound1", go);
        j.sound2 = Go("Sound2", go);
        // The two sound objects start inactive.
        j.sound1.SetActive(false);
        j.sound2.SetActive(false);
        j.button = Button(go, "PlayAgain", rules, "OnNewGame");
        j.difficulty = Button(go, "ChangeDifficulty", rules, "OnClickMenu");
        return j;
    }

    static movsListScript Replay(GameObject held, GameObject rules, UIAtlas atlas, GameObject piecePrefab)
    {
        UICamera cam;
        var go = Dialog("replay", 2, out cam);
        var m = go.AddComponent<movsListScript>();
        m.camera = cam;
        m.bg = Add<UISlicedSprite>("Bg", go);
        m.board = Add<UITexture>("Board", go);
        m.board.mainTexture = Tex("Replay");
        m.board.transform.localPosition = new Vector3(0, 150, 0);
        m.board.transform.localScale = new Vector3(400, 400, 1);
        m.pannelPieces = Go("Pieces", go);
        m.piecePrefab = piecePrefab;
        m.movesContainer = Go("Moves", go, 0, -200);
        m.spriteSelected = Add<UISlicedSprite>("Selected", go);
        m.anchorSelected = m.spriteSelected.gameObject.AddComponent<UIAnchor>();
        // The move-row model lives under the Templates holder and is stored as movesModel.
        var row = Go("Row", held);
        row.AddComponent<UIAnchor>();
        var mp = row.AddComponent<MovePresentationScript>();
        mp.counter = Label(row, "Counter");
        mp.lbl1 = Label(row, "White");
        mp.lbl2 = Label(row, "Black");
        mp.lbl1.gameObject.AddComponent<TextScale>();
        mp.lbl2.gameObject.AddComponent<TextScale>();
        mp.s1 = Sprite(row, "S1", atlas);
        mp.s2 = Sprite(row, "S2", atlas);
        m.movesModel = row;
        Button(go, "First", go, "onFst");
        Button(go, "Prev", go, "onPrev");
        Button(go, "Next", go, "onNext");
        Button(go, "Last", go, "onLst");
        // Close sends onHideReplay to the rules object rather than to the replay dialog.
        Button(go, "Close", rules, "onHideReplay");
        return m;
    }

    public static void Ingame()
    {
        var held = Begin();
        // The UI atlas holds eight names: four Mark_ sprites, plus Header_White and Header_Black,
        // each with an _On and an _Off form.
        var marks = new[] { "Danger", "LasPlayed", "Move", "Selected" }.Select(n => "Mark_" + n);
        var heads = new[] { "White", "Black" }.SelectMany(c => new[] { "Header_" + c + "_On", "Header_" + c + "_Off" });
        var uiAtlas = Atlas(held, "UIAtlas", marks.Concat(heads));
        var classic = Atlas(held, "Classic", PieceNames(false));
        var elm = Atlas(held, "Elm", PieceNames(true));
        // The UI camera at depth 1 draws over the pieces camera at 0, under which the board, the
        // rules and the pieces sit.
        var uiCam = Cam("UICam", 1);
        var ui = uiCam.gameObject;
        var pCam = Cam("PiecesCam", 0);
        var root = Go("BoardRoot", pCam.gameObject);
        var board = Add<UITexture>("Board", root);
        board.mainTexture = Tex("Wood");
        board.transform.localScale = new Vector3(640, 640, 1);
        // A unit collider scaled by the board's 640x640 transform covers the whole board.
        board.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
        board.gameObject.AddComponent<BoardScript>().piecesCamera = pCam;

        var r = Add<ChessRules>("Rules", root);
        var rg = r.gameObject;
        r.mainCamera = pCam;
        r.UICamera = uiCam;
        r.board = board;
        r.cases = new List<GameObject>();
        r.PiecesPack = classic;
        r.showLegalMoves = true;
        r.colliders = Go("Marks", rg);
        var snd = Go("Sounds", rg);
        r.sounds = new Sounds { move = snd.AddComponent<AudioSource>(), pris = snd.AddComponent<AudioSource>() };
        // Depths stack pieces (10) over marks (5) over captured pieces (1). All three prefabs sit
        // under the inactive holder.
        var pc = Sprite(held, "Piece", classic, 10);
        pc.gameObject.AddComponent<Piece>().collider = pc.gameObject.AddComponent<BoxCollider>();
        r.piecePrefab = pc.gameObject;
        var mk = Sprite(held, "Mark", uiAtlas, 5);
        mk.gameObject.AddComponent<grille>();
        r.colliderPrefab = mk.gameObject;
        var cp = Sprite(held, "Captured", classic, 1);
        cp.gameObject.AddComponent<PieceCapturee>();
        r.captureePrefab = cp.gameObject;
        // player1 is white at x -180 and player2 is black at 180.
        r.player1 = Player(ui, "player1", r, uiAtlas, true, -180);
        r.player2 = Player(ui, "player2", r, uiAtlas, false, 180);
        r.promotionBox = Panel("promotion", ui, true);
        r.promotionWhite = PromoSet(r.promotionBox, "White", Piece.Color.White, rg, classic);
        r.promoionBlack = PromoSet(r.promotionBox, "Black", Piece.Color.Black, rg, classic);

        var o = r.ui = new UIObjects();
        var hud = Panel("Hud", ui, true);
        r.labelEchec = Label(hud, "Check");
        o.settingsButton = Button(hud, "Menu", rg, "OnClickMenu");
        o.undoButton = Button(hud, "Undo", rg, "OnClickBackIngame");
        o.saveButton = Button(hud, "Save", rg, "OnSaveGame");
        o.homeButton = Button(hud, "Home", rg, "onGotoHome");
        o.statsButton = Button(hud, "Stats", rg, "onGotoStats");
        // Save and Stats start hidden.
        o.saveButton.SetActive(false);
        o.statsButton.SetActive(false);
        o.bottom_point_ref = Go("BottomRef", ui, 0, -490);
        o.boundBottomUICamera = uiCam;
        o.SavedMessage = Panel("SavedMessage", ui, false);
        o.SavedMessageBG = Add<UISlicedSprite>("Bg", o.SavedMessage);
        Label(o.SavedMessage, "Text", "Game saved");

        var st = o.settings = Panel("settings", ui, false);
        o.settingsScript = Settings<SettingsScript>(st);
        st.AddComponent<AdsHider>();
        // The Board selector offers the current wood texture and a marble one, and the Pieces
        // selector offers the two atlas objects. Of the three selectors, only Mode sends an index.
        PicSel(st, "Board", rg, "OnChangeDamier", false, board.mainTexture, Tex("Marble"));
        PicSel(st, "Pieces", rg, "OnChangePieces", false, classic.gameObject, elm.gameObject);
        o.selectorMode = PicSel(st, "Mode", rg, "OnChangeMode", true, Tex("AutoRotation"), Tex("ReversePieces"), Tex("Normal"));
        Button(st, "ShowTimer", rg, "OnShowTimer", true);
        Button(st, "LegalMoves", rg, "OnShowLegalMoves", true);
        Button(st, "Sound", rg, "OnSound", AudioListener.volume > 0);
        // The in-game difficulty selector starts from the static ChessRules.difficulty.
        TextSel(st, "Difficulty", rg, "onChangeDifficulty", ChessRules.difficulty, Enumerable.Range(0, 7).Select(i => "" + i).ToArray(), Levels);
        Button(st, "Apply", rg, "OnPlayNewDifficulty");
        Button(st, "Replay", rg, "onShowReplay");
        Button(st, "NewGame", rg, "OnNewGame");
        Button(st, "Stats", rg, "onGotoStats");
        Button(st, "Close", rg, "OnClickBackUI");

        // There is one result panel each for a win, a loss and a draw, and each has Play again and
        // Change difficulty buttons that target the rules object.
        o.goodJob = Job(ui, "goodJob", "You win !", rg);
        o.badJob = Job(ui, "badJob", "You lose !", rg);
        o.nullJob = Job(ui, "nullJob", "Draw !", rg);

        UICamera cam;
        o.backConfirm = Dialog("backConfirm", 2, out cam);
        var dq = o.backConfirm.AddComponent<dialogQuit>();
        dq.mycam = cam;
        o.backConfirm.AddComponent<AdsShower>();
        Label(o.backConfirm, "Text", "Leave this game?");
        Button(o.backConfirm, "Yes", o.backConfirm, "onHome");
        Button(o.backConfirm, "No", o.backConfirm, "onCancel");

        // The replay reuses the in-game piece prefab and the classic atlas.
        o.replayObject = Replay(held, rg, classic, pc.gameObject);

        o.ask4Rate = Dialog("ask4Rate", 2, out cam);
        o.ask4Rate.AddComponent<dialogRate>().mycam = cam;
        Label(o.ask4Rate, "Text", "Rate this game?");
        Button(o.ask4Rate, "Rate", o.ask4Rate, "rate");
        Button(o.ask4Rate, "Later", o.ask4Rate, "hide");
    }

    public static void LoadGame()
    {
        var held = Begin();
        var classic = Atlas(held, "Classic", PieceNames(false));
        var cam = Cam("ListCam", 0);
        var c = cam.gameObject;
        var ls = Go("LoadGame", null).AddComponent<LoadingScript>();
        var l = ls.gameObject;
        // The same camera serves as both cameraLoadGame and thisCam.
        ls.cameraLoadGame = cam;
        ls.thisCam = cam;
        ls.scrollBar = l.AddComponent<UIScrollBar>();
        ls.dragPannel = l.AddComponent<UIDraggablePanel>();
        // Saved-game entries go under List, which starts at y 460.
        ls.loadGameParent = Go("List", c, 0, 460);
        // The Load/Delete bar starts hidden.
        ls.barre = Panel("barre", c, false);
        Button(ls.barre, "Load", l, "OnLoadGame");
        Button(ls.barre, "Delete", l, "OnErase");
        Button(Panel("savedGames", c, true), "Home", l, "gotoHome");

        UICamera dcam;
        ls.delgame = Dialog("delgame", 1, out dcam);
        ls.delCam = dcam;
        Label(ls.delgame, "Text", "Delete this game?");
        // Yes and No send OnDelete and OnCancelDelete to the LoadGame object, not to the dialog.
        Button(ls.delgame, "Yes", l, "OnDelete");
        Button(ls.delgame, "No", l, "OnCancelDelete");

        var e = Go("Entry", held);
        e.AddComponent<UIAnchor>();
        var rs = e.AddComponent<ReplayScript>();
        // The 600x140 collider makes the whole entry tappable. Its message names selectMe, with no
        // target set.
        e.AddComponent<BoxCollider>().size = new Vector3(600, 140, 1);
        e.AddComponent<UIButtonMessage>().functionName = "selectMe";
        rs.background = Add<UISlicedSprite>("Background", e).gameObject;
        rs.background.transform.localScale = new Vector3(600, 150, 1);
        rs.date = Label(e, "Date");
        rs.difficulty = Label(e, "Difficulty");
        rs.ChessBoard = Add<UITexture>("ChessBoard", e);
        rs.ChessBoard.mainTexture = Tex("Preview");
        // A 128 scale on the 1280-wide preview texture gives Printer 16 units per square.
        rs.ChessBoard.transform.localScale = new Vector3(128, 128, 1);
        rs.texture = Go("texture", e);
        rs.texture.AddComponent<UIAnchor>();
        rs.piecePrefab = Sprite(held, "PreviewPiece", classic).gameObject;
        // The entry model stays under the inactive holder and is stored as loadGameModele.
        ls.loadGameModele = e;
    }

    public static void Stats()
    {
        Begin();
        var p = Panel("stats", Cam("UICam", 0).gameObject, true);
        // The stats panel shows the rating through eloManager's currentLabel.
        p.AddComponent<eloManager>().currentLabel = Label(p, "Rating");
        // This button has no message target; SceneButton loads "home" when it is clicked.
        Button(p, "Home", null, null).AddComponent<SceneButton>().scene = "home";
    }
}
