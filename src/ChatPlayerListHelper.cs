using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class ChatPlayerListHelper : MonoBehaviour, IEnhancedScrollerDelegate {
    public ChatManager myChatManager;

    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;
    public GameObject scrollViewContainer;

    private List<string> playerList = new List<string>();

    private bool isShown = false;

    private void Start() {
        scroller.Delegate = this;
    }

    List<string> GenerateFakePlayerList() {
        List<string> aList = new List<string>();
        for (int i = 0; i < 10; i++) {
            aList.Add("Player " + UnityEngine.Random.Range(0, 100));
        }
        return aList;
    }

    public void ShowClicked() {
        if (scrollViewContainer.activeInHierarchy) {
            HidePlayerList();
        }
        else {
            ShowPlayerList();
        }
    }

    public void ShowPlayerList() {
        scrollViewContainer.SetActive(true);
        playerList.Clear();
        playerList = myChatManager.GetRollCall();
        playerList.Insert(0, "Everyone");
        scroller.ReloadData(0);
        isShown = true;
    }

    public void HidePlayerList() {
        scrollViewContainer.SetActive(false);
        isShown = false;
    }

    #region Enhanced Scroller Delegate

    public int GetNumberOfCells(EnhancedScroller scroller) {
        return playerList.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return 20;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        // first, we get a cell from the scroller by passing a prefab.
        // if the scroller finds one it can recycle it will do so, otherwise
        // it will create a new cell.
        ChatPlayerListCellView cellView = scroller.GetCellView(cellViewPrefab) as ChatPlayerListCellView;

        cellView.name = "Cell " + (dataIndex).ToString();

        // set the name of the game object to the cell's data index.
        // this is optional, but it helps up debug the objects in 
        // the scene hierarchy.

        // in this example, we just pass the data to our cell's view which will update its UI
        cellView.SetData(playerList[dataIndex]);

        // return the cell to the scroller
        return cellView;
    }

    #endregion
}
