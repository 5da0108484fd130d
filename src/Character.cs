/*
 * Holds a character's card renderers and its head, body and legs renderers. Start hides the card
 * foreground and background, and SetCardVisibility shows or hides both together. SetSprite fills
 * one body part with a sprite taken from GameManager. The private methods only forward to
 * GameManager's static animation and rebuild steps.
 */
using UnityEngine;

public class Character : MonoBehaviour {

    public GameManager.Name characterName;
	public SpriteRenderer cardForeground;
	public SpriteRenderer cardBackground;
    public SpriteRenderer headSprite;
    public SpriteRenderer bodySprite;
    public SpriteRenderer legsSprite;
    private bool _animComplete;
	private  bool _animComplete2;
	private Vector3 _endPosition;

    // Use this for initialization
    void Start ()
	{
		cardForeground.enabled = false;
		cardBackground.enabled = false;
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		if (_animComplete)
		{
            
        }
	}
	public void SetCardVisibility(bool visible)
	{
		cardForeground.enabled = visible;
		cardBackground.enabled = visible;
	}

    public void SetSprite(GameManager.Name charName, GameManager.Section section)
    {
        // Each section goes into its own renderer: top to head, middle to body, bottom to legs.
        SpriteRenderer part = section == GameManager.Section.TOP ? headSprite : section == GameManager.Section.MIDDLE ? bodySprite : legsSprite;
        part.sprite = GameManager.GetSprite(charName, section);


    }

    private void StartRightAnimation()
    {
        GameManager.StartRightAnimation();
    }
   
    private void StartCenterAnimation()
    {
        GameManager.StartCenterAnimation();
    }
    private void AnimationComplete()
    {

        GameManager.DismemberMuddles();
        
    }

    private void StartMuddlesRebuilt()
    {
        GameManager.OnStartupAnimationComplete();
    }
	  
}
