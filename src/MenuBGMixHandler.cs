using UnityEngine;
using UnityEngine.EventSystems;

public class MenuBGMixHandler : MonoBehaviour, IPointerClickHandler {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Needs an EventSystem and a raycaster. The pointer data is ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData data) {
        MenuHandler.MenuBGClicked();
    }
}
