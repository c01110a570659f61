/*
 * Shows the 1P panel, the 2P panel or both (for DP) to match the configured play side, and applies
 * this again each time the playSide reactive property emits.
 */
using UnityEngine;
using UniRx;

public class InputCountPanelScript : MonoBehaviour
{
    private ConfigScript configScript;

    [SerializeField]
    private GameObject panel1P;

    [SerializeField]
    private GameObject panel2P;

    void Start()
    {
        configScript = FindObjectOfType<ConfigScript>();
        // The switch runs for every value playSide pushes; any other PlaySide value leaves both
        // panels as they are.
        configScript.playSide.Subscribe(playSide =>
        {
            switch (playSide)
            {
                case PlaySide._1P:
                    panel1P.SetActive(true);
                    panel2P.SetActive(false);
                    break;
                case PlaySide._2P:
                    panel1P.SetActive(false);
                    panel2P.SetActive(true);
                    break;
                case PlaySide.DP:
                    panel1P.SetActive(true);
                    panel2P.SetActive(true);
                    break;
            }
        });
    }
}
