/*
 * Shows, for one key, how many inputs InputHistoryScript has counted and whether the key is held
 * now. The key comes from this GameObject's name, and the history column comes from the side field
 * combined with the configured play side. Both are polled every FixedUpdate.
 */
using System;
using Kirurobo;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class InputStateScript : MonoBehaviour
{
    [SerializeField] private int side;
    private int lanesIndex;
    private Lane lane;
    private InputHistoryScript inputHistoryScript;
    private Color originalColor;
    private Image image;
    private Text text;
    protected ConfigScript configScript;

    // Start is called before the first frame update
    void Start()
    {
        configScript = FindObjectOfType<ConfigScript>();
        inputHistoryScript = FindObjectOfType<InputHistoryScript>();
        // The GameObject name must exactly match a Lane member, or Enum.Parse throws.
        lane = (Lane)Enum.Parse(typeof(Lane), name);
        image = gameObject.GetComponent<Image>();
        originalColor = image.color;
        text = gameObject.GetComponentInChildren<Text>();
        configScript.playSide.Subscribe((playSide) =>
        {
            // Side 0, or a 2P play side, reads column 0; side 1 on 1P reads column 1.
            if (side == 0 || playSide == PlaySide._2P)
            {
                lanesIndex = 0;
            }
            else
            {
                lanesIndex = 1;
            }
        });
    }

    void FixedUpdate()
    {
        var count = inputHistoryScript.GetInputCount(lanesIndex, lane);
        text.text = count.ToString();
        // Keeps the color's RGB and changes only alpha: 0.9 while held, 0.25 otherwise.
        image.color = new Color(image.color.r, image.color.g, image.color.b, GetAlpha());
    }

    private float GetAlpha()
    {
        if (!inputHistoryScript.IsInputting(lanesIndex, lane))
        {
            return 0.25f;
        }

        return 0.9f;
    }
}
