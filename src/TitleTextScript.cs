using TMPro;
using UnityEngine;

public class TitleTextScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        // Shows the build version from the player settings in the title.
        textMeshPro.text = "IIDX Input Capturer v" + Application.version;
    }
}
