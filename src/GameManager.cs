/*
 * Runs a Unity card-matching game. It plays a title sequence that fades in and then out. It shows
 * a menu with three character figures whose top and bottom parts are split off and swapped between
 * them. In play, each chosen character supplies a top, middle and bottom card that the player must
 * put back together. Settings (deck, difficulty, mode, character count) live in static fields:
 * Start loads them from PlayerPrefs, the Set methods write them back, and other code reads them
 * through static getters. Most static methods reach the scene through _instance, which Start
 * assigns, so they must not run before Start. During play, SelectCard collects up to three picks
 * and queues a score for each, CheckHand judges the full hand, and Update releases one queued
 * score per second while rolling the shown score toward _targetScore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DarkTonic.MasterAudio;

public class GameManager : MonoBehaviour {

	/// <summary>
	/// Holds the arguments for one deferred AddScore call. Update takes these from the front of
	/// _scoreQueue one at a time, so score floaters appear one after another and do not overlap.
	/// </summary>
	private class ScoreContainer {
		public Transform parent;
		public int score;
		public float delay;
		public GameObject scorePrefab;
		public Vector3 position;

		public ScoreContainer(int score, Transform txfrmParent, Vector3 posn, float delay, GameObject scorePrefab) {
			this.parent = txfrmParent;
			this.score = score;
			this.delay = delay;
			this.position = posn;
			this.scorePrefab = scorePrefab;
		}
	}

	/// <summary>
	/// One picked card: the character, which third of the figure it shows, and the Card to move
	/// into a frame or send back. Entries stay in the order the cards were picked, and the scoring
	/// rules depend on that order.
	/// </summary>
	private class CharSelection {
		public Name name;
		public Section section;
		public Card cardInstance;
	}

	/// <summary>
	/// Display name and sprite-name prefix for one character. GetSprite adds "top", "mid" or "bot"
	/// to the prefix to find the sprite for a section.
	/// </summary>
	private class CharData {
		public string name;
		public string texturePrefix;

		public CharData(string name, string texturePrefix) {
			this.name = name;
			this.texturePrefix = texturePrefix;
		}
	}

	/// <summary>
	/// The order of these values matches the integers used by GetDeckEnum and GetDeckIndex and
	/// stored under "DeckSelection".
	/// </summary>
	public enum Deck {BALLOONEERS, BALLOON_AND_TOWER, PATCH_HOUSE, PATCH_SHIP, BUCKLE_CROWS_NEST};
	public enum Difficulty {EASY, CHALLENGE};
	public enum Mode {TIMED, KEEP_SCORE};
	public enum Name {BRI, CRI, GRU, JAP, LEA, PAT, REA, SKY, SLI};
	public enum Section {TOP, MIDDLE, BOTTOM};

	public GameObject animatorParentPrefab;
	public GameObject emptyGameObjectPrefab;
	public GameObject startupLevelMover;
	public GameObject startupContainer;
	public GameObject dealerDeck;
	public GameObject playingCard;
	public GameObject deckBoard;
	public GameObject boardCardContainer;
	public GameObject newCardCreatePoint;
	public Transform frameCard1;
	public Transform frameCard2;
	public Transform frameCard3;
	public Transform completePile;
	public GameObject scorePrefab;
	public GameObject bonusScorePrefab;
	public Transform levelCanvas;
	public Image startupBackground;
	public Image startupTitle;
	public Image startupLogo;
	public Text startupTagline;
	public GameObject cloudBackgroundCanvas;
	public RectTransform[] menuItems;
	/// <summary>
	/// When a KEEP_SCORE deal finishes, this becomes both the shown score and the target score.
	/// ClearBoard also writes it back into the score text.
	/// </summary>
	public int startingScore = 1000;
	public Sprite[] sprites = new Sprite[0];
	public GameObject[] charPrefabs = new GameObject[0];
	/// <summary>
	/// World position of each start parent. DismemberMuddles subtracts it from part positions when
	/// placing the new part parents.
	/// </summary>
	public Vector3 muddleAnimationOffset = new Vector3(0.0f, 1.25f, 0.0f);
	[SoundGroup] public string card1SelectSound;
	[SoundGroup] public string card2SelectSound;
	[SoundGroup] public string card3SelectSound;
	[SoundGroup] public string bonus150Sound;
	[SoundGroup] public string bonus250Sound;
	[SoundGroup] public string dealCardSound;
	[SoundGroup] public string minus50Sound;
	[SoundGroup] public string plus50Sound;

	/// <summary>
	/// These settings are static, so they belong to the class rather than to one object. Start
	/// overwrites them from PlayerPrefs.
	/// </summary>
	private static Deck activeDeck = Deck.BALLOONEERS;
	private static int characterCount = 5;
	private static Difficulty gameDifficulty = Difficulty.CHALLENGE;
	private static Mode gameMode = Mode.KEEP_SCORE;
	private static float _scoreRollRate = 1.0f;
	private bool _startFadingInTitleScreen = true;
	/// <summary>
	/// First-in, first-out queue of pending scores. Update removes at most one entry per second.
	/// </summary>
	private List<ScoreContainer> _scoreQueue = new List<ScoreContainer> ();
	/// <summary>
	/// Holds zero to three picks in selection order. SelectCard ignores new input once it holds
	/// three, until CheckHand clears it.
	/// </summary>
	private List<CharSelection> _selectedChars = new List<CharSelection>();
	private Dictionary<Name, CharData> _characters = new Dictionary<Name, CharData>();
	/// <summary>
	/// Keyed by sprite asset name. Two sprites with the same name make Dictionary.Add throw in
	/// Start.
	/// </summary>
	private Dictionary<string, Sprite> _spriteNameMapping = new Dictionary<string, Sprite>();
	/// <summary>
	/// Keyed by each prefab's Character.characterName. Two prefabs with the same name make Start
	/// throw.
	/// </summary>
	private Dictionary<Name, GameObject> _charPrefabMapping = new Dictionary<Name, GameObject>();
	/// <summary>
	/// The three distinct prefabs picked for the menu figures: index 0 is left, 1 is middle, 2 is
	/// right.
	/// </summary>
	private List<GameObject> randomPrefabs = new List<GameObject>();
	private bool _gameInProgress = false;
	/// <summary>
	/// Set in Start. Static methods use it to reach scene references and instance state.
	/// </summary>
	private static GameManager _instance = null;

	/// <summary>
	/// The three menu figures and their parents. A parent is created at zero scale, which hides its
	/// figure until a startup animation method sets the scale to one.
	/// </summary>
	private static GameObject _leftStartMuddle = null;
	private static GameObject _middleStartMuddle = null;
	private static GameObject _rightStartMuddle = null;
	private static GameObject _leftStartParent;
	private static GameObject _middleStartParent;
	private static GameObject _rightStartParent;

	/// <summary>
	/// Parents for the split-off top and bottom parts, created by DismemberMuddles.
	/// DestroyMixingMuddles destroys them and sets them to null.
	/// </summary>
	private static GameObject _leftTopPar;
	private static GameObject _leftBotPar;
	private static GameObject _middleTopPar;
	private static GameObject _middleBotPar;
	private static GameObject _rightTopPar;
	private static GameObject _rightBotPar;

	/// <summary>
	/// X offset for the next completed set in the pile. It grows by 1.5 per match and ClearBoard
	/// resets it to zero.
	/// </summary>
	private float _pileXPos = 0.0f;
	/// <summary>
	/// Number of completed sets in this game. The game is won when it equals characterCount.
	/// </summary>
	private static int _matches = 0;

	private Vector3 _startingMoverPosition;
	/// <summary>
	/// _currentScore is the number on screen and _targetScore is the real score. Each frame Update
	/// moves the first toward the second.
	/// </summary>
	private static int _currentScore = 0;
	private static int _targetScore = 0;
	private static float _nextScoreRollTime = 0.0f;
	/// <summary>
	/// Y of the first menu item before Start lowers the items. Every item floats back up to this
	/// same Y.
	/// </summary>
	private float _initialMenuYPosition = 0.0f;
	/// <summary>
	/// Group object holding the three cards of a match while they fly to the centre. It is set to
	/// null once handed to the pile, so ClearBoard only destroys a group still in flight.
	/// </summary>
	private static GameObject completedMatchCard = null;
	/// <summary>
	/// When true, each finished figure swap schedules another remix after 2.5 seconds. ReturnToMenu
	/// and _RemixMuddles set it; StopRemix clears it.
	/// </summary>
	private bool _continuousMixEnabled = false;
	/// <summary>
	/// Earliest time the next queued score may be released.
	/// </summary>
	private float _nextScoreFloatTime = 0f;
	public Sprite ballooneersSprite;
	public Sprite balloonTowerSprite;
	public Sprite patchHouseSprite;
	public Sprite patchShipSprite;
	public Sprite buckleCrowsNestSprite;
	/// <summary>
	/// The top and bottom parts found by DismemberMuddles and moved onto other figures by
	/// OnStartupAnimationComplete.
	/// </summary>
	private static GameObject leftTop;
	private static GameObject leftBot;
	private static GameObject rightTop;
	private static GameObject rightBot;
	private static GameObject middleTop;
	private static GameObject middleBot;
	public Text scoreText;

	public static Deck GetActiveDeck() {
		return activeDeck;
	}

	public static Difficulty GetActiveDifficulty() {
		return gameDifficulty;
	}

	public static Mode GetActiveMode() {
		return gameMode;
	}

	public static int GetActiveCharacterCount() {
		return characterCount;
	}

	/// <summary>
	/// Mixing is allowed only while no game is in progress. Like the other _instance users, this
	/// fails if Start has not yet run.
	/// </summary>
	public static bool IsMixAllowed() {
		return !_instance._gameInProgress;
	}

	public static bool IsGameInProgress() {
		// Also false once LevelManager reports game over, even though _gameInProgress stays true
		// until ReturnToMenu.
		return _instance._gameInProgress && !LevelManager.gameOver;
	}

	/// <summary>
	/// Hides the in-game UI, builds the lookup tables, loads the saved settings and lowers the menu
	/// items. The title fade starts on the first Update.
	/// </summary>
	void Start () {
		_instance = this;
		// Switch off score and timer until game starts
		scoreText.transform.parent.gameObject.SetActive (false);

		// Cloud background is ON only on start screen
		cloudBackgroundCanvas.SetActive( false );

		// Level canvas is off until game starts
		levelCanvas.gameObject.SetActive (false);

		// Saved so MoveStartupLevelIn can put the startup level back after a game.
		_startingMoverPosition = _instance.startupLevelMover.transform.position;

		_characters.Add( Name.BRI, new CharData( "Bri", "tex_bri_" ) );
		_characters.Add( Name.CRI, new CharData( "Cri", "tex_cri_" ) );
		_characters.Add( Name.GRU, new CharData( "Gru", "tex_gru_" ) );
		_characters.Add( Name.JAP, new CharData( "Jap", "tex_jap_" ) );
		_characters.Add( Name.LEA, new CharData( "Lea", "tex_lea_" ) );
		_characters.Add( Name.PAT, new CharData( "Pat", "tex_pat_" ) );
		_characters.Add( Name.REA, new CharData( "Rea", "tex_rea_" ) );
		_characters.Add( Name.SKY, new CharData( "Sky", "tex_sky_" ) );
		_characters.Add( Name.SLI, new CharData( "Sli", "tex_sli_" ) );

		// Builds the name-to-sprite table that GetSprite relies on. Every sprite GetSprite can ask
		// for must be in this array.
		foreach( Sprite spr in sprites ) {
			_spriteNameMapping.Add( spr.name, spr );
		}

		// Every character prefab must carry a Character component, or GetComponent returns null
		// and this line throws.
		foreach( GameObject obj in charPrefabs ) {
			_charPrefabMapping.Add( obj.GetComponent<Character>().characterName, obj );
		}

		// Unpack settings
		activeDeck = GetDeckEnum( PlayerPrefs.GetInt( "DeckSelection", 0 ) );
		// Any stored string other than "EASY" gives CHALLENGE. SetDifficulty stores the enum name,
		// so saved values load back unchanged.
		string savedDifficulty = PlayerPrefs.GetString( "DifficultySelection", "EASY" );
		if( savedDifficulty == "EASY" ) {
			gameDifficulty = Difficulty.EASY;
		} else {
			gameDifficulty = Difficulty.CHALLENGE;
		}
		string savedMode = PlayerPrefs.GetString( "ModeSelection", "KEEP_SCORE" );
		if( savedMode == "KEEP_SCORE" ) {
			gameMode = Mode.KEEP_SCORE;
		} else {
			gameMode = Mode.TIMED;
		}
		// Defaults to 5 characters when nothing has been saved.
		characterCount = PlayerPrefs.GetInt ("CharacterCountSelection", 5);

		// Measured before the loop below lowers the items, so it keeps the resting height.
		_initialMenuYPosition = menuItems [0].transform.position.y;
		// Drops each menu item 2 units. _FloatTransformIn later raises it back to
		// _initialMenuYPosition.
		foreach (RectTransform txfm in menuItems) {
			Vector3 startPosn = txfm.position;
			startPosn.y -= 2f;
			txfm.position = startPosn;
		}

		// Refreshes the menu, which reads the settings just loaded above.
		MenuHandler.UpdateAtGameStart();
	}

	/// <summary>
	/// Runs the one-time title fade, rolls the shown score, and releases queued scores.
	/// </summary>
	void Update() {
		// The flag is cleared at once, so the fades and the fade-out coroutine start on the first
		// frame only.
		if( _startFadingInTitleScreen ) {
			_startFadingInTitleScreen = false;
			StartCoroutine( _FadeInImage( startupBackground, 0f, 1f ) );
			StartCoroutine( _FadeInImage( startupLogo, 0f, 1f ) );
			StartCoroutine( _FadeInImage( startupTitle, 0f, 1f ) );
			// The tagline waits 1.5 seconds, so it finishes fading in at 2.5 seconds, before the
			// 4-second fade-out begins.
			StartCoroutine( _FadeInImage( startupTagline, 1.5f, 1f ) );

			StartCoroutine( _FadeOutStartupScene() );
		}

		// The step size shrinks as the gap closes and never exceeds the gap, so the count never
		// overshoots. Example: from 1000 to 1150, the gap of 150 steps by 50 to 1100, then by 5 to
		// 1130, then by 1 for the last 20 frames.
		if (_targetScore != _currentScore) {
			// Floater score rolling in.
			int rate = 1;
			int scoreDiff = Mathf.Abs (_currentScore - _targetScore);
			if (scoreDiff < 25) {
				rate = 1;
			} else if (scoreDiff < 100) {
				rate = 5;
			} else if (scoreDiff < 500) {
				rate = 50;
			} else {
				rate = 100;
			}

			if( _targetScore > _currentScore ) {
				_currentScore += rate;
			}
			else {
				_currentScore -= rate;
			}

			scoreText.text = _currentScore.ToString ();
		}

		// Deal with score queue
		if (_scoreQueue.Count > 0 && Time.time > _nextScoreFloatTime) {
			// The next release is set one second ahead before the call, so at most one score
			// floater starts each second.
			_nextScoreFloatTime = Time.time + 1.0f;

			// Takes the oldest entry first, keeping the order in which SelectCard and CheckHand
			// queued them.
			ScoreContainer container = _scoreQueue [0];
			_scoreQueue.RemoveAt (0);

			AddScore (container.score, container.parent, container.position, container.delay, container.scorePrefab);
		}
	}

	/// <summary>
	/// Sets alpha to zero at once, waits delay seconds, then raises alpha by speed per second up to
	/// exactly 1. At speed 1 the fade takes about one second.
	/// </summary>
	IEnumerator _FadeInImage( Graphic img, float delay, float speed ) {
		Color col = img.color;
		col.a = 0f;
		img.color = col;

		yield return new WaitForSeconds( delay );

		while( col.a < 1f ) {
			col.a += Time.deltaTime * speed;
			if( col.a > 1f ) {
				col.a = 1f;
			}
			img.color = col;
			yield return null;
		}
	}

	/// <summary>
	/// Waits 4 seconds for the fade-ins, fades the title group out over about a second, and
	/// destroys it. It then creates three hidden menu figures and floats the menu items in one
	/// after another.
	/// </summary>
	IEnumerator _FadeOutStartupScene() {
		yield return new WaitForSeconds( 4f );

		cloudBackgroundCanvas.SetActive(true);

		// Fade out bg image and text
		Color bgCol = startupBackground.color;
		Color titleCol = startupTitle.color;
		Color logoCol = startupLogo.color;
		Color taglineCol = startupTagline.color;
		float alpha = 1f;
		// Alpha drops one unit per second and is clamped at zero, so the loop ends after about one
		// second with every element fully transparent.
		while( alpha > 0 ) {
			alpha -= Time.deltaTime * 1f;
			if( alpha < 0f ) {
				alpha = 0f;
			}

			bgCol.a = alpha;
			titleCol.a = alpha;
			logoCol.a = alpha;
			taglineCol.a = alpha;
			startupBackground.color = bgCol;
			startupTitle.color = titleCol;
			startupLogo.color = logoCol;
			startupTagline.color = taglineCol;

			yield return null;
		}

		// Destroy text and bg sprite
		Destroy( startupTitle.transform.parent.gameObject );

		// Get Muddlers to perform startup animation
		List<int> indexPool = new List<int> ();
		// Picking three distinct figures needs at least three prefabs in charPrefabs.
		for (int i = 0; i < charPrefabs.Length; ++i) {
			indexPool.Add (i);
		}

		randomPrefabs.Clear ();
		for (int i = 0; i < 3; ++i) {
			int prefabIndex = indexPool [UnityEngine.Random.Range (0, indexPool.Count)];
			randomPrefabs.Add (charPrefabs [prefabIndex]);
			// Removes the value rather than the position. Pool values start equal to their
			// indices, so this removes exactly the one drawn and no prefab repeats.
			indexPool.Remove (prefabIndex);
		}

		// The figures are placed at world position (1000, 1000, 0), while their parents sit at
		// muddleAnimationOffset.
		Vector3 offset = new Vector3 (1000, 1000, 0);
		_leftStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_middleStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_rightStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_leftStartParent.name = "LeftStartParent";
		_middleStartParent.name = "MiddleStartParent";
		_rightStartParent.name = "RightStartParent";

		_leftStartMuddle = Instantiate( randomPrefabs [0], offset, Quaternion.identity, _leftStartParent.transform );
		_middleStartMuddle = Instantiate( randomPrefabs [1], offset, Quaternion.identity, _middleStartParent.transform );
		_rightStartMuddle = Instantiate( randomPrefabs [2], offset, Quaternion.identity, _rightStartParent.transform );

		// Zero scale hides each figure until ShowStartupCharAnimation or the Start*Animation
		// methods set its parent's scale to one.
		_leftStartParent.transform.localScale = Vector3.zero;
		_middleStartParent.transform.localScale = Vector3.zero;
		_rightStartParent.transform.localScale = Vector3.zero;

		_leftStartMuddle.name = "LeftStartMuddle";
		_middleStartMuddle.name = "MiddleStartMuddle";
		_rightStartMuddle.name = "RightStartMuddle";

		// Animate menu items in
		float delay = 0f;
		// The delay grows by 0.1 before each call, so the items start at 0.1, 0.2, 0.3 seconds and
		// so on. Afterwards delay equals 0.1 times the item count.
		foreach( RectTransform txfm in menuItems ) {
			StartCoroutine( _FloatTransformIn( txfm, delay += 0.1f ) );
		}

		// Both calls fire as the last menu item starts to float.
		Invoke("ShowStartupCharAnimation", delay);
		Invoke("ShowSoundButton", delay);
	}

	void ShowSoundButton() {
		MenuHandler.ShowSoundButton ();
	}

	/// <summary>
	/// Raises the item 10 units per second until it reaches _initialMenuYPosition, so the 2-unit
	/// drop from Start takes 0.2 seconds. X and Z keep the values read before the wait.
	/// </summary>
	IEnumerator _FloatTransformIn( RectTransform txfrm, float delay ) {
		Vector3 posn = txfrm.position;

		yield return new WaitForSeconds( delay );

		while( txfrm.position.y < _initialMenuYPosition ) {
			posn.y += Time.deltaTime * 10;
			if( posn.y > _initialMenuYPosition ) {
				posn.y = _initialMenuYPosition;
			}
			txfrm.position = posn;
			yield return null;
		}
	}

	/// <summary>
	/// Does nothing when the index is already the active deck. Otherwise it saves the choice and
	/// reskins every deck and board card at once.
	/// </summary>
	public static void SetDeck( int deckIndex ) {
		if( GetDeckIndex( activeDeck ) != deckIndex ) {
			activeDeck = GetDeckEnum( deckIndex );

			PlayerPrefs.SetInt( "DeckSelection", deckIndex );
			PlayerPrefs.Save();
			UpdateDeckImages();
		}
	}

	/// <summary>
	/// Saved as the enum name, which Start reads back.
	/// </summary>
	public static void SetDifficulty( Difficulty newDifficulty ) {
		gameDifficulty = newDifficulty;
		PlayerPrefs.SetString( "DifficultySelection", newDifficulty.ToString() );
		PlayerPrefs.Save();
	}

	public static void SetMode( Mode newMode ) {
		gameMode = newMode;
		PlayerPrefs.SetString( "ModeSelection", newMode.ToString() );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// StartNewGame uses this as the number of distinct characters to deal, and CheckHand uses it
	/// as the number of matches that wins.
	/// </summary>
	public static void SetCharacterCount( int newCharCount ) {
		characterCount = newCharCount;
		PlayerPrefs.SetInt ("CharacterCountSelection", newCharCount);
		PlayerPrefs.Save();        
	}

	/// <summary>
	/// Maps 0 to 4 onto the Deck values. Any other index is logged as an error and falls back to
	/// BALLOONEERS.
	/// </summary>
	public static Deck GetDeckEnum( int forDeck ) {
		Deck retVal = Deck.BALLOONEERS;
		switch( forDeck ) {
			case 0:
				retVal = Deck.BALLOONEERS;
				break;
			case 1:
				retVal = Deck.BALLOON_AND_TOWER;
				break;
			case 2:
				retVal = Deck.PATCH_HOUSE;
				break;
			case 3:
				retVal = Deck.PATCH_SHIP;
				break;
			case 4:
				retVal = Deck.BUCKLE_CROWS_NEST;
				break;
			default:
				Debug.LogError( "Deck index out of range: " + forDeck );
				retVal = Deck.BALLOONEERS;
				break;
		}

		return retVal;
	}

	/// <summary>
	/// Inverse of GetDeckEnum. Each Deck value maps back to the index GetDeckEnum turns into it.
	/// </summary>
	public static int GetDeckIndex( Deck deck ) {
		int retVal = 0;
		switch( deck ) {
			case Deck.BALLOONEERS:
				retVal = 0;
				break;
			case Deck.BALLOON_AND_TOWER:
				retVal = 1;
				break;
			case Deck.PATCH_HOUSE:
				retVal = 2;
				break;
			case Deck.PATCH_SHIP:
				retVal = 3;
				break;
			case Deck.BUCKLE_CROWS_NEST:
				retVal = 4;
				break;
		}
		
		return retVal;
	}

	/// <summary>
	/// Uses the Dictionary indexer, so a name with no prefab throws KeyNotFoundException.
	/// </summary>
	public static GameObject GetCharPrefab( Name charName ) {
		return _instance._charPrefabMapping[ charName ];
	}

	/// <summary>
	/// Builds the sprite name from the prefix and section. Example: CRI with MIDDLE gives
	/// "tex_cri_mid". A missing sprite throws KeyNotFoundException.
	/// </summary>
	public static Sprite GetSprite( Name charName, Section section ) {
		string texName = _instance._characters[ charName ].texturePrefix;
		switch( section ) {
			case Section.TOP:
				texName += "top";
				break;
			case Section.MIDDLE:
				texName += "mid";
				break;
			case Section.BOTTOM:
				texName += "bot";
				break;
		}
		return _instance._spriteNameMapping[ texName ];
	}

	/// <summary>
	/// Reveals and starts only the left figure. The middle and right figures have their own public
	/// starters.
	/// </summary>
	private void ShowStartupCharAnimation() {
		_leftStartParent.transform.localScale = Vector3.one;
		// "Card Side From Middle" is -1 for left, 0 for middle and 1 for right, as the three
		// starter methods set it.
		_leftStartMuddle.GetComponent<Animator>().SetInteger("Card Side From Middle", -1);
		_leftStartMuddle.GetComponent<Animator>().SetTrigger("Startup Animation");
	}

	public static void StartRightAnimation() {
		_rightStartParent.transform.localScale = Vector3.one;
		_rightStartMuddle.GetComponent<Animator>().SetInteger("Card Side From Middle", 1);
		_rightStartMuddle.GetComponent<Animator>().SetTrigger("Startup Animation");
	}

	public static void StartCenterAnimation() {
		_middleStartParent.transform.localScale = Vector3.one;
		_middleStartMuddle.GetComponent<Animator>().SetInteger("Card Side From Middle", 0);
		_middleStartMuddle.GetComponent<Animator>().SetTrigger("Startup Animation");
	}

	/// <summary>
	/// Finds each figure's Body/Top and Body/Middle/BottomAttachPoint/Bottom parts, so every figure
	/// prefab must have that hierarchy. It moves each part under a new animator parent and plays
	/// nine swirl clips, three per figure.
	/// </summary>
	public static void DismemberMuddles() {
		Transform bodyTxfm;
		bodyTxfm = _leftStartMuddle.transform.Find( "Body" );
		leftTop = bodyTxfm.Find ("Top").gameObject;
		leftBot = bodyTxfm.Find ("Middle").Find ("BottomAttachPoint").Find ("Bottom").gameObject;

		bodyTxfm = _middleStartMuddle.transform.Find( "Body" );
		middleTop = bodyTxfm.Find ("Top").gameObject;
		middleBot = bodyTxfm.Find ("Middle").Find ("BottomAttachPoint").Find ("Bottom").gameObject;

		bodyTxfm = _rightStartMuddle.transform.Find( "Body" );
		rightTop = bodyTxfm.Find ("Top").gameObject;
		rightBot = bodyTxfm.Find ("Middle").Find ("BottomAttachPoint").Find ("Bottom").gameObject;

		// Each part parent sits at the part's current parent position minus muddleAnimationOffset.
		_leftTopPar = Instantiate(_instance.animatorParentPrefab, leftTop.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);
		_leftBotPar = Instantiate(_instance.animatorParentPrefab, leftBot.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);
		_middleTopPar = Instantiate(_instance.animatorParentPrefab, middleTop.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);
		_middleBotPar = Instantiate(_instance.animatorParentPrefab, middleBot.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);
		_rightTopPar = Instantiate(_instance.animatorParentPrefab, rightTop.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);
		_rightBotPar = Instantiate(_instance.animatorParentPrefab, rightBot.transform.parent.position - _instance.muddleAnimationOffset, Quaternion.identity);

		_leftTopPar.name = "LeftTopParent";
		_leftBotPar.name = "LeftBotParent";
		_middleTopPar.name = "MiddleTopParent";
		_middleBotPar.name = "MiddleBotParent";
		_rightTopPar.name = "RightTopParent";
		_rightBotPar.name = "RightBotParent";

		// Position the left mid at the same position it was before	
		_leftStartParent.transform.position = _instance.muddleAnimationOffset;
		_middleStartParent.transform.position = _instance.muddleAnimationOffset;
		_rightStartParent.transform.position = _instance.muddleAnimationOffset;

		// Setting Transform.parent keeps the part's world position. Its scale is then reset to one
		// under the new parent.
		leftTop.transform.parent = _leftTopPar.transform;
		leftTop.transform.localScale = Vector3.one;
		leftBot.transform.parent = _leftBotPar.transform;
		leftBot.transform.localScale = Vector3.one;
		middleTop.transform.parent = _middleTopPar.transform;
		middleTop.transform.localScale = Vector3.one;
		middleBot.transform.parent = _middleBotPar.transform;
		middleBot.transform.localScale = Vector3.one;
		rightTop.transform.parent = _rightTopPar.transform;
		rightTop.transform.localScale = Vector3.one;
		rightBot.transform.parent = _rightBotPar.transform;
		rightBot.transform.localScale = Vector3.one;

		// Top and bottom swirls play on the new part parents. Middle swirls play on the figures
		// themselves, which still hold their middle section.
		_leftTopPar.GetComponent<Animator>().Play("Left Top Swirl");
		_middleTopPar.GetComponent<Animator>().Play("Middle Top Swirl");
		_rightTopPar.GetComponent<Animator>().Play("Right Top Swirl");
		_leftStartMuddle.GetComponent<Animator>().Play("Left Mid Swirl");
		_middleStartMuddle.GetComponent<Animator>().Play("Middle Mid Swirl");
		_rightStartMuddle.GetComponent<Animator>().Play("Right Mid Swirl");
		_leftBotPar.GetComponent<Animator>().Play("Left Bottom Swirl");
		_middleBotPar.GetComponent<Animator>().Play("Middle Bottom Swirl");
		_rightBotPar.GetComponent<Animator>().Play("Right Bottom Swirl");
	}

	/// <summary>
	/// Moves the parts onto other figures: right top and left bottom go to the middle figure,
	/// middle top and right bottom go to the left figure, and left top and middle bottom go to the
	/// right figure. This expects DismemberMuddles to have run first.
	/// </summary>
	public static void OnStartupAnimationComplete() {
		rightTop.transform.parent = _middleStartMuddle.transform.Find( "Body" );
		leftBot.transform.parent = _middleStartMuddle.transform.Find("Body").Find("Middle").Find("BottomAttachPoint");

		middleTop.transform.parent = _leftStartMuddle.transform.Find( "Body" );
		rightBot.transform.parent = _leftStartMuddle.transform.Find( "Body" ).Find( "Middle" ).Find( "BottomAttachPoint" );

		leftTop.transform.parent = _rightStartMuddle.transform.Find( "Body" );
		middleBot.transform.parent = _rightStartMuddle.transform.Find( "Body" ).Find( "Middle" ).Find( "BottomAttachPoint" );

		// Zero local position snaps each part onto its new attach point.
		rightTop.transform.localPosition = Vector3.zero;
		leftBot.transform.localPosition = Vector3.zero;
		middleTop.transform.localPosition = Vector3.zero;
		leftTop.transform.localPosition = Vector3.zero;
		rightBot.transform.localPosition = Vector3.zero;
		middleBot.transform.localPosition = Vector3.zero;

		// Menu mode keeps cycling: a new set of figures is created 2.5 seconds after each swap
		// finishes.
		if( _instance._continuousMixEnabled ) {
			_instance.Invoke( "_DelayedRemixMuddles", 2.5f );
		}
	}

	/// <summary>
	/// Moves the startup level to the origin, stops its motion, and hands control to LevelManager
	/// to begin a level.
	/// </summary>
	public static void MoveStartupLevelOut() {
		_instance.startupLevelMover.transform.position = Vector3.zero;
		StartupAnimations.CancelMotion();
		LevelManager.StartNewLevel();
	}

	/// <summary>
	/// Restores the position saved in Start and shows the start menu again.
	/// </summary>
	public static void MoveStartupLevelIn() {
		_instance.startupLevelMover.transform.position = _instance._startingMoverPosition;
		MenuHandler.SwitchToStartMenu();
	}

	/// <summary>
	/// Resets the board and menu figures, picks characterCount distinct characters, creates a top,
	/// middle and bottom card for each, shuffles them, and deals them in a grid with one column per
	/// character and three rows.
	/// </summary>
	public static void StartNewGame() {
		ClearBoard();

		MenuHandler.UpdateAtGameStart();

		// Cancels every pending Invoke on this component, including a queued _DelayedRemixMuddles,
		// before the menu figures are destroyed.
		_instance.CancelInvoke();

		// Remove start muddles
		DestroyMixingMuddles();
		// Resets the win counter that CheckHand compares with characterCount.
		_matches = 0;

		_instance._gameInProgress = true;

		MasterAudio.ChangePlaylistByName ("LevelMusic", true);

		// Create the playing cards
		Sprite deckSprite = UpdateDeckImages();

		// Get our characters
		List<int> indexPool = new List<int> ();
		// characterCount must not exceed charPrefabs.Length, since each pick removes a prefab from
		// the pool.
		for (int i = 0; i < _instance.charPrefabs.Length; ++i) {
			indexPool.Add (i);
		}

		List<int> charIndices = new List<int> ();
		for (int i = 0; i < characterCount; ++i) {
			int prefabIndex = indexPool [UnityEngine.Random.Range (0, indexPool.Count)];
			charIndices.Add (prefabIndex);
			indexPool.Remove (prefabIndex);
		}

		List<GameObject> activeCards = new List<GameObject> ();
		foreach (int prefabIndex in charIndices) {
			// Each card is moved to newCardCreatePoint right after it is created, so every card
			// starts the deal from the same spot, whatever position it was created at.
			GameObject playingCard = Instantiate ( _instance.playingCard, Vector3.zero, Quaternion.identity, _instance.boardCardContainer.transform );
			playingCard.transform.position = _instance.newCardCreatePoint.transform.position;
			playingCard.GetComponent<Image> ().sprite = deckSprite;

			Card cardComponent = playingCard.GetComponent<Card> ();
			Name name = _instance.charPrefabs [prefabIndex].GetComponent<Character>().characterName;
			cardComponent.ConfigureCard (name, Section.TOP);
			activeCards.Add (playingCard);

			playingCard = Instantiate ( _instance.playingCard, _instance.dealerDeck.transform.position, Quaternion.identity, _instance.boardCardContainer.transform );
			playingCard.GetComponent<Image> ().sprite = deckSprite;
			playingCard.transform.position = _instance.newCardCreatePoint.transform.position;
			cardComponent = playingCard.GetComponent<Card> ();
			cardComponent.ConfigureCard (name, Section.MIDDLE);
			activeCards.Add (playingCard);

			playingCard = Instantiate ( _instance.playingCard, _instance.dealerDeck.transform.position, Quaternion.identity, _instance.boardCardContainer.transform );
			playingCard.GetComponent<Image> ().sprite = deckSprite;
			playingCard.transform.position = _instance.newCardCreatePoint.transform.position;
			cardComponent = playingCard.GetComponent<Card> ();
			cardComponent.ConfigureCard (name, Section.BOTTOM);
			activeCards.Add (playingCard);
		}

		// Randomise them
		List<GameObject> randCards = new List<GameObject> ();
		// Draws a random remaining card until none are left, so each card appears exactly once in
		// randCards.
		while (activeCards.Count > 0) {
			int randIndex = UnityEngine.Random.Range (0, activeCards.Count);
			randCards.Add (activeCards [randIndex]);
			activeCards.RemoveAt (randIndex);
		}

		float deckWidth = _instance.deckBoard.GetComponent<RectTransform> ().rect.width;
		float deckHeight = _instance.deckBoard.GetComponent<RectTransform> ().rect.height;
		float deckSpriteAspect = _instance.deckBoard.GetComponent<Image> ().sprite.texture.width / _instance.deckBoard.GetComponent<Image> ().sprite.texture.height;

		float deckSpriteHeight = deckHeight * deckSpriteAspect;
		float newDeckSpriteWidth = deckWidth / deckSpriteAspect;

		// Example: a board 1000 wide and 600 tall with 5 characters gives xDist 200 and yDist 200.
		float xDist = _instance.deckBoard.GetComponent<RectTransform> ().rect.width / characterCount;
		float yDist = _instance.deckBoard.GetComponent<RectTransform> ().rect.size.y/3;

		// Now deal them out
		_instance.StartCoroutine (_instance.DealCards (randCards, xDist, yDist));
	}

	void DealCardsToBoard() {

	}

	/// <summary>
	/// Picks the back sprite for the active deck and applies it to every Image under the dealer
	/// deck and the board container. It returns that sprite so new cards can use it.
	/// </summary>
	static Sprite UpdateDeckImages() {
		Sprite sprite = null;
		switch( activeDeck ) {
			case Deck.BALLOONEERS:
				sprite = _instance.ballooneersSprite;
				break;
			case Deck.BALLOON_AND_TOWER:
				sprite = _instance.balloonTowerSprite;
				break;
			case Deck.PATCH_HOUSE:
				sprite = _instance.patchHouseSprite;
				break;
			case Deck.PATCH_SHIP:
				sprite = _instance.patchShipSprite;
				break;
			case Deck.BUCKLE_CROWS_NEST:
				sprite = _instance.buckleCrowsNestSprite;
				break;
		}

		Image[] deckCards = _instance.dealerDeck.GetComponentsInChildren<Image>();
		foreach( Image img in deckCards ) {
			img.sprite = sprite;
		}

		deckCards = _instance.boardCardContainer.GetComponentsInChildren<Image>();
		foreach( Image img in deckCards ) {
			img.sprite = sprite;
		}

		return sprite;
	}

	/// <summary>
	/// Sends each card to its slot, one every 2 / cards.Count seconds, so the whole deal takes
	/// about 2 seconds. When all are sent, it fades the deck and sets up the score for the mode.
	/// </summary>
	IEnumerator DealCards( List<GameObject> cards, float xDist, float yDist ) {
		MasterAudio.PlaySoundAndForget(dealCardSound);

		float tmDiff = 2f / cards.Count;
		int curIndx = 0;
		// Columns start a quarter column in and rows start half a row down. Example: xDist 200
		// gives x positions 50, 250, 450, 650 and 850.
		float curX = xDist / 4f;
		float curY = -yDist/2;

		foreach( GameObject card in cards ) {
			yield return new WaitForSeconds (tmDiff);
			iTween.MoveTo (card, iTween.Hash ("position", new Vector3 (curX, curY, 0f), "time", 1f, "isLocal", true));
			curX += xDist;
			++curIndx;
			// After characterCount cards the next card starts a new row one yDist lower.
			if (curIndx >= characterCount) {
				curX = xDist / 4f;
				curY -= yDist;
				curIndx = 0;
			}
		}

		//finish
		LevelManager.FadeDeckOut();
		// Only KEEP_SCORE shows the score. TIMED leaves it hidden at zero.
		if (gameMode == Mode.KEEP_SCORE) {
			scoreText.transform.parent.gameObject.SetActive (true);
			scoreText.text = startingScore.ToString ();
			_currentScore = startingScore;
			_targetScore = startingScore;
		}
		else {
			_currentScore = 0;
			_targetScore = 0;
		}
	}
	
	/// <summary>
	/// Ignored in any mode other than KEEP_SCORE and for zero amounts, so a queued 0 from
	/// SelectCard shows no floater.
	/// </summary>
	public static void AddScore( int amount, Transform parent, Vector3 posn, float delay, GameObject prefab ) {
		if( gameMode != Mode.KEEP_SCORE ) {
			return;
		}
		
		if( amount != 0 ) {
			_instance.StartCoroutine( _instance._AnimateScore( amount, parent, posn, delay, prefab ) );
		}
	}
	
	/// <summary>
	/// After the delay, the amount is added to _targetScore and Update rolls the shown number
	/// toward it. A floater spawns at posn under parent.
	/// </summary>
	IEnumerator _AnimateScore( int amount, Transform parent, Vector3 posn, float delay, GameObject prefab ) {
		yield return new WaitForSeconds( delay );
		
		_targetScore += amount;
		GameObject scoreFloater = Instantiate( prefab, parent );
		scoreFloater.transform.position = posn;
		
		// The prefab decides the floater type: a ScoreFloater if it has that component, otherwise
		// a BonusScoreFloater is expected.
		if( prefab.GetComponent<ScoreFloater>() ) {
			scoreFloater.GetComponent<ScoreFloater>().StartFloating( amount );
		}
		else {
			scoreFloater.GetComponent<BonusScoreFloater>().StartFloating( amount );
		}
	}

	/// <summary>
	/// Handles a card being picked or unpicked. A pick plays a sound by pick order, scores the card
	/// against earlier picks, moves it to the next frame and queues its score. The third pick
	/// starts CheckHand.
	/// </summary>
	public static void SelectCard( bool selected, Name character, Section section, Card cardInstance ) {
		// With three picks held, CheckHand owns the hand, so every call is ignored until it clears
		// the list.
		if( _instance._selectedChars.Count >= 3 ) {
			return;
		}

		if( !selected ) {
			// Find the card and remove it
			CharSelection currentSelection = null;
			// Matches on the Card instance, so unpicking a card not in the list changes nothing.
			foreach( CharSelection selection in _instance._selectedChars ) {
				if( selection.cardInstance == cardInstance ) {
					currentSelection = selection;
					break;
				}
			}

			if( currentSelection != null ) {
				_instance._selectedChars.Remove( currentSelection );
			}
		}
		else {
			// Uses the count before the new pick is added, so the first pick plays
			// card1SelectSound.
			switch (_instance._selectedChars.Count) {
			case 0:
				MasterAudio.PlaySound (_instance.card1SelectSound);
				break;
			case 1:
				MasterAudio.PlaySound (_instance.card2SelectSound);
        			break;
			case 2:
				MasterAudio.PlaySound (_instance.card3SelectSound);
				break;
			}

			CharSelection newSelect = new CharSelection ();
			newSelect.name = character;
			newSelect.section = section;
			if (newSelect.cardInstance != null) {
				newSelect.cardInstance.StopAllCoroutines ();
			}
			newSelect.cardInstance = cardInstance;
			_instance._selectedChars.Add (newSelect);

			int scoreAmount = 0;
			Vector3 moveToPosn = Vector3.zero;
			// First pick scores 50 only if it is a TOP. Second pick scores 50 for the same
			// character as the first and 50 for a different section; a repeated section overrides
			// both with -50. Example: BRI TOP then BRI MIDDLE scores 100, but BRI TOP then BRI TOP
			// scores -50.
			switch (_instance._selectedChars.Count) {
			case 1:
				moveToPosn = _instance.frameCard1.transform.position;
				if (section == Section.TOP) {
					scoreAmount = 50;
					MasterAudio.PlaySound (_instance.plus50Sound);
				}
				break;
			case 2:
				moveToPosn = _instance.frameCard2.transform.position;
				if (character == _instance._selectedChars [0].name) {
					MasterAudio.PlaySound (_instance.plus50Sound);
					scoreAmount += 50;
				}

				// The earlier check only plays the +50 sound when the names match, so this avoids
				// playing it twice for the same pick.
				if (section != _instance._selectedChars [0].section) {
					if (scoreAmount != 50) {
						MasterAudio.PlaySound (_instance.plus50Sound);
					}
                    scoreAmount += 50;
				}
				else {
					scoreAmount = -50;
					MasterAudio.PlaySound (_instance.minus50Sound);
				}
				break;
			case 3:
				moveToPosn = _instance.frameCard3.transform.position;

				// The third pick needs all three sections different, or it scores -50. Otherwise
				// it scores 50, plus 50 per earlier pick of the same character, plus 150 if picked
				// in the order TOP, MIDDLE, BOTTOM. Example: BRI TOP, BRI MIDDLE, BRI BOTTOM
				// scores 300.
				if (_instance._selectedChars [0].section != _instance._selectedChars [1].section) {
					if (section != _instance._selectedChars [0].section && section != _instance._selectedChars [1].section) {
						MasterAudio.PlaySound (_instance.plus50Sound);
						scoreAmount = 50;
						if (character == _instance._selectedChars [1].name) {
							scoreAmount += 50;
						}
						if (character == _instance._selectedChars [0].name) {
							scoreAmount += 50;
						}
						if (_instance._selectedChars [0].section == Section.TOP && _instance._selectedChars [1].section == Section.MIDDLE && section == Section.BOTTOM) {
							scoreAmount += 150;
						}

					}
					else {
						MasterAudio.PlaySound (_instance.minus50Sound);
						scoreAmount = -50;
					} 
				}
				else {
					MasterAudio.PlaySound (_instance.minus50Sound);
					scoreAmount = -50;
				}
				break;
			}

			// When the hand has a middle card, the first bottom card's sprite is raised by the
			// height of that middle character, so the parts line up in the frames.
			foreach( CharSelection cs in _instance._selectedChars ) {
				if( cs.section == Section.MIDDLE ) {
					foreach( CharSelection botSection in _instance._selectedChars ) {
						if( botSection.section == Section.BOTTOM ) {
							// Offset this by the middle character
							botSection.cardInstance.botSprite.transform.localPosition = _instance.GetOffsetFromMidChar( cs.name );
							break;
						}
					}
				}
			}

			cardInstance.MoveToFrame( moveToPosn );
			
			// Every pick's score floats from frameCard1 after 0.75 seconds, whichever frame the
			// card went to.
			_instance._scoreQueue.Add( new ScoreContainer( scoreAmount, cardInstance.transform.parent, _instance.frameCard1.transform.position, 0.75f, _instance.scorePrefab ) );
		}

		// Runs for the third pick only, since deselecting or the early return leave fewer than
		// three.
		if( _instance._selectedChars.Count == 3 ) {
			_instance.StartCoroutine( _instance.CheckHand( cardInstance ) );
		}
	}

	/// <summary>
	/// Only Y is set, and it is the lift GetOffsetFromMidChar gives a bottom card under that middle
	/// character. Any other name gives zero.
	/// </summary>
	Vector3 GetOffsetFromMidChar( Name midChar ) {
		Vector3 retVal = Vector3.zero;
		switch( midChar ) {
			case Name.BRI:
				retVal.y = 2.78f;
				break;
			case Name.CRI:
				retVal.y = 4.16f;
				break;
			case Name.GRU:
				retVal.y = 4f;
				break;
			case Name.JAP:
				retVal.y = 2.22f;
				break;
			case Name.LEA:
				retVal.y = 5.93f;
				break;
			case Name.PAT:
				retVal.y = 7.37f;
				break;
			case Name.REA:
				retVal.y = 3f;
				break;
			case Name.SKY:
				retVal.y = 4f;
				break;
			case Name.SLI:
				retVal.y = 4.57f;
				break;
		}

		return retVal;
	}

	/// <summary>
	/// Half a second after the third pick, checks whether the hand is a match for the current
	/// difficulty. A match is moved into place, scored and flown to the pile; anything else is sent
	/// back. It then clears the picks and checks for a win.
	/// </summary>
	IEnumerator CheckHand( Card lastCard ) {
		yield return new WaitForSeconds (0.5f);
		bool matched = false;
		int score = 0;
		bool bonus150 = false;
		bool bonus250 = false;

		// EASY only needs one TOP, one MIDDLE and one BOTTOM, with three sections all different.
		// That earns 150, or 250 when all three cards are the same character.
		if( gameDifficulty == Difficulty.EASY &&
		    _selectedChars[0].section != _selectedChars[1].section &&
		    _selectedChars[0].section != _selectedChars[2].section &&
		    _selectedChars[1].section != _selectedChars[2].section ) {
			matched = true;
			score += 150;
			bonus150 = true;
			if( _selectedChars[ 0 ].name == _selectedChars[ 1 ].name && _selectedChars[ 0 ].name == _selectedChars[ 2 ].name ) {
				score += 100;
				bonus250 = true;
			}
		}
		else if( gameDifficulty == Difficulty.CHALLENGE &&
		         _selectedChars[0].name == _selectedChars[1].name &&
		         _selectedChars[0].name == _selectedChars[2].name &&
		         _selectedChars[0].section != _selectedChars[1].section &&
		         _selectedChars[0].section != _selectedChars[2].section &&
		         _selectedChars[1].section != _selectedChars[2].section ) {
			// CHALLENGE needs the same character in all three different sections and always scores
			// 250.
			matched = true;
			score += 250;
			bonus250 = true;
		}

		if (matched) {
			// Static so ClearBoard can stop and destroy the group if a new game starts mid-flight.
			completedMatchCard = new GameObject ();

			// Move the top card to Top, mid to Mid and bot to Bot
			if (_selectedChars [0].section == Section.MIDDLE) {
				// Sorts the cards into the frames: frame 1 for TOP, 2 for MIDDLE, 3 for BOTTOM.
				// Cards already in the right frame are left alone.
				_selectedChars [0].cardInstance.MoveToFrame (_instance.frameCard2.transform.position);
			}
			if (_selectedChars [0].section == Section.BOTTOM) {
				_selectedChars [0].cardInstance.MoveToFrame (_instance.frameCard3.transform.position);
			}

			if (_selectedChars [1].section == Section.TOP) {
				_selectedChars [1].cardInstance.MoveToFrame (_instance.frameCard1.transform.position);
			}
			if (_selectedChars [1].section == Section.BOTTOM) {
				_selectedChars [1].cardInstance.MoveToFrame (_instance.frameCard3.transform.position);
			}

			if (_selectedChars [2].section == Section.TOP) {
				_selectedChars [2].cardInstance.MoveToFrame (_instance.frameCard1.transform.position);
			}
			if (_selectedChars [2].section == Section.MIDDLE) {
				_selectedChars [2].cardInstance.MoveToFrame (_instance.frameCard2.transform.position);
			}

			// Bonus score uses the bonus floater prefab with no extra delay. It still waits its
			// turn in the one-per-second queue.
			_instance._scoreQueue.Add( new ScoreContainer( score, lastCard.transform.parent, frameCard1.transform.position, 0f, _instance.bonusScorePrefab ) );

			if( bonus250 ) {
				MasterAudio.PlaySound (bonus250Sound);
			}
			else if( bonus150 ) {
				MasterAudio.PlaySound (bonus150Sound);
			}

			// Gives the cards time to settle in their frames before they are grouped.
			yield return new WaitForSeconds( 1f );

			// Combine all in completedMatchCard
			foreach( CharSelection chSel in _selectedChars ) {
				// The group is centred on the middle card, so scaling and moving it keeps the
				// figure centred.
				if( chSel.section == Section.MIDDLE ) {
					completedMatchCard.transform.position = chSel.cardInstance.gameObject.transform.position;
				}
			}

			// Parents the three cards to the group so they move and scale together.
			_selectedChars [0].cardInstance.gameObject.transform.parent = completedMatchCard.transform;
			_selectedChars [1].cardInstance.gameObject.transform.parent = completedMatchCard.transform;
			_selectedChars [2].cardInstance.gameObject.transform.parent = completedMatchCard.transform;

			// Target uses the camera's X with Y 2 and Z 10. The group doubles in size over 1
			// second.
			Vector3 mid = Camera.main.transform.position;
			mid.z = 10f;
			mid.y = 2f;
			iTween.MoveTo( completedMatchCard, mid, 1f );
			iTween.ScaleTo( completedMatchCard, new Vector3( 2.0f, 2.0f, 1f ), 1f );

			yield return new WaitForSeconds( 0.5f );

			// Moves on after half of that 1-second tween. The pile takes the group, and the static
			// reference is cleared.
			completedMatchCard.transform.parent = completePile;
			GameObject completedCard = completedMatchCard;
			completedMatchCard = null;

			// Each set lands 1.5 units right of the previous one. Example: the third match lands
			// at pile X + 3.
			Vector3 bot = _instance.completePile.position;
			bot.x += this._pileXPos;
			this._pileXPos += 1.5f;

			iTween.MoveTo( completedCard, bot, 1f );
			iTween.ScaleTo( completedCard, new Vector3( 32f, 32f, 1f ), 1f );

			_matches++;
		}
		else {
			// A failed hand stays visible for 1 second, then the cards return 0.1 seconds apart in
			// pick order.
			yield return new WaitForSeconds( 1f );
			foreach( CharSelection cs in _selectedChars ) {
				yield return new WaitForSeconds (0.1f);
				cs.cardInstance.ReturnToOriginalPosition();
			}
		}

		// Clearing the picks lets SelectCard accept input again.
		_selectedChars.Clear ();

		// Check for win
		if( _matches == characterCount ) {
			// Builds per-setup PlayerPrefs keys. Example: EASY, KEEP_SCORE and 5 characters give
			// "EASYKEEP_SCORE5Complete" and "EASYKEEP_SCORE5Score".
			string difficulty = gameDifficulty.ToString ();
			string modeCompleteTarget = difficulty + gameMode.ToString () + System.Convert.ToString (characterCount) + "Complete";
			string modeScoreTarget = difficulty + gameMode.ToString () + System.Convert.ToString (characterCount) + "Score";

			int completeGameCount = PlayerPrefs.GetInt(modeCompleteTarget, 0);
			PlayerPrefs.SetInt(modeCompleteTarget, completeGameCount + 1);

			// Check for high score too!
			int highScore = PlayerPrefs.GetInt(modeScoreTarget, 0);
			// Uses the target score, so points still rolling on screen are counted. The best is
			// stored only when beaten.
			if (_targetScore > highScore) {
				PlayerPrefs.SetInt (modeScoreTarget, _targetScore);
			}

			PlayerPrefs.Save ();
			
			LevelManager.EndLevel();

			MasterAudio.ChangePlaylistByName ("GameEndMusic", true);
		}
	}

	/// <summary>
	/// Stops coroutines and cancels invokes on every MonoBehaviour on obj and its active children.
	/// A null object is skipped.
	/// </summary>
	private static void StopAllWork(GameObject obj) {
		if (obj == null) {
			return;
		}
		MonoBehaviour[] scripts = obj.GetComponentsInChildren<MonoBehaviour> ();
		foreach (MonoBehaviour comp in scripts) {
			comp.StopAllCoroutines ();
			comp.CancelInvoke ();
		}
	}

	/// <summary>
	/// Stops all tweens and this component's coroutines and invokes, then destroys every card in
	/// flight, in the pile, on the board and in the three frames. It finally hides and resets the
	/// score display and clears the picks.
	/// </summary>
	public static void ClearBoard() {
		iTween.Stop ();
		// This stops any running CheckHand, DealCards or _AnimateScore, so none of them touch
		// cards destroyed below.
		StopAllWork (_instance.gameObject);
		StopAllWork (completedMatchCard);

		DestroyImmediate( completedMatchCard );

        // Each pass detaches and destroys child 0, so childCount falls by one and the loop ends
        // once the pile is empty. The loops below work the same way.
        while( _instance.completePile.childCount > 0 ) {
			GameObject child = _instance.completePile.GetChild(0).gameObject;
			child.transform.parent = null;
			StopAllWork(child);
			DestroyImmediate (child);
		}

		while (_instance.boardCardContainer.transform.childCount > 0) {
			GameObject child = _instance.boardCardContainer.transform.GetChild (0).gameObject;
			child.transform.parent = null;
			StopAllWork(child);
			DestroyImmediate (child);
		}

		while (_instance.frameCard1.childCount > 0) {
			GameObject child = _instance.frameCard1.GetChild (0).gameObject;
			child.transform.parent = null;
			StopAllWork (child);
			DestroyImmediate (child);
		}

		while (_instance.frameCard2.childCount > 0) {
			GameObject child = _instance.frameCard2.GetChild (0).gameObject;
			child.transform.parent = null;
			StopAllWork (child);
			DestroyImmediate (child);
		}

		while (_instance.frameCard3.childCount > 0) {
			GameObject child = _instance.frameCard3.GetChild (0).gameObject;
			child.transform.parent = null;
			StopAllWork (child);
			DestroyImmediate (child);
		}

		_instance._pileXPos = 0.0f;

		_instance.scoreText.text = _instance.startingScore.ToString ();
		_instance.scoreText.transform.parent.gameObject.SetActive (false);

		_instance._selectedChars.Clear ();
	}

	/// <summary>
	/// Ends the game state, turns on continuous figure mixing, hides the level, starts new figures,
	/// brings the startup level back, and switches to startup music.
	/// </summary>
	public static void ReturnToMenu() {
		_instance._gameInProgress = false;

		_instance._continuousMixEnabled = true;
		
		_instance.levelCanvas.gameObject.SetActive (false);
		RemixMuddles();
		MoveStartupLevelIn();

		MasterAudio.ChangePlaylistByName ("StartupMusic", true);
	}

	/// <summary>
	/// Static entry point for other classes.
	/// </summary>
	public static void RemixMuddles() {
		_instance._RemixMuddles();
	}

	/// <summary>
	/// Checks the flag again because StopRemix may have turned it off during the 2.5-second wait.
	/// </summary>
	void _DelayedRemixMuddles() {
		if( _continuousMixEnabled ) {
			_RemixMuddles();
		}
	}

	/// <summary>
	/// Destroys the current figures and parts, picks three new distinct prefabs, creates hidden
	/// figures as in the title sequence, and reveals the left one at once.
	/// </summary>
	void _RemixMuddles() {
		_continuousMixEnabled = true;
		DestroyMixingMuddles ();

		List<int> indexPool = new List<int> ();
		for (int i = 0; i < charPrefabs.Length; ++i) {
			indexPool.Add (i);
		}
		
		randomPrefabs.Clear ();
		for (int i = 0; i < 3; ++i) {
			int prefabIndex = indexPool [UnityEngine.Random.Range (0, indexPool.Count)];
			randomPrefabs.Add (charPrefabs [prefabIndex]);
			indexPool.Remove (prefabIndex);
		}
		
		Vector3 offset = new Vector3 (1000, 1000, 0);
		_leftStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_middleStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_rightStartParent = Instantiate( emptyGameObjectPrefab, muddleAnimationOffset, Quaternion.identity );
		_leftStartParent.name = "LeftStartParent";
		_middleStartParent.name = "MiddleStartParent";
		_rightStartParent.name = "RightStartParent";
		
		_leftStartMuddle = Instantiate( randomPrefabs [0], offset, Quaternion.identity, _leftStartParent.transform );
		_middleStartMuddle = Instantiate( randomPrefabs [1], offset, Quaternion.identity, _middleStartParent.transform );
		_rightStartMuddle = Instantiate( randomPrefabs [2], offset, Quaternion.identity, _rightStartParent.transform );
		
		_leftStartParent.transform.localScale = Vector3.zero;
		_middleStartParent.transform.localScale = Vector3.zero;
		_rightStartParent.transform.localScale = Vector3.zero;

		ShowStartupCharAnimation();
	}

	/// <summary>
	/// Destroys all six part parents and the three start parents, which takes the figures and any
	/// parts attached to them. Nulling the fields clears the stale references.
	/// </summary>
	public static void DestroyMixingMuddles() {
		DestroyImmediate( _leftTopPar );
		DestroyImmediate( _leftBotPar );
		DestroyImmediate( _middleTopPar );
		DestroyImmediate( _middleBotPar );
		DestroyImmediate( _rightTopPar );
		DestroyImmediate( _rightBotPar );

		_leftTopPar = null;
		_leftBotPar = null;
		_middleTopPar = null;
		_middleBotPar = null;
		_rightTopPar = null;
		_rightBotPar = null;

		DestroyImmediate (_leftStartParent);
		DestroyImmediate (_middleStartParent);
		DestroyImmediate (_rightStartParent);

		_leftStartParent = null;
		_middleStartParent = null;
		_rightStartParent = null;
	}

	/// <summary>
	/// Only stops future remixes. A swap already playing still finishes.
	/// </summary>
	public static void StopRemix() {
		_instance._continuousMixEnabled = false;
	}

	public static bool IsRemixing() {
		return _instance._continuousMixEnabled;
	}
}
