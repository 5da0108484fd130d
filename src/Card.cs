/*
 * A clickable card that shows one section (top, middle or bottom) of a character's sprite. A click
 * records the card's world position and reports the selection, name and section to GameManager.
 * GameManager can then call MoveToFrame to tween the card into a frame, or
 * ReturnToOriginalPosition to unselect it and tween it back. ConfigureCard must run before any
 * click so that the reported name and section are set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Card : MonoBehaviour, IPointerClickHandler {

	public SpriteRenderer topSprite;
    public SpriteRenderer midSprite;
    public SpriteRenderer botSprite;

	private bool _isSelected;
    private Vector3 _startPosition;
    private GameManager.Name _name;
    private GameManager.Section _section;
    /// <summary>
    /// While the card is selected, this factor is applied to x and y; z always stays 1.
    /// </summary>
    public float scaleUpValue = 1.0f;

    public void OnPointerClick (PointerEventData data)
	{
		_isSelected = true;
        // Saved before GameManager is notified, so the return trip ends where the card was
        // clicked; before any click it is Vector3.zero.
        _startPosition = transform.position;
        GameManager.SelectCard(_isSelected, _name, _section, this);
	}

    private void UpdateScale()
    {
        // Tweens over 0.2 s to scaleUpValue when selected, or back to 1 when not.
        iTween.ScaleTo(this.gameObject, iTween.Hash(
            "scale", new Vector3((_isSelected) ? scaleUpValue : 1f, (_isSelected) ? scaleUpValue : 1f, 1f),
                                                "time", 0.2f));
    }
	public void ReturnToOriginalPosition(){
		_isSelected = false;
        UpdateScale(); 
        // The move and the rotation back to zero take 1 s each, while the shrink finishes after
        // 0.2 s.
        iTween.MoveTo(gameObject, iTween.Hash("position", _startPosition, "time", 1.0f, "isLocal", false));
		iTween.RotateTo(gameObject, Vector3.zero, 1.0f);

    }
	public void MoveToFrame(Vector3 framePosn){
        // Leaves _isSelected as the click set it, so a clicked card keeps its enlarged scale
        // inside the frame.
        UpdateScale();     
        iTween.MoveTo(gameObject, iTween.Hash("position", framePosn, "time", 1.0f, "isLocal", false));
		iTween.RotateTo(gameObject, new Vector3(0,180,-90), 1.0f);

    }

    public void ConfigureCard(GameManager.Name charName, GameManager.Section section)
    {
        _section = section;
        _name = charName;
        Sprite spriteToSet = GameManager.GetSprite(charName, section);
        // Enables exactly one of the three renderers and gives it the sprite; a section value not
        // listed here leaves the renderers unchanged.
        switch (section)
        {
            case GameManager.Section.TOP:
                topSprite.enabled = true;
                midSprite.enabled = false;
                botSprite.enabled = false;
                topSprite.sprite = spriteToSet;
                break;
            case GameManager.Section.MIDDLE:
                topSprite.enabled = false;
                midSprite.enabled = true;
                botSprite.enabled = false;
                midSprite.sprite = spriteToSet;
                break;
            case GameManager.Section.BOTTOM:
                topSprite.enabled = false;
                midSprite.enabled = false;
                botSprite.enabled = true;
                botSprite.sprite = spriteToSet;
                break;
        }

        switch (charName)
        {
            case (GameManager.Name.BRI):
                break;
            case (GameManager.Name.CRI):
                break;
            case (GameManager.Name.GRU):
                break;
            case (GameManager.Name.JAP):
                break;
            case (GameManager.Name.LEA):
                break;
            case (GameManager.Name.PAT):
                break;
            case (GameManager.Name.REA):
                break;
            case (GameManager.Name.SKY):
                break;
            case (GameManager.Name.SLI):
                break;
            default:
                break;
        }
    }
}
