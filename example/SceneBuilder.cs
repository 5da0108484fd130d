// Builds what the game's scene would hold, as the engine loads it from the scene file (which is
// not here): the objects, the game's scripts with every public field wired, and the prefabs, kept
// under an inactive holder out of the running scene. The art is blank placeholders, named as the
// scripts look them up.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates every scene object through the GameObject constructor, so each begins as a root and Make
/// then moves it under its parent with local coordinates. Prefab objects go under the Prefabs
/// holder, which is switched off, hiding them from the frame loop, Show and Press while leaving
/// them available to Instantiate. Art hands out one shared blank Sprite per name, so fields filled
/// from the same name share an instance. The scripts' public fields are then assigned by hand, and
/// every script made here runs Awake and Start only from the first SceneLoop.Step.
/// </summary>
public static class SceneBuilder {
    /// <summary>
    /// Caches sprites by name so repeated lookups return the same object.
    /// </summary>
    static readonly Dictionary<string, Sprite> _art = new Dictionary<string, Sprite>();

    /// <summary>The startup clips' end events, shared by the nine figures' animators.</summary>
    static readonly List<(string, string, int, float, string)> _figureClips = new List<(string, string, int, float, string)> {
        ("Startup Animation", "Card Side From Middle", -1, 1f, "StartRightAnimation"),
        ("Startup Animation", "Card Side From Middle", 1, 1f, "StartCenterAnimation"),
        ("Startup Animation", "Card Side From Middle", 0, 1f, "AnimationComplete"),
        ("Middle Mid Swirl", null, 0, 1.5f, "StartMuddlesRebuilt"),
    };

    static Sprite Art(string name) {
        if (!_art.TryGetValue(name, out Sprite sprite)) {
            // A name seen for the first time gets a new Sprite with a 1200x750 texture; later
            // calls return that same object, so game.ballooneersSprite and the Deck0 picture's
            // sprite are one instance.
            _art[name] = sprite = new Sprite { name = name, texture = new Texture2D(1200, 750) };
        }
        return sprite;
    }

