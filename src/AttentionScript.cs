/*
 * Sets the isAttentionOk flag on BrowserScript to true, then hides the attention panel.
 */
using UnityEngine;

public class AttentionScript : MonoBehaviour
{
    public GameObject attentionPanel;

    public void OnOkClick()
    {
        FindObjectOfType<BrowserScript>().isAttentionOk.Value = true;
        attentionPanel.SetActive(false);
    }
}
