/*
 * Tracks the pointer over the chat area. Entering sets AppManager.mouseBusy. Leaving clears
 * mouseBusy and AppManager.isTyping and selects this object in the EventSystem. That EventSystem
 * reference is fetched again on each active scene change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ChatEnterExitDetector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    EventSystem eventSystem;

    void Start() {
        eventSystem = EventSystem.current;

        SceneManager.activeSceneChanged += OnSceneChange;
    }

    void OnDestroy() {
        SceneManager.activeSceneChanged -= OnSceneChange;
    }

    void OnSceneChange(Scene a, Scene b) {
        eventSystem = EventSystem.current;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        AppManager.mouseBusy = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        eventSystem.SetSelectedGameObject(gameObject);
        AppManager.isTyping = false;
        AppManager.mouseBusy = false;
    }
}
