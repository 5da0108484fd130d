/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StartBGSlider : MonoBehaviour {

    
}
