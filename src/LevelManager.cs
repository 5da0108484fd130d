/*
 * Controls the lifecycle of one level: Awake stores the scene's instance in a static field, so the
 * static methods can be called from anywhere, but only after Awake has run. StartNewLevel resets
 * the level state, fades the background in, shows or hides the timer by game mode, then calls
 * GameManager.StartNewGame. FadeDeckOut starts the clock, which Update then shows as m:ss.
 * EndLevel shows the game-over panel. MoveLevelOut shrinks that panel and fades the background
 * out, and GameManager.ReturnToMenu runs once that fade finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour {
    public float cardFadeInRate = 1.0f;
    public float backgroundFadeInRate = 0.5f;
    public GameObject levelMover;
    public GameObject dealerDeck;
    public Image backgroundImage;
    public Text gameOverText;
    public GameObject gameOverPanel;
    public Text timerText;
    public Canvas levelCanvas;
    /// <summary>
    /// Update reads this so that after EndLevel the final time stays on screen instead of being
    /// reset to "0:00".
    /// </summary>
    public static bool gameOver = false;
    static bool _gameStarted = false;
    static LevelManager _instance;
    Image[] _cardImages;
    static float _startTime;
    int _score;
    
	// Use this for initialization
	void Awake () {
        // If more than one instance exists, the last to wake wins, and every static method acts on
        // it.
        _instance = this;
	}

    void Start() {
        gameOverPanel.SetActive(false);
        gameOver = false;
    }
	
	// Update is called once per frame
	void Update () {
	    if(_gameStarted) {
            var t = Time.time - _startTime;
 
            // For example, t = 125.7 gives minutes = 2 and seconds = floor(5.7) = 5, shown as
            // "2:05".
            var minutes = Mathf.FloorToInt(t / 60);
            var seconds = Mathf.FloorToInt(t - minutes * 60);
            timerText.text = string.Format("{0:0}:{1:00}", minutes, seconds);
        }
        else if(!gameOver) {
            timerText.text = "0:00";
        }
	}

    /* Utility coroutines */
    IEnumerator fadeTextIn(Text text, float fadeRate, float delaySec) {
        float alpha = 0;
        Color color = text.color;
        color.a = 0;
        text.color = color;
        // A zero delay skips the wait, so the fade begins in the same frame.
        if(delaySec != 0) {
            yield return new WaitForSeconds(delaySec);
        }
        // Alpha rises by deltaTime × fadeRate each frame and is clamped at 1, so a rate of 1 takes
        // about one second.
        while(alpha < 1) {
            alpha += Time.deltaTime * fadeRate;
            if(alpha > 1) {
                alpha = 1;
            }
            color.a = alpha;
            text.color = color;
            yield return null;
        }
    }

    public static void StartNewLevel() {
        _instance._score = 1000;
        _instance.levelCanvas.gameObject.SetActive(true);
        gameOver = false;
        _gameStarted = false;
        _instance.gameOverPanel.SetActive(false);
        _instance.levelMover.transform.localPosition = Vector3.zero;
        _instance.StartCoroutine(_instance.fadeBackgroundIn());
        if(GameManager.GetActiveMode() == GameManager.Mode.TIMED) {
            _instance.StartCoroutine(_instance.fadeTextIn(_instance.timerText, 1.0f, 0));
        }
        else {
            // Other modes hide the timer with zero alpha rather than deactivating it, so Update
            // still writes to it unseen.
            Color col = _instance.timerText.color;
            col.a = 0;
            _instance.timerText.color = col;
        }
        GameManager.StartNewGame();
    }

    public static void EndLevel() {
        _instance.gameOverPanel.SetActive(true);
        gameOver = true;
        _gameStarted = false;
        // The iTween animation scales the panel to full size over 2 seconds.
        iTween.ScaleTo(_instance.gameOverPanel, Vector3.one, 2f);
    }

    public static void MoveLevelOut() {
        gameOver = false;
        // Shrinks x and y to zero and keeps z at 1.
        iTween.ScaleTo(_instance.gameOverPanel, new Vector3(0f, 0f, 1f), 0.5f);
        _instance.StartCoroutine(_instance.fadeBackgroundOut());
        GameManager.ClearBoard();
    }

    public static void StartTimer() {
        _startTime = Time.time;
    }

    public static void FadeDeckOut() {
        // Setting this flag makes Update start showing the time elapsed since this call.
        _gameStarted = true;
        _startTime = Time.time;
    }

    IEnumerator fadeBackgroundIn() {
        float a = 0;
        Color col = backgroundImage.color;
        while(a < 1f) {
            // At the default rate of 0.5, the fade takes about two seconds.
            a += (backgroundFadeInRate * Time.deltaTime);
            if(a > 1f) {
                a = 1f;
            }
            col.a = a;
            backgroundImage.color = col;
            yield return null;
        }
    }

    IEnumerator fadeBackgroundOut() {
        float a = 1f;
        // Starts from full opacity whatever the current alpha is, and uses the same rate as the
        // fade in.
        Color col = backgroundImage.color;
        
        while(a > 0f) {
            a -= (backgroundFadeInRate * Time.deltaTime);
            if(a < 0f) {
                a = 0f;
            }
            col.a = a;
            backgroundImage.color = col;
            yield return null;
        }
        /* Move back to menu */
        GameManager.ReturnToMenu();
    }

    IEnumerator fadeDeckIn() {
        float a = 0;
        while(a < 1.0f) {
            a += (cardFadeInRate * Time.deltaTime);
            if(a > 1.0f) {
                a = 1.0f;
            }
            // Every card image gets the same alpha in each frame, so they fade together.
            foreach(var i in _cardImages) {
                Color col = i.color;
                col.a = a;
                i.color = col;
            }
            yield return null;
        }
        /* Start the game! */
        GameManager.StartNewGame();
    }

    IEnumerator fadeDeckOut() {
        float a = 1.0f;
        while(a > 0f) {
            a -= (cardFadeInRate * Time.deltaTime);
            if(a < 0.0f) {
                a = 0.0f;
            }
            foreach(var i in _cardImages) {
                Color col = i.color;
                col.a = a;
                i.color = col;
            }
            yield return null;
        }
    }
}
