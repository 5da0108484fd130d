/*
 * A click on this object starts a new level, but only once LevelManager reports the game is over.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FullScreenButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData data)
    {
        if(LevelManager.gameOver)
        {
            LevelManager.StartNewLevel();
        }
    }
}
