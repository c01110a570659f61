using Kirurobo;
using UnityEngine;

public class WindowSizeEventScript : MonoBehaviour
{
    public WindowSizeScript windowSizeScript;
    public UniWindowController controller;
    Vector2 prevWindowSize;

    public RectTransform canvasRectTransform;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The first frame only records the size. Later frames re-layout only when the size
        // actually changes.
        if (prevWindowSize == Vector2.zero)
        {
            prevWindowSize = controller.windowSize;
        }
        else if (prevWindowSize != controller.windowSize)
        {
            windowSizeScript.SetWindowSizeWithFixedHeightText((int)controller.windowSize.x, (int)controller.windowSize.y);
            prevWindowSize = controller.windowSize;
        }
    }
}
