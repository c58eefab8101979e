/*
 * Tab and Shift+Tab move UI selection through an ordered list, wrapping at both ends and skipping
 * entries that are inactive in the hierarchy. The first entry is selected on start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class NavigationHandler : MonoBehaviour
{
    public List<GameObject> tabbables;
     EventSystem eventSystem;

    void Start()
    {
        eventSystem = EventSystem.current;
        if (tabbables.Count > 0)
        {
            eventSystem.SetSelectedGameObject(tabbables[0]);
        }     
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                SelectTabbable(false);
            }
        }

        if (Input.GetKeyDown(KeyCode.Tab) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            SelectTabbable(true);
        }
    }

    void SelectTabbable(bool next, GameObject from = null)
    {
        // A selection outside the list gives IndexOf -1, so Tab lands on index 0 and Shift+Tab on
        // -2, which wraps to the last entry.
        int nextOne = tabbables.IndexOf(from ?? eventSystem.currentSelectedGameObject) + (next?1:-1);
        if (nextOne >= tabbables.Count)
        {
            nextOne = 0;
        }
        if (nextOne < 0)
        {
            nextOne = tabbables.Count - 1;
        }
        if (tabbables[nextOne].activeInHierarchy)
        {
            eventSystem.SetSelectedGameObject(tabbables[nextOne]);
        }
        else
        {
            // The search continues from the skipped entry in the same direction until it reaches
            // an active one.
            SelectTabbable(next, tabbables[nextOne]);
        }
    }

}
