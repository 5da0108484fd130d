/*
 * Drives the in-game menu: it opens and closes the settings, fun, credits, books and Meet the
 * Muddles panels, switches MasterAudio playlists to match, and stages mode, difficulty,
 * character-count and deck choices. Which panels are open is kept in static flags, and Update
 * reads them each frame to slow game time almost to a stop while a game runs behind an open panel.
 * The sliding panels grow and shrink through coroutines on unscaled time, so they still move
 * during that slowdown. Choices made mid-game wait in the static _tmp fields until RestartNewGame
 * hands them to GameManager; outside a game they go to GameManager at once. Static entry points
 * reach the scene instance stored in Start.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuHandler : MonoBehaviour {

    public Transform menuMover;
    public RectTransform menuItems;
    public RectTransform modeSubMenu;
    public RectTransform difficultySubMenu;
    public RectTransform levelSubMenu;
    public RectTransform changeDeckSubMenu;
    public RectTransform meetTheMuddlesView;
    public Text menuStartGameButtonText;
    public GameObject restartGameCanvas;
    public GameObject menuBackgroundClickHandler;
    public Image soundButton;
    public Sprite soundEnabledSprite;
    public Sprite soundDisabledSprite;
    public Transform muddleContainer;
    public Transform deckSelector;
    /// <summary>
    /// Indexed by deck number, the same index SelectDeck receives and GameManager.GetDeckIndex
    /// returns; the deck selector is placed on the entry for the staged deck.
    /// </summary>
    public Transform[] deckPositions;
    public GameObject endGameRestartMixCanvas;
    public GameObject cancelCurrentGameCanvas;
    public RectTransform muddlesFunSubMenu;
    public RectTransform settingsSubMenu;
    public RectTransform creditsPanel;
    public RectTransform booksPanel;
    public GameObject levelCanvas;
    public Canvas cloudBackgroundCanvas;
    /// <summary>
    /// Several panels turn this off when they open; CloseCredits, CloseBooks and
    /// CloseMeetTheMuddles turn it back on only when GameManager.IsMixAllowed returns true.
    /// </summary>
    public GameObject mixHandler;

    /// <summary>
    /// Set in Start; the static wrappers below call through it, so they need Start to have run
    /// first.
    /// </summary>
    private static MenuHandler _instance;
    /// <summary>
    /// Static open-state flags, one per panel; Update and MenuBGClicked read them, and each show
    /// and hide method sets its own flag alongside the panel change.
    /// </summary>
    private static bool _menuShowing = false;
    private static bool _modeMenuShowing = false;
    private static bool _difficultyMenuShowing = false;
    private static bool _levelMenuShowing = false;
    private static bool _changeDeckMenuShowing = false;
    private static bool _meetMuddlesShowing = false;
    private static bool _muddlesFunSubMenuShowing = false;
    private static bool _settingsSubMenuShowing = false;
    private static bool _creditsMenuShowing = false;
    private static bool _booksMenuShowing = false;
    /// <summary>
    /// Set by SelectDeck so Update leaves time at full speed while the deck tween and the delayed
    /// hide run; cleared again by _HideDeckSubMenu.
    /// </summary>
    private static bool _timeOverride = false;

    /// <summary>
    /// Staged choices that the option panels highlight. They are copied from GameManager in
    /// UpdateAtGameStart, changed by the option buttons, and pushed back to GameManager together in
    /// RestartNewGame.
    /// </summary>
    private static GameManager.Deck _tmpDeckSelection;
    private static int _tmpCharCountSelection;
    private static GameManager.Difficulty _tmpDifficultySelection;
    /// <summary>
    /// With this initial value the mode panel highlights BtnKeepScore until UpdateAtGameStart
    /// copies in the active mode.
    /// </summary>
    private static GameManager.Mode _tmpModeSelection = GameManager.Mode.KEEP_SCORE;
    /// <summary>
    /// Character shown in Meet the Muddles; MeetNextMuddle steps it around a ring of nine names,
    /// and it keeps its value between visits to the view.
    /// </summary>
    private GameManager.Name _activeMeetMuddleChar;
    /// <summary>
    /// Keyed by the same nine names MeetNextMuddle cycles through; UpdateMeetTheMuddlesDisplay
    /// reads it with the indexer, so a name without an entry throws KeyNotFoundException.
    /// </summary>
    private Dictionary<GameManager.Name, string> _muddleDescriptions = new Dictionary<GameManager.Name, string>() {
        { GameManager.Name.BRI,
            "Hello. How are we feeling today? My name is Bright and I’m the nurse. I work in Muddlemarsh’s very nice hospital. " +
            "It has 16 beds, 9 stethoscopes, 23 thermometers, 32 bedpans, 143 boxes of sticking plasters, 57 jars of pills " +
            "and 33 bottles of cough medicine – and not a single patient! Which is just as well because I faint at the " +
            "sight of blood. Oh, dear..., it makes me woozy just thinking about it…"
        },
        { GameManager.Name.PAT,
            "Hi, meese name is Patch. As youse can see, Ise a pirate. Not that Ise ‘as got a ship, mind. Or ever bin ta sea. " +
            "But I do ‘ave a treasure map. Somewhere… Ise likes tellin' stories. Did yer ever hear the one ‘bout the King of " +
            "Pearls? Or time I sailed into a great tycoon in the Southern ocean? No, not typhoon! Tycoon!  Youse see, it " +
            "happened like this…"
        },
        { GameManager.Name.SKY,
            "Hello, there. I’m Sky. You probably guessed that I’m an astronaut.  A real astronaut, ready to walk on the moon or " +
            "visit stars light years away. That would be awesome! Can you imagine going up in a spaceship, hundreds and " +
            "thousands of miles, up, up, up? You can? Good. If you ever do, you can tell me about it because I’m absolutely " +
            "terrified of heights. I and my spaceship will just have to stay here on the ground."
        },
        { GameManager.Name.REA,
            "Hi! I’m Reach. Do you like my tutu? It’s pink, my favourite colour. I’m a ballerina. Oh, you noticed. You know, the " +
            "great thing about being a ballerina is dancing. Dance, dance, dance. That’s what ballerinas do. They pirouette, they " +
            "leap, they twirl and they stand on their tippy-toes! But not this little pink princess. Dancing makes me sooo dizzy! " +
            "About the best I can manage is Swoon Lake!"
        },
        { GameManager.Name.SLI,
            "Ladies and gentlemen, may I introduce myself? I am the great magician, Slight. OK, great might be a bit of an " +
            "over-statement. I mean, I can’t do any actual magic tricks. Not ones that work, anyway. Like my rabbit? He pulls " +
            "ME out of the hat. Still, I keep trying. Actually, you might be able to help. If you could just lie in this box " +
            "and wait until I get my saw…"
        },
        { GameManager.Name.LEA,
            "It’s so cool to meet you! My name is Leaf and as you can see I’m a scout. Scouts do lots of things like, umm, like, " +
            "ah... making a fire out of two pieces of wood! And tying knots… and finding berries and grubs to eat, and generally " +
            "getting their hands and clothes all dirty.  That’s definitely not for me. What if I chipped a nail? Besides, if you " +
            "can’t fit it in a make-up case, it’s not worth taking camping."
        },
        { GameManager.Name.GRU,
            "Hey, dudes. Grunge here. You’ll never guess what I am! Oh, you guessed. A musician. That’s me with my guitar but I have " +
            "lots of other instruments, too. I practise every day, the drums, the guitar, the cello, the flute, the tuba… You " +
            "name it, I can’t play it! It’s all them notes, I think. I’m pretty sure no one will ever call me the Mozart " +
            "of Muddlemarsh!"
        },
        { GameManager.Name.CRI,
            "On the edge of Muddlemarsh there’s a red brick building with a big bell. That’s our fire house. We have a fire cart " +
            "with shiny brass bits and a big polished tank for the water and handles for the pump. There’s the fire house puppy, " +
            "Calamity and the pony, Sparkle, who pulls the fire cart. Oh, and I’m Crimson, the fire officer. We’ve never had " +
            "a fire but our neighbours, the Beadles did.  A terrible blue fire!"
        },
        { GameManager.Name.JAP,
            "Hello, there. I’m Japes, the jester. Or the joker. Or the fool. Silly of me to be so many things and all of them the " +
            "same. Being silly’s my job, though. I’m supposed to make people laugh. And some day, I will, if I ever learn how to " +
            "tell a joke properly. Like the one about the donkey, the duck and the dwarf. Or, was it a giraffe, a goose and a giant… ?"
        }
    };


    private Vector3 _hamburgerStartPosition;
    // The number of the latest slide started on each panel; an older slide of that panel stops.
    private Dictionary<RectTransform, int> _slideNumbers = new Dictionary<RectTransform, int>();

    /// <summary>
    /// Hides the three confirmation canvases and makes the sound button fully transparent;
    /// ShowSoundButton later fades it back in.
    /// </summary>
    private void Awake() {
        restartGameCanvas.SetActive(false);
        endGameRestartMixCanvas.SetActive(false);
        cancelCurrentGameCanvas.SetActive(false);
        Color c = soundButton.color;
        c.a = 0f;
        soundButton.color = c;
    }

    void Start () {
        _instance = this;

        // Passing false hides the view without switching playlists, so the startup music is left
        // alone.
        HideMeetTheMuddles(false);
        changeDeckSubMenu.gameObject.SetActive(false);

        // PlayerPrefs returns 1 when the key is missing, so a first run has sound on; only a
        // stored 0 mutes at startup.
        if (PlayerPrefs.GetInt("SoundEnabled", 1) == 0) {
            // sound is off, set button to muted
            soundButton.sprite = soundDisabledSprite;
            MasterAudio.MuteEverything();
        }
    }
		
	void Update () {
		// Time is slowed only while a game is running and no deck tween is exempted; 0.0001 is
		// close to zero but not zero.
		if (GameManager.IsGameInProgress() && !_timeOverride) {
            if (_modeMenuShowing || _levelMenuShowing || _difficultyMenuShowing || _meetMuddlesShowing || _muddlesFunSubMenuShowing || 
                _settingsSubMenuShowing || _changeDeckMenuShowing || _booksMenuShowing || _creditsMenuShowing) {            
                Time.timeScale = 0.0001f;
                return;
            }
        }

        // Reached when no game runs, the override is set, or no listed panel flag is set, so
        // closing the last panel restores normal speed on the next frame.
        Time.timeScale = 1f;
	}

    /// <summary>
    /// Called when a game begins so the staged choices start equal to the active settings; until it
    /// runs, _tmpCharCountSelection is 0 and the deck and difficulty hold their enum defaults.
    /// </summary>
    public static void UpdateAtGameStart() {
        _tmpDeckSelection = GameManager.GetActiveDeck();
        _tmpDifficultySelection = GameManager.GetActiveDifficulty();
        _tmpModeSelection = GameManager.GetActiveMode();
        _tmpCharCountSelection = GameManager.GetActiveCharacterCount();
    }

    public void StartGameClicked() {
        // A game still being played gets a confirmation canvas, which RestartNewGame and
        // KeepPlaying both hide again. Otherwise the menus close, the runtime labels are set and
        // the startup level moves out.
        if (GameManager.IsGameInProgress() && !LevelManager.gameOver) {
            // ask if we'd like to start over
            restartGameCanvas.SetActive(true);            
        } else {
            HideEntireMenu();
            SwitchToRuntimeMenu();
            GameManager.MoveStartupLevelOut();                        
        }
    }

    public void SettingsClicked() {
        
    }

    public void ToggleDeckSubMenu() {
        // Decides by the panel's active state rather than _changeDeckMenuShowing; opening closes
        // the other three option panels so only one stays out.
        if (changeDeckSubMenu.gameObject.activeSelf) {
            changeDeckSubMenu.gameObject.SetActive(false);
            _changeDeckMenuShowing = false;
        } else {
            _HideDifficultySubMenu();
            _HideLevelSubMenu();
            _HideModeSubMenu();
            changeDeckSubMenu.gameObject.SetActive(true);
            _changeDeckMenuShowing = true;
            // Snaps the selector onto the staged deck's slot; deckPositions needs an entry for
            // every index GetDeckIndex can return.
            deckSelector.position = deckPositions[GameManager.GetDeckIndex(_tmpDeckSelection)].position;
        }
    }

    private void _HideDeckSubMenu() {
        changeDeckSubMenu.gameObject.SetActive(false);
        _changeDeckMenuShowing = false;
        // Clearing the override lets Update slow the game again if another panel is still open.
        _timeOverride = false;
    }

    /// <summary>
    /// Applies the deck to GameManager at once, even mid-game, unlike mode, difficulty and count,
    /// which are only staged during a game. deckNumber indexes deckPositions.
    /// </summary>
    public void SelectDeck(int deckNumber) {
        GameManager.SetDeck(deckNumber);
        _tmpDeckSelection = GameManager.GetActiveDeck();
        // Full speed plus the override keep Update from slowing time, because the Invoke delay
        // counts scaled time: at a timeScale of 0.0001 its 0.5 s would last 0.5 / 0.0001 = 5000
        // real seconds.
        Time.timeScale = 1f;
        _timeOverride = true;
        iTween.MoveTo(deckSelector.gameObject, deckPositions[deckNumber].position, 0.5f);
        // Hides the panel once the tween's half second has passed; _HideDeckSubMenu also drops the
        // override.
        Invoke("_HideDeckSubMenu", 0.5f);
    }

    public void ToggleCredits() {
        if (_creditsMenuShowing) {
            CloseCredits();
        } else {
            ShowCredits();
        }
    }

    private void ShowCredits() {
        // Closing everything can re-enable the mix when mixing is allowed, so the mix is turned
        // off after this call, not before it.
        _CloseAllSubMenus();
        creditsPanel.gameObject.SetActive(true);
        _creditsMenuShowing = true;
        // take mix off screen for roomspace
        mixHandler.SetActive(false);
    }

    public void CloseCredits() {
        creditsPanel.gameObject.SetActive(false);
        _creditsMenuShowing = false;

        if (GameManager.IsMixAllowed()) {
            mixHandler.SetActive(true);
        }
    }

    public void ToggleBooks() {
        if (_booksMenuShowing) {
            CloseBooks();
        } else {
            ShowBooks();
        }
    }

    private void ShowBooks() {
        // book music is over whatever you are playing, since you are checking them out.
        MasterAudio.ChangePlaylistByName("MuddlesInBooksMusic", true);
        // None of the closes in _CloseAllSubMenus switches playlists, so the books music chosen
        // just above survives.
        _CloseAllSubMenus();
        booksPanel.gameObject.SetActive(true);
        _booksMenuShowing = true;
        // take mix off screen for roomspace
        mixHandler.SetActive(false);
    }

    public void CloseBooks() {
        booksPanel.gameObject.SetActive(false);
        _booksMenuShowing = false;

        // Music returns to the level playlist during a game and to the startup playlist otherwise,
        // the same rule HideMeetTheMuddles and _HideSettingsSubMenu use.
        if (GameManager.IsGameInProgress()) {
            MasterAudio.ChangePlaylistByName("LevelMusic", true);
        } else {
            MasterAudio.ChangePlaylistByName("StartupMusic", true);
        }


        if (GameManager.IsMixAllowed()) {
            mixHandler.SetActive(true);
        }
    }

    public void ChangeLevelClicked() {
        
    }
        
    /// <summary>
    /// Static wrappers like this forward to the stored instance so callers need no reference to the
    /// component.
    /// </summary>
    public static void SwitchToRuntimeMenu() {
        _instance._SwitchToRuntimeMenu();
    }

    public void _SwitchToRuntimeMenu() {        
        // Relabels the start button for a running game, hides the mix and fades the playlist
        // volume to 0.5 with a fade time of 1; _SwitchToStartMenu reverses all three.
        menuStartGameButtonText.text = "NEW GAME";
        mixHandler.SetActive(false);
        MasterAudio.FadePlaylistToVolume(0.5f, 1f);
    }

    public static void SwitchToStartMenu() {
        _instance._SwitchToStartMenu();
    }

    public void _SwitchToStartMenu() {
        menuStartGameButtonText.text = "PLAY";
        mixHandler.SetActive(true);
        MasterAudio.FadePlaylistToVolume(1f, 1f);
    }

    public static void HideEntireMenu() {        
        _instance._HideEntireMenu();
    }

    private void _HideEntireMenu() {        
        _CloseAllSubMenus();
    }

    public void ToggleMenu() {
        if (_menuShowing) {
            _instance.CloseMenu();
        } else {
            _instance._ShowMenu();
        }
        
    }

    /// <summary>
    /// Only the flag and, during a game, timeScale change here; no panel is moved.
    /// </summary>
    private void _ShowMenu() {
        _menuShowing = true;

        if (GameManager.IsGameInProgress()) {
            Time.timeScale = 0.001f;
        } 
    }

    private void CloseMenu() {
        _menuShowing = false;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Closes settings with its four option panels, the fun sub-menu with Meet the Muddles, and
    /// credits, none of them switching playlists; books is left as it is. Slide-downs started on
    /// panels already closed end at once.
    /// </summary>
    private void _CloseAllSubMenus() {
        _HideSettingsSubMenu(false);
        _HideMuddlesFunSubMenu();
        CloseCredits();
    }

    /// <summary>
    /// Grows the panel by rate units per second of unscaled time and clamps at openHeight. Example:
    /// at 60 fps and rate 1000 each frame adds about 16.7, so a closed 90-unit panel passes 90 on
    /// the sixth frame (about 100, clamped to 90) and the loop ends at the next check.
    /// </summary>
    IEnumerator SlideMenuUp(RectTransform txfrm, float rate, float openHeight) {
        // Starting from the current height lets a slide that takes over from an unfinished one
        // continue from where that one stopped.
        float height = txfrm.rect.height;
        // A missing entry reads as 0, so the first slide of a panel is number 1 and each later
        // slide, up or down, gets the next number.
        _slideNumbers.TryGetValue(txfrm, out int slide);
        _slideNumbers[txfrm] = ++slide;
        // A slide started later on the same transform, up or down, ends this one.
        while (txfrm.rect.height < openHeight && _slideNumbers[txfrm] == slide) {
            height += Time.unscaledDeltaTime  * rate;
            if (height > openHeight) {
                height = openHeight;
            }

            txfrm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            yield return null;
        }
    }

    /// <summary>
    /// Shrinks the panel toward 0 at rate units per unscaled second, using the same per-panel
    /// numbering as SlideMenuUp. Example: from 250 at 60 fps and rate 1000, about 16.7 is removed
    /// per frame and the height reaches 0 around the fifteenth frame.
    /// </summary>
    IEnumerator SlideMenuDown(RectTransform txfrm, float rate) {
        float height = txfrm.rect.height;
        _slideNumbers.TryGetValue(txfrm, out int slide);
        _slideNumbers[txfrm] = ++slide;

        // Ends once the height reaches 0, or when a later slide of the same transform starts; an
        // already closed menu ends on the first check without yielding.
        while (txfrm.rect.height > 0 && _slideNumbers[txfrm] == slide) {
            height -= Time.unscaledDeltaTime  * rate;
            if (height < 0) {
                height = 0f;
            }

            txfrm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            yield return null;
        }
    }

    public void ToggleMuddlesFunSubMenu() {
        if (_muddlesFunSubMenuShowing) {
            _HideMuddlesFunSubMenu();
        } else {
            _ShowMuddlesFunSubMenu();
        }
    }

    private void _ShowMuddlesFunSubMenu() {
        _CloseAllSubMenus();
        // _CloseAllSubMenus has just started a slide-down on this panel, so the slide-up must
        // start after it to hold the newer number; the older slide then stops at its next check.
        StartCoroutine(SlideMenuUp(muddlesFunSubMenu, 1000f, 150f));
        _muddlesFunSubMenuShowing = true;
        // Turned on after _CloseAllSubMenus, which may have hidden it when mixing is not allowed.
        mixHandler.SetActive(true);
    }

    private void _HideMuddlesFunSubMenu() {
        StartCoroutine(SlideMenuDown(muddlesFunSubMenu, 1000f));
        _muddlesFunSubMenuShowing = false;
        // Closing the fun sub-menu also hides Meet the Muddles, with no change of music.
        HideMeetTheMuddles(false);
        if (!GameManager.IsMixAllowed()) {
            mixHandler.SetActive(false);
        }
    }

    public void ToggleSettingsSubMenu() {
        
        if (_settingsSubMenuShowing) {
            _HideSettingsSubMenu();
        } else {
            _ShowSettingsSubMenu();
        }
    }

    private void _ShowSettingsSubMenu() {
        // Level music is chosen before the close-all, which switches no playlist, so it plays
        // while settings is open; closing settings picks level or startup music again.
        MasterAudio.ChangePlaylistByName("LevelMusic", true);
        _CloseAllSubMenus();
        // Same order as the fun sub-menu: this slide-up follows the slide-down started inside
        // _CloseAllSubMenus, so it holds the newer number.
        StartCoroutine(SlideMenuUp(settingsSubMenu, 1000f, 194f));
        _settingsSubMenuShowing = true;
        mixHandler.SetActive(true);
    }

    /// <summary>
    /// Takes no arguments, so the default changeMusic of true applies.
    /// </summary>
    private void _HideSettingsSubMenuFix() {
        _HideSettingsSubMenu();
    }

    /// <summary>
    /// Closes settings together with the deck, difficulty, mode and level panels, and clears the
    /// deck override through _HideDeckSubMenu; _CloseAllSubMenus passes false to keep the current
    /// playlist.
    /// </summary>
    private void _HideSettingsSubMenu(bool changeMusic=true) {
        StartCoroutine(SlideMenuDown(settingsSubMenu, 1000f));
        _HideDeckSubMenu();
        _HideDifficultySubMenu();
        _HideModeSubMenu();
        _HideLevelSubMenu();
        _settingsSubMenuShowing = false;

        if (changeMusic) {
            if (GameManager.IsGameInProgress()) {
                MasterAudio.ChangePlaylistByName("LevelMusic", true);
            } else {
                MasterAudio.ChangePlaylistByName("StartupMusic", true);
            }
        }


        if (!GameManager.IsMixAllowed()) {
            mixHandler.SetActive(false);
        }
    }


    public void ToggleModeSubMenu() {
        if (_modeMenuShowing) {
            _HideModeSubMenu();
        } else {
            _ShowModeSubMenu();
        }
    }

    private void _ShowModeSubMenu() {
        // Highlights the staged mode, not GameManager's active one, so a choice waiting for a
        // restart shows as selected; the child paths BtnKeepScore/Text and BtnTimed/Text must
        // exist.
        if (_tmpModeSelection == GameManager.Mode.KEEP_SCORE) {
            modeSubMenu.Find("BtnKeepScore").Find("Text").GetComponent<Text>().color = Color.green;
            modeSubMenu.Find("BtnTimed").Find("Text").GetComponent<Text>().color = Color.white;
        } else {
            modeSubMenu.Find("BtnTimed").Find("Text").GetComponent<Text>().color = Color.green;
            modeSubMenu.Find("BtnKeepScore").Find("Text").GetComponent<Text>().color = Color.white;        
        }
        // Each option panel closes the other three before sliding out, so only one of them stays
        // open.
        _HideDifficultySubMenu();
        _HideDeckSubMenu();
        _HideLevelSubMenu();
        // Slides to 90 units; the difficulty panel also opens to 90 and the level panel to 250.
        StartCoroutine(SlideMenuUp(modeSubMenu, 1000f, 90f));
        _modeMenuShowing = true;
    }

    private void _HideModeSubMenu() {
        StartCoroutine(SlideMenuDown(modeSubMenu, 1000f));
        _modeMenuShowing = false;
    }

    public void ToggleDifficultySubMenu() {
        if (_difficultyMenuShowing) {
            _HideDifficultySubMenu();
        } else {
            _ShowDifficultySubMenu();
        }
    }

    private void _ShowDifficultySubMenu() {
        if (_tmpDifficultySelection == GameManager.Difficulty.EASY) {
            difficultySubMenu.Find("BtnEasy").Find("Text").GetComponent<Text>().color = Color.green;
            difficultySubMenu.Find("BtnChallenge").Find("Text").GetComponent<Text>().color = Color.white;            
        } else {
            difficultySubMenu.Find("BtnChallenge").Find("Text").GetComponent<Text>().color = Color.green;
            difficultySubMenu.Find("BtnEasy").Find("Text").GetComponent<Text>().color = Color.white;
        }
        _HideLevelSubMenu();
        _HideDeckSubMenu();
        _HideModeSubMenu();
        StartCoroutine(SlideMenuUp(difficultySubMenu, 1000f, 90f));
        _difficultyMenuShowing = true;
    }

    private void _HideDifficultySubMenu() {
        StartCoroutine(SlideMenuDown(difficultySubMenu, 1000f));
        _difficultyMenuShowing = false;
    }

    public void ToggleLevelSubMenu() {
        if (_levelMenuShowing) {
            _HideLevelSubMenu();
        } else {
            _ShowLevelSubMenu();
        }
    }

    private void _ShowLevelSubMenu() {
        int count = _tmpCharCountSelection;
        // Buttons Btn5 to Btn9 stand for counts 5 to 9; the staged count's button turns green and
        // the rest white, so a count outside that range leaves all five white.
        for (int i = 5; i < 10; i++) {
            if (i == count) {
                levelSubMenu.Find("Btn" + i).Find("Text").GetComponent<Text>().color = Color.green;
            } else {
                levelSubMenu.Find("Btn" + i).Find("Text").GetComponent<Text>().color = Color.white;                
            }
        }
        _HideDifficultySubMenu();
        _HideDeckSubMenu();
        _HideModeSubMenu();
        StartCoroutine(SlideMenuUp(levelSubMenu, 1000f, 250f));
        _levelMenuShowing = true;
    }

    private void _HideLevelSubMenu() {
        StartCoroutine(SlideMenuDown(levelSubMenu, 1000f));
        _levelMenuShowing = false;
    }

    /// <summary>
    /// During a game the choice is only staged and the cancel canvas asks whether to restart;
    /// outside a game GameManager gets it at once. The count and difficulty setters below follow
    /// the same rule.
    /// </summary>
    public void SetModeToTimed() {
        _HideModeSubMenu();
        _tmpModeSelection = GameManager.Mode.TIMED;
        if (GameManager.IsGameInProgress()) {
            cancelCurrentGameCanvas.SetActive(true);
        } else {
            GameManager.SetMode(GameManager.Mode.TIMED);
        }
    }

    public void SetModeToKeepScore() {
        _HideModeSubMenu();
        _tmpModeSelection = GameManager.Mode.KEEP_SCORE;
        if (GameManager.IsGameInProgress()) {
            cancelCurrentGameCanvas.SetActive(true);
        } else {
            GameManager.SetMode(GameManager.Mode.KEEP_SCORE);
        }
    }

    public void SetLevelMuddleCount(int count) {
        _HideLevelSubMenu();
        _tmpCharCountSelection = count;
        if (GameManager.IsGameInProgress()) {
            cancelCurrentGameCanvas.SetActive(true);
        } else {
            GameManager.SetCharacterCount(count);
        }
    }

    public void SetDifficultyToChallenge() {
        _HideDifficultySubMenu();
        _tmpDifficultySelection = GameManager.Difficulty.CHALLENGE;
        if (GameManager.IsGameInProgress()) {
            cancelCurrentGameCanvas.SetActive(true);
        } else {
            GameManager.SetDifficulty(GameManager.Difficulty.CHALLENGE);
        }
    }

    public void SetDifficultyToEasy() {
        _HideDifficultySubMenu();
        _tmpDifficultySelection = GameManager.Difficulty.EASY;
        if (GameManager.IsGameInProgress()) {
            cancelCurrentGameCanvas.SetActive(true);
        } else {
            GameManager.SetDifficulty(GameManager.Difficulty.EASY);
        }
    }

    /// <summary>
    /// Static handler: when any option panel, the fun sub-menu or settings is open, a background
    /// click only closes them through HideEntireMenu; otherwise, if mixing is allowed, it switches
    /// to the mix music and toggles remixing on or off.
    /// </summary>
    public static void MenuBGClicked() {
        if (_modeMenuShowing || _levelMenuShowing || _difficultyMenuShowing || _muddlesFunSubMenuShowing || _settingsSubMenuShowing 
            || _changeDeckMenuShowing) {
            HideEntireMenu();
            return;
        }

        // With none of the listed panels open and mixing not allowed, the click does nothing.
        if (!GameManager.IsMixAllowed()) {
            return;
        }

        MasterAudio.ChangePlaylistByName("MixMuddlesMusic", true);

        if (GameManager.IsRemixing()) {
            GameManager.StopRemix();
        } else {            
            GameManager.RemixMuddles();
        }
    }

    public void RemixMuddles() {
        // Mixing during a game first asks through endGameRestartMixCanvas; EndGameRestartMix
        // returns to the menu and DontRestartMix only hides the canvas.
        if (GameManager.IsGameInProgress()) {
            endGameRestartMixCanvas.SetActive(true);
        } else {
            MasterAudio.ChangePlaylistByName("MixMuddlesMusic", true);
            GameManager.RemixMuddles();
            _HideMuddlesFunSubMenu();
        }
    }

    public void EndGameRestartMix() {        
        // Unlike RemixMuddles outside a game, this path does not call GameManager.RemixMuddles; it
        // returns to the menu and starts the mix music.
        GameManager.ReturnToMenu();        
        endGameRestartMixCanvas.SetActive(false);
        _HideMuddlesFunSubMenu();
        MasterAudio.ChangePlaylistByName("MixMuddlesMusic", true);
    }

    public void DontRestartMix() {        
        endGameRestartMixCanvas.SetActive(false);
    }


    /// <summary>
    /// _CloseAllSubMenus runs on every call, but the rest only when the view is not already up, so
    /// a repeat click neither restarts the music nor rebuilds the character.
    /// </summary>
    public void ShowMeetTheMuddles() {
        _CloseAllSubMenus();
        if (!_meetMuddlesShowing) {
            MasterAudio.ChangePlaylistByName("MeetTheMuddlesMusic", true);
            _meetMuddlesShowing = true;
            meetTheMuddlesView.gameObject.SetActive(true);
            levelCanvas.SetActive(false);
            // Order 11 places the clouds below the character's sprites, which
            // UpdateMeetTheMuddlesDisplay sets to 12; HideMeetTheMuddles returns the canvas to
            // -10.
            cloudBackgroundCanvas.sortingOrder = 11;
            UpdateMeetTheMuddlesDisplay();
            mixHandler.SetActive(false);
        }
    }

    /// <summary>
    /// Walks a fixed ring of nine names, forward SLI, BRI, CRI, GRU, JAP, LEA, PAT, REA, SKY and
    /// back to SLI, or the reverse when backward is true. Example: from SKY, forward gives SLI and
    /// backward gives REA. A name outside the ring is left unchanged and redrawn.
    /// </summary>
    public void MeetNextMuddle(bool backward) {
        switch (_activeMeetMuddleChar) {
            case GameManager.Name.SLI:
                _activeMeetMuddleChar = backward ? GameManager.Name.SKY : GameManager.Name.BRI;
                break;
            case GameManager.Name.BRI:
                _activeMeetMuddleChar = backward ? GameManager.Name.SLI : GameManager.Name.CRI;
                break;
            case GameManager.Name.CRI:
                _activeMeetMuddleChar = backward ? GameManager.Name.BRI : GameManager.Name.GRU;
                break;
            case GameManager.Name.GRU:
                _activeMeetMuddleChar = backward ? GameManager.Name.CRI : GameManager.Name.JAP;
                break;
            case GameManager.Name.JAP:
                _activeMeetMuddleChar = backward ? GameManager.Name.GRU : GameManager.Name.LEA;
                break;
            case GameManager.Name.LEA:
                _activeMeetMuddleChar = backward ? GameManager.Name.JAP : GameManager.Name.PAT;
                break;
            case GameManager.Name.PAT:
                _activeMeetMuddleChar = backward ? GameManager.Name.LEA : GameManager.Name.REA;
                break;
            case GameManager.Name.REA:
                _activeMeetMuddleChar = backward ? GameManager.Name.PAT : GameManager.Name.SKY;
                break;
            case GameManager.Name.SKY:
                _activeMeetMuddleChar = backward ? GameManager.Name.REA : GameManager.Name.SLI;
                break;
        }
        UpdateMeetTheMuddlesDisplay();
    }

    private void UpdateMeetTheMuddlesDisplay() {
        // Looks the description up by the active name; the text sits at Description/Text under the
        // view.
        meetTheMuddlesView.Find("Description").Find("Text").GetComponent<Text>().text = _muddleDescriptions[_activeMeetMuddleChar];
        // display active muddle
        muddleContainer.DestroyAllChildren();
        // DestroyAllChildren runs before the new prefab instance is parented here, so the new
        // instance is not among the children it acts on.
        GameObject muddle = Instantiate(GameManager.GetCharPrefab(_activeMeetMuddleChar), muddleContainer);
        // Scaled 25 times in x and y with the Animator off, so the character is shown large and
        // without animation.
        muddle.transform.localScale = new Vector3(25f, 25f, 1f);
        muddle.GetComponent<Animator>().enabled = false;
        muddle.transform.parent = muddleContainer;
        // Top, Middle and the Bottom under Middle/BottomAttachPoint each get order 12, one above
        // the cloud canvas's 11; these child paths must exist on every character prefab.
        muddle.transform.Find("Body").Find("Top").GetComponent<SpriteRenderer>().sortingOrder = 12;
        muddle.transform.Find("Body").Find("Middle").GetComponent<SpriteRenderer>().sortingOrder = 12;
        muddle.transform.Find("Body").Find("Middle").Find("BottomAttachPoint").Find("Bottom").GetComponent<SpriteRenderer>().sortingOrder = 12;
    }

    /// <summary>
    /// Restores level or startup music, then turns on the mix when mixing is allowed or the level
    /// canvas when it is not, so exactly one of the two comes on.
    /// </summary>
    public void CloseMeetTheMuddles() {
        HideMeetTheMuddles(true);
        if (GameManager.IsMixAllowed()) {
            mixHandler.SetActive(true);
        } 

        if (!GameManager.IsMixAllowed()){
            levelCanvas.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Also called from Start and the fun sub-menu with changeMusic false. During a game it resets
    /// timeScale to 1 and brings back the level canvas that ShowMeetTheMuddles hid.
    /// </summary>
    public void HideMeetTheMuddles(bool changeMusic) {
        meetTheMuddlesView.gameObject.SetActive(false);
        _meetMuddlesShowing = false;   
        cloudBackgroundCanvas.sortingOrder = -10;
        if (GameManager.IsGameInProgress()) {
            if (changeMusic) {
                MasterAudio.ChangePlaylistByName("LevelMusic", true);
            }
            
            Time.timeScale = 1f;
            levelCanvas.SetActive(true);
        } else {
            if (changeMusic) {
                MasterAudio.ChangePlaylistByName("StartupMusic", true);
            }
        }
    }



    /// <summary>
    /// Pushes all four staged choices to GameManager in one go, then starts a new level; the deck
    /// goes through GetDeckIndex because SetDeck takes a number.
    /// </summary>
    public void RestartNewGame() {
        HideEntireMenu();
        restartGameCanvas.SetActive(false);
        cancelCurrentGameCanvas.SetActive(false);
        GameManager.SetDeck(GameManager.GetDeckIndex(_tmpDeckSelection));
        GameManager.SetDifficulty(_tmpDifficultySelection);
        GameManager.SetMode(_tmpModeSelection);
        GameManager.SetCharacterCount(_tmpCharCountSelection);
        LevelManager.StartNewLevel();
    }

    /// <summary>
    /// Dismisses the confirmation canvases without applying anything; the staged choices remain for
    /// a later RestartNewGame.
    /// </summary>
    public void KeepPlaying() {
        HideEntireMenu();
        restartGameCanvas.SetActive(false);
        cancelCurrentGameCanvas.SetActive(false);
    }

    /// <summary>
    /// The stored preference, not the sprite, decides which way to toggle; the new value is saved,
    /// so Start restores the same muted state on the next launch.
    /// </summary>
    public void ToggleSoundButton() {
        if (PlayerPrefs.GetInt("SoundEnabled", 1) == 1) {
            // sound is on, turn it off
            soundButton.sprite = soundDisabledSprite;
            PlayerPrefs.SetInt("SoundEnabled", 0);
            MasterAudio.MuteEverything();
        } else {
            soundButton.sprite = soundEnabledSprite;
            PlayerPrefs.SetInt("SoundEnabled", 1);
            MasterAudio.UnmuteEverything();
        }
    }


    public void OpenURL(string url) {
        Application.OpenURL(url);
    }

	public static void ShowSoundButton() {
		_instance.StartCoroutine(_instance.FadeSoundButtonIn());
	}

	/// <summary>
	/// Raises alpha by unscaled seconds, so from the 0 set in Awake the button becomes fully opaque
	/// after about one second of real time even while the game is slowed; the last step is clamped
	/// to 1.
	/// </summary>
	IEnumerator FadeSoundButtonIn(){
		Color col = soundButton.color;
		while (col.a < 1f) {
			col.a += Time.unscaledDeltaTime;
			if (col.a > 1f) {
				col.a = 1f;
			}

			soundButton.color = col;
			yield return null;
		}
	}


}
