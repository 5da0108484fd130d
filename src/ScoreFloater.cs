/*
 * Shows a score change as text that drifts upward and fades out, then destroys its own object.
 * Nothing moves until StartFloating sets the text and colour and arms Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreFloater : MonoBehaviour {
	private Vector3 position;
    private Color color;
    private Text uiText;
    private bool _floating;
    private float floatRate = 0.75f;
    private float fadeRate = 0.25f;

    void Start() {
        
    }

    /// <summary>
    /// Colour is green for zero and above and red below zero; only a positive score gets a plus, so
    /// 5 shows +5, -3 shows -3 and 0 shows 0.
    /// </summary>
    public void StartFloating(int score) {
        position = transform.position;
        uiText = gameObject.GetComponentInChildren<Text>();
        color = uiText.color;
        color.a = 1f;
        uiText.color = color;
        if (score < 0) {
            color = Color.red;
        } else {
            color = Color.green;
        }
        uiText.text = (score > 0 ? "+" : string.Empty) + score.ToString();
        _floating = true;
    }

	// Update is called once per frame
	void Update () {
	    if (_floating) {
          // At 0.75 units and 0.25 alpha per second of scaled time, the text fades from 1 to 0 in
          // about 4 seconds and rises about 3 units before DieOff.
          position.y += Time.deltaTime * floatRate;
          transform.position = position;

          color.a -= Time.deltaTime * fadeRate;
          if (color.a < 0f) {
              color.a = 0f;
              DieOff();
          }

          uiText.color = color;
        }
	}

    private void DieOff() {
        Destroy(gameObject);
    }
}
