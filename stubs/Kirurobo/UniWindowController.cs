// Stand-in for the window controller: its window is the one whose size Screen reports.
using UnityEngine;

namespace Kirurobo
{
    public class UniWindowController : MonoBehaviour
    {
        public Vector2 windowSize
        {
            get => new Vector2(Screen.width, Screen.height);
            set => Screen.SetResolution((int)value.x, (int)value.y, false);
        }
    }
}
