/*
 * Opens the configured url externally when clicked.
 */
using UnityEngine;

public class HyperlinkScript : MonoBehaviour
{
    public string url;
    public void OnClick()
    {
        Application.OpenURL(url);
    }
}
