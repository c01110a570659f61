using UnityEngine;

/// <summary>
/// Note lane container parent script.
/// </summary>
public class NoteLaneContainerParentScript : MonoBehaviour
{
    /// <summary>The lane content panel.</summary>
    public RectTransform laneContentPanel;
    private Camera mainCamera;

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        mainCamera = Camera.main;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        // Takes the panel's position plus half its height on screen and converts it to world space
        // as the lanes' anchor.
        var bottomLeft = mainCamera.ScreenToWorldPoint(new Vector3(laneContentPanel.position.x, laneContentPanel.position.y + laneContentPanel.sizeDelta.y / 2));

        gameObject.transform.position =  new Vector3(bottomLeft.x, bottomLeft.y, 0);
        CalculateSize();
    }

    /// <summary>
    /// Calculates the size.
    /// </summary>
    public void CalculateSize()
    {
        var rect = laneContentPanel.rect;
        // Shifting by half the screen size turns the panel's pixel size into a world-space extent,
        // assuming the camera is centred; that extent becomes the scale.
        Vector2 size = mainCamera.ScreenToWorldPoint(new Vector2(rect.width, rect.height) + new Vector2(Screen.width, Screen.height) / 2);

        gameObject.transform.localScale = size;
    }
}
