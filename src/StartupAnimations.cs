/*
 * Fades in a startup text and background image, then slides the background left each frame until a
 * limit marker reaches the camera's right viewport edge. Start records the instance and hides the
 * quit text. It then starts coroutines that zero alpha, optionally wait, and raise alpha by rate
 * times frame time until it reaches 1. Update drifts the background while driftLeft is true.
 * CancelMotion clears that flag through the static instance, so Start must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class StartupAnimations : MonoBehaviour
{
    
    [Header("Transition Animations")]
    public Image startupBackground;
    public Image titleLogo;
    public Transform startupBackgroundMaxLimit;
    public bool fadeInOnStart = true;
    public float backgroundFadeRate = 1f;
    public float titleDelaySec = 2f; //Fade in delay
    public float titleFadeInRate = 1f;
    public bool driftLeft = true;
    public float backgroundDriftRate = 1f;

    [Header("Auto Animations")]
    public Text quitGameButtonText;
    
    private delegate void OnComplete();
    private float _startupImgWidth;
    
    /// <summary>
    /// Set by the most recent Start; CancelMotion reaches the drift flag through it.
    /// </summary>
    private static StartupAnimations _instance;

    private void Start()
    {
        _instance = this;
        
        _startupImgWidth = startupBackground.rectTransform.rect.width;
        
        quitGameButtonText.gameObject.SetActive(false);
        // fadeTextIn turns it back on at alpha 0 and fades it in after the delay.
        StartCoroutine(fadeTextIn(quitGameButtonText, titleFadeInRate, titleDelaySec));

        if (fadeInOnStart)
        {
            StartCoroutine(fadeImageIn(startupBackground,backgroundFadeRate,0));
        }
    }

    private void Update()
    {
        
        if (driftLeft)
        {
            //Calculate and stop at position of max limit
         
            Vector3 maxViewPort = Camera.main.ViewportToWorldPoint( new Vector3(1,1,0));
            // Drift continues while the marker is right of the viewport's right edge; once it
            // reaches that edge the flag is cleared and drift does not resume.
            if (startupBackgroundMaxLimit.position.x > maxViewPort.x)
            {
                // Scaled by frame time, so a rate of 1 moves one world unit left per second.
                startupBackground.rectTransform.Translate(new Vector3(-Time.deltaTime*backgroundDriftRate, 0,0));
            }
            else
            {
                driftLeft = false;
            }
        }

    }

    private IEnumerator fadeTextIn(Text text, float fadeRate, float delaySec, OnComplete onComplete=null){
  
		float alpha = 0;
		Color color = text.color;
		color.a = 0;
		text.color = color;
		
		text.gameObject.SetActive(true);

		// A zero delay skips the wait, so alpha starts rising on the coroutine's first frame.
		if (delaySec != 0f)
		{
			yield return new WaitForSeconds(delaySec);
		}

		while(alpha < 1){
			// Example: fadeRate 0.5 at 60 fps adds about 0.0083 per frame, reaching full opacity
			// in about two seconds; the clamp stops overshoot.
			alpha += Time.deltaTime * fadeRate;
			
			if (alpha > 1)
			{
				alpha = 1;
			}

			color.a = alpha;
			text.color = color;
			yield return null;
		}

		if (onComplete != null)
		{
			onComplete();
		}
	}
	
	private IEnumerator fadeImageIn(Image image, float fadeRate, float delaySec, OnComplete onComplete=null){
  
		float alpha = 0;
		Color color = image.color;
		color.a = 0;
		image.color = color;

		if (delaySec != 0f)
		{
			yield return new WaitForSeconds(delaySec);
		}

		while(alpha < 1){
			alpha += Time.deltaTime * fadeRate;
			
			
			if (alpha > 1)
			{
				alpha = 1;
			}

			color.a = alpha;
			image.color = color;
			yield return null;
		}

		if (onComplete != null)
		{
			onComplete();
		}
	}

	public static void CancelMotion()
	{
		_instance.driftLeft = false;
	}

}
