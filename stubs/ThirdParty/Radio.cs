// Stand-in for the Radio asset (Crosstales.Radio): the player keeps its station and whether it plays; no sound.
using UnityEngine;

namespace Crosstales.Radio
{
    public class RadioPlayer : MonoBehaviour
    {
        public Model.RadioStation Station = new Model.RadioStation();
        public bool isPlayback { get; private set; }

        public void Play() => isPlayback = true;
        public void Stop() => isPlayback = false;
    }
}

namespace Crosstales.Radio.Model
{
    public class RadioStation
    {
        public string Url = "";
    }
}