    /// <summary>
    /// SetParent with false keeps the zero local position, which is then set in the parent's space,
    /// and a null parent leaves the object a root. The world position is the parent's position plus
    /// x and y multiplied by the parent's lossy scale.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0f, float y = 0f, params Type[] components) {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    /// <summary>
    /// Panels are RectTransforms so Show can print their size; a panel of zero width prints none.
    /// </summary>
    static RectTransform Panel(string name, Transform parent, float x, float y, float width, float height) {
        var rect = (RectTransform)Make(name, parent, x, y, typeof(RectTransform)).transform;
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    static Image Picture(string name, Transform parent, float x, float y, string sprite) {
        Image image = Make(name, parent, x, y, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        image.sprite = Art(sprite);
        return image;
    }

    static Text Label(string name, Transform parent, float x, float y, string text) {
        Text label = Make(name, parent, x, y, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>A button: an object with a "Text" child.</summary>
    static RectTransform Button(string name, Transform parent, float x, float y, string text) {
        RectTransform button = Panel(name, parent, x, y, 2f, 0.5f);
        Label("Text", button, 0f, 0f, text);
        return button;
    }

    /// <summary>
    /// Sprite renderers get a plain Transform, not a RectTransform, so Show prints no size for
    /// them.
    /// </summary>
    static SpriteRenderer Renderer(string name, Transform parent, float x, float y, string sprite) {
        SpriteRenderer renderer = Make(name, parent, x, y, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        renderer.sprite = Art(sprite);
        return renderer;
    }

    public static void Build() {
        // The sound manager's playlist controller starts on this playlist, as the scene sets it.
        MasterAudio.playlistName = "StartupMusic";
        // The camera sits at x and y 0, ten units back on z.
        Make("Main Camera", null, 0f, 0f, typeof(Camera)).transform.localPosition = new Vector3(0f, 0f, -10f);

        // Prefabs
        Transform prefabs = Make("Prefabs", null).transform;
        // Only the holder is switched off; its children keep activeSelf true, so the copies that
        // Instantiate makes from them come out active.
        prefabs.gameObject.SetActive(false);

        // The card prefab's three renderers share the card's centre.
        GameObject card = Make("Card", prefabs, 0f, 0f, typeof(RectTransform), typeof(Image), typeof(Card));
        Card cardScript = card.GetComponent<Card>();
        cardScript.scaleUpValue = 1.25f;
        cardScript.topSprite = Renderer("Top", card.transform, 0f, 0f, "tex_bri_top");
        cardScript.midSprite = Renderer("Middle", card.transform, 0f, 0f, "tex_bri_mid");
        cardScript.botSprite = Renderer("Bottom", card.transform, 0f, 0f, "tex_bri_bot");

        var figures = new List<GameObject>();
        var figureSprites = new List<Sprite>();
        // One figure is built per value of GameManager.Name; the value's name is lowercased into
        // the art prefix, so a value Foo looks up "tex_foo_top", "tex_foo_mid" and "tex_foo_bot".
        foreach (GameManager.Name figureName in Enum.GetValues<GameManager.Name>()) {
            string prefix = "tex_" + figureName.ToString().ToLower() + "_";
            GameObject figure = Make(figureName.ToString(), prefabs, 0f, 0f, typeof(Character), typeof(Animator));
            // All figures share one list instance, and because a List is not an engine Object,
            // copies made by Instantiate keep pointing at that same list.
            figure.GetComponent<Animator>().clipEvents = _figureClips;
            Character character = figure.GetComponent<Character>();
            character.characterName = figureName;
            // The head is 1 unit above the body. The legs hang from BottomAttachPoint, which is a
            // child of the body renderer placed 1 unit below it, so moving the body sprite moves
            // the legs with it.
            Transform body = Make("Body", figure.transform).transform;
            character.headSprite = Renderer("Top", body, 0f, 1f, prefix + "top");
            character.bodySprite = Renderer("Middle", body, 0f, 0f, prefix + "mid");
            Transform attachPoint = Make("BottomAttachPoint", character.bodySprite.transform, 0f, -1f).transform;
            character.legsSprite = Renderer("Bottom", attachPoint, 0f, 0f, prefix + "bot");
            character.cardForeground = Renderer("CardFront", figure.transform, 0f, 0f, "card_front");
            character.cardBackground = Renderer("CardBack", figure.transform, 0f, 0f, "card_back");
            figures.Add(figure);
            // Three sprites are added per figure in enum order (top, mid, bot), and they are the
            // same objects the renderers hold, so the figure at enum index k owns entries 3k to
            // 3k+2.
            figureSprites.AddRange(new[] { "top", "mid", "bot" }.Select(section => Art(prefix + section)));
        }

        // Each floater's empty "Text" label is filled only once a copy is in use.
        GameObject scoreFloater = Make("ScoreFloater", prefabs, 0f, 0f, typeof(RectTransform), typeof(ScoreFloater));
        Label("Text", scoreFloater.transform, 0f, 0f, "");
        GameObject bonusFloater = Make("BonusFloater", prefabs, 0f, 0f, typeof(RectTransform), typeof(BonusScoreFloater));
        Label("Text", bonusFloater.transform, 0f, 0f, "");
        // The particle child reports not playing until Play is called, so Show omits it until
        // then.
        Make("Particles", bonusFloater.transform, 0f, 0f, typeof(ParticleSystem));
        // This animator has no clip events, so playing any state on it schedules no method.
        GameObject swirlParent = Make("SwirlParent", prefabs, 0f, 0f, typeof(Animator));
        GameObject empty = Make("Empty", prefabs);

        // Title
        Transform title = Make("Title", null).transform;
        Image titleBackground = Picture("TitleBackground", title, 0f, 0f, "title_background");
        Image titleImage = Picture("TitleImage", title, 0f, 1f, "title");
        Image logo = Picture("Logo", title, 0f, 2.5f, "logo");
        Text tagline = Label("Tagline", title, 0f, -1f, "tagline");

        GameObject cloudCanvas = Make("CloudCanvas", null, 0f, 0f, typeof(Canvas));
        Picture("Clouds", cloudCanvas.transform, 0f, 0f, "clouds");

        // Menu
        Transform menuCanvas = Make("MenuCanvas", null, 0f, 0f, typeof(Canvas)).transform;
        Image menuBackground = Picture("MenuBackground", menuCanvas, 0f, 0f, "menu_background");
        // The background is 30 by 10, and LimitMarker at local x 15 lies on its right edge, half
        // the width from the centre.
        menuBackground.rectTransform.sizeDelta = new Vector2(30f, 10f);
        Transform backgroundLimit = Make("LimitMarker", menuBackground.transform, 15f, 0f).transform;
        GameObject mixHandler = Make("MixHandler", menuCanvas, 0f, 0f, typeof(RectTransform), typeof(MenuBGMixHandler));
        GameObject startupLevel = Make("StartupLevel", menuCanvas);
        Transform menuMover = Make("MenuMover", menuCanvas).transform;
        // The row of menu buttons sits 4.2 units up inside MenuMover, so moving MenuMover carries
        // the whole row.
        RectTransform menuItems = Panel("MenuItems", menuMover, 0f, 4.2f, 16f, 1f);
        // The buttons are spaced 3 apart from x -6 to 6, and the order matters: buttons[0] is
        // PLAY, whose label the menu's start-game text uses.
        RectTransform[] buttons = {
            Button("BtnPlay", menuItems, -6f, 0f, "PLAY"), Button("BtnSettings", menuItems, -3f, 0f, "SETTINGS"),
            Button("BtnFun", menuItems, 0f, 0f, "MIX & MEET"), Button("BtnCredits", menuItems, 3f, 0f, "CREDITS"),
            Button("BtnBooks", menuItems, 6f, 0f, "BOOKS"),
        };
        // The sound button starts on the same sound_on Sprite object that becomes
        // soundEnabledSprite.
        Image soundButton = Picture("SoundButton", menuCanvas, 8f, 4.2f, "sound_on");
        Text quitText = Label("QuitText", menuCanvas, 8f, -4.2f, "QUIT");

        // The settings panels have width 3 and height 0, so Show prints their size as 3x0.
        RectTransform settings = Panel("SettingsMenu", menuCanvas, -3f, 3f, 3f, 0f);
        RectTransform modeMenu = Panel("ModeMenu", settings, 3f, 0f, 3f, 0f);
        Button("BtnKeepScore", modeMenu, 0f, 0f, "KEEP SCORE");
        Button("BtnTimed", modeMenu, 0f, -0.5f, "TIMED");
        RectTransform difficultyMenu = Panel("DifficultyMenu", settings, 3f, -1f, 3f, 0f);
        Button("BtnEasy", difficultyMenu, 0f, 0f, "EASY");
        Button("BtnChallenge", difficultyMenu, 0f, -0.5f, "CHALLENGE");
        RectTransform levelMenu = Panel("LevelMenu", settings, 3f, -2f, 3f, 0f);
        // Btn5 to Btn9 are labelled with their count and run down from y 0 to y -2: for count 9,
        // (5 - 9) * 0.5 gives -2.
        for (int count = 5; count < 10; count++) Button("Btn" + count, levelMenu, 0f, (5 - count) * 0.5f, count.ToString());
        RectTransform deckMenu = Panel("DeckMenu", settings, 3f, -3f, 10f, 2f);
        string[] deckArt = { "deck_ballooneers", "deck_balloon_tower", "deck_patch_house", "deck_patch_ship", "deck_buckle_crows_nest" };
        // The decks sit at x = i * 2 - 4, that is -4, -2, 0, 2 and 4, and the array follows
        // deckArt's order.
        Transform[] deckPositions = deckArt.Select((art, i) => Picture("Deck" + i, deckMenu, i * 2f - 4f, 0f, art).transform).ToArray();
        // The selector starts at x -4, over Deck0.
        Transform deckSelector = Picture("DeckSelector", deckMenu, -4f, 0f, "deck_selector").transform;

        RectTransform funMenu = Panel("FunMenu", menuCanvas, 0f, 3f, 3f, 0f);
        RectTransform meetView = Panel("MeetView", menuCanvas, 0f, 0f, 16f, 9f);
        Transform description = Make("Description", meetView, 4f, 0f).transform;
        Label("Text", description, 0f, 0f, "");
        Transform figureHolder = Make("FigureHolder", meetView, -4f, 0f).transform;
        RectTransform credits = Panel("Credits", menuCanvas, 0f, 0f, 10f, 6f);
        Label("Text", credits, 0f, 0f, "credits");
        // Credits and books start hidden, so Show lists neither until something activates them.
        credits.gameObject.SetActive(false);
        RectTransform books = Panel("Books", menuCanvas, 0f, 0f, 10f, 6f);
        Label("Text", books, 0f, 0f, "books");
        books.gameObject.SetActive(false);
        // The three questions start active with their text, all at the canvas centre.
        GameObject restartQuestion = Label("RestartQuestion", menuCanvas, 0f, 0f, "Start a new game?").gameObject;
        GameObject mixQuestion = Label("MixQuestion", menuCanvas, 0f, 0f, "End this game and mix?").gameObject;
        GameObject cancelQuestion = Label("CancelQuestion", menuCanvas, 0f, 0f, "End this game for the new settings?").gameObject;

        // Level
        GameObject levelCanvas = Make("LevelCanvas", null, 0f, 0f, typeof(Canvas));
        Transform levelMover = Make("LevelMover", levelCanvas.transform).transform;
        Image levelBackground = Picture("Background", levelMover, 0f, 0f, "level_background");
        Image board = Picture("DeckBoard", levelMover, -2f, 0f, "board");
        // The board is 12 by 7.5 and centred at x -2, so BoardCards at (-8, 3.75) marks its
        // top-left corner: -2 - 6 and 0 + 3.75.
        board.rectTransform.sizeDelta = new Vector2(12f, 7.5f);
        Transform boardCards = Make("BoardCards", levelMover, -8f, 3.75f).transform;
        // The dealer deck and the new-card point occupy the same spot, (7.5, -3.5).
        GameObject dealerDeck = Make("DealerDeck", levelMover, 7.5f, -3.5f);
        Picture("DeckTop", dealerDeck.transform, 0f, 0f, deckArt[0]);
        GameObject newCardPoint = Make("NewCardPoint", levelMover, 7.5f, -3.5f);
        // The three frames sit at x 5.5 and are spaced 2 apart on y: 2.5, 0.5 and -1.5.
        Transform[] frames = { Make("Frame1", levelMover, 5.5f, 2.5f).transform, Make("Frame2", levelMover, 5.5f, 0.5f).transform, Make("Frame3", levelMover, 5.5f, -1.5f).transform };
        Transform completePile = Make("CompletePile", levelMover, -7.5f, -4.5f).transform;
        // At scale 1/16 a child placed at local (16, 0) appears 1 unit to the right of the pile,
        // and Show prints the pile's scale as 0.06.
        completePile.localScale = new Vector3(1f / 16f, 1f / 16f, 1f);
        Text timer = Label("Timer", levelMover, 7.5f, 3.5f, "0:00");
        // The score label hangs under its own ScorePanel and starts at "1000".
        Text score = Label("Score", Make("ScorePanel", levelMover, 7.5f, 2.5f).transform, 0f, 0f, "1000");
        GameObject gameOverPanel = Make("GameOverPanel", levelCanvas.transform, 0f, 0f, typeof(RectTransform), typeof(FullScreenButton));
        // Zero scale collapses every child onto the panel's position and Show prints "scale 0.00",
        // yet the panel stays active, so its click handler is still listed.
        gameOverPanel.transform.localScale = new Vector3(0f, 0f, 1f);
        Text gameOverText = Label("GameOverText", gameOverPanel.transform, 0f, 0f, "WELL DONE!");

        // The game's scripts, GameManager before MenuHandler, whose Start calls into it.
        GameManager game = Make("GameManager", null, 0f, 0f, typeof(GameManager)).GetComponent<GameManager>();
        game.animatorParentPrefab = swirlParent;
        game.emptyGameObjectPrefab = empty;
        game.startupLevelMover = startupLevel;
        // Both fields point at the same StartupLevel object.
        game.startupContainer = startupLevel;
        game.dealerDeck = dealerDeck;
        game.playingCard = card;
        // The board field holds the Image's GameObject, not the Image itself.
        game.deckBoard = board.gameObject;
        game.boardCardContainer = boardCards.gameObject;
        game.newCardCreatePoint = newCardPoint;
        game.frameCard1 = frames[0];
        game.frameCard2 = frames[1];
        game.frameCard3 = frames[2];
        game.completePile = completePile;
        game.scorePrefab = scoreFloater;
        game.bonusScorePrefab = bonusFloater;
        game.levelCanvas = levelCanvas.transform;
        game.startupBackground = titleBackground;
        game.startupTitle = titleImage;
        game.startupLogo = logo;
        game.startupTagline = tagline;
        game.cloudBackgroundCanvas = cloudCanvas;
        // The menu button array itself, not a copy, so its order is the PLAY-to-BOOKS order above.
        game.menuItems = buttons;
        game.sprites = figureSprites.ToArray();
        game.charPrefabs = figures.ToArray();
        // Sound names are plain strings passed to the sound manager.
        game.card1SelectSound = "Card1Select";
        game.card2SelectSound = "Card2Select";
        game.card3SelectSound = "Card3Select";
        game.bonus150Sound = "Bonus150";
        game.bonus250Sound = "Bonus250";
        game.dealCardSound = "DealCards";
        game.minus50Sound = "Minus50";
        game.plus50Sound = "Plus50";
        // The five deck sprites are the same instances the Deck pictures and DeckTop display.
        game.ballooneersSprite = Art(deckArt[0]);
        game.balloonTowerSprite = Art(deckArt[1]);
        game.patchHouseSprite = Art(deckArt[2]);
        game.patchShipSprite = Art(deckArt[3]);
        game.buckleCrowsNestSprite = Art(deckArt[4]);
        game.scoreText = score;

        LevelManager level = Make("LevelManager", null, 0f, 0f, typeof(LevelManager)).GetComponent<LevelManager>();
        level.levelMover = levelMover.gameObject;
        level.dealerDeck = dealerDeck;
        level.backgroundImage = levelBackground;
        level.gameOverText = gameOverText;
        level.gameOverPanel = gameOverPanel;
        level.timerText = timer;
        level.levelCanvas = levelCanvas.GetComponent<Canvas>();

        MenuHandler menu = Make("MenuHandler", null, 0f, 0f, typeof(MenuHandler)).GetComponent<MenuHandler>();
        menu.menuMover = menuMover;
        menu.menuItems = menuItems;
        menu.modeSubMenu = modeMenu;
        menu.difficultySubMenu = difficultyMenu;
        menu.levelSubMenu = levelMenu;
        menu.changeDeckSubMenu = deckMenu;
        menu.meetTheMuddlesView = meetView;
        // Find("Text") reaches the label that Button placed under PLAY.
        menu.menuStartGameButtonText = buttons[0].Find("Text").GetComponent<Text>();
        menu.restartGameCanvas = restartQuestion;
        menu.menuBackgroundClickHandler = mixHandler;
        menu.soundButton = soundButton;
        menu.soundEnabledSprite = Art("sound_on");
        menu.soundDisabledSprite = Art("sound_off");
        menu.muddleContainer = figureHolder;
        menu.deckSelector = deckSelector;
        menu.deckPositions = deckPositions;
        menu.endGameRestartMixCanvas = mixQuestion;
        menu.cancelCurrentGameCanvas = cancelQuestion;
        menu.muddlesFunSubMenu = funMenu;
        menu.settingsSubMenu = settings;
        menu.creditsPanel = credits;
        menu.booksPanel = books;
        menu.levelCanvas = levelCanvas;
        menu.cloudBackgroundCanvas = cloudCanvas.GetComponent<Canvas>();
        menu.mixHandler = mixHandler;

        StartupAnimations startup = Make("StartupAnimations", null, 0f, 0f, typeof(StartupAnimations)).GetComponent<StartupAnimations>();
        // This is the menu background, while game.startupBackground above is the title background.
        startup.startupBackground = menuBackground;
        startup.titleLogo = logo;
        // The marker on the menu background's right edge, 15 units from its centre.
        startup.startupBackgroundMaxLimit = backgroundLimit;
        startup.quitGameButtonText = quitText;
    }
}
