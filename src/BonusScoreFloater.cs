/*
 * Shows a floating "BONUS!" label with the signed score, red for negative and green otherwise.
 * StartFloating must run first: it finds the child Text and uses Invoke to schedule the particles
 * at 0.25 s and the fade at 0.5 s. Update then lowers alpha until the object destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusScoreFloater : MonoBehaviour {

	/// <summary>
	/// Starts as the default all-zero Color, so only the red or green channel is set and alpha
	/// stays 0 until _StartFading sets it to 1.
	/// </summary>
	private Color color;
	private Text uiText;
	private bool _fading;
	private int _score;
    private float floatRate = 0.75f;
    private float fadeRate = 0.35f;
    private float scaleRate = 1.0f;


    public void StartFloating(int score)
    {
        _score = score;
        uiText = gameObject.GetComponentInChildren<Text>();
		// A score of 0 gets no sign and is shown green, for example "BONUS!\n0"; -50 gives
		// "BONUS!\n-50" in red.
		uiText.text = "BONUS!\n" + (_score > 0 ? "+" : string.Empty) + _score.ToString();
        if (_score < 0)
            color.r = 1f;
        else
            color.g = 1f;
        uiText.color = color;
        Invoke("_ShowParticles", 0.25f);
        Invoke("_StartFading", 0.5f);
    }

    private void _ShowParticles()
    {
        GetComponentInChildren<ParticleSystem>().Play();
    }

    private void _StartFading()
    {
        color = uiText.color;
        color.a = 1.0f;
        uiText.color = color;
        _fading = true;
    }

    // Update is called once per frame
    void Update ()
    {
		if(_fading)
		{
			// With fadeRate 0.35, alpha falls from 1 to 0 in about 2.9 seconds, is clamped at 0,
			// and the object is destroyed.
			color.a -= Time.deltaTime * fadeRate;
			if (color.a <= 0f) {
				color.a = 0f;
				DieOff();
			}
			uiText.color = color;
		}
	}

	void DieOff(){
		Destroy(gameObject);
	}
}
