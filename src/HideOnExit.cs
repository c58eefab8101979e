/*
 * Deactivates the target object when the pointer leaves this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HideOnExit : MonoBehaviour, IPointerExitHandler
{
    public GameObject target;

    public void OnPointerExit(PointerEventData eventData)
    {
        target.SetActive(false);
    }
}
