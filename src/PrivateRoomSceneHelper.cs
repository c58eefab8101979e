using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class PrivateRoomSceneHelper : MonoBehaviour
{
    public TMP_InputField roomIDInputField;
    // Start is called before the first frame update
    void Start()
    {
        // display the private room ID

        string roomName = PhotonNetwork.CurrentRoom.Name;
        // strip off to after space
        roomIDInputField.text = roomName.Substring(roomName.LastIndexOf(' ') + 1);

    }

    private void OnDestroy() {
        roomIDInputField = null;
    }

    
}
