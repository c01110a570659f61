/*
 * Shows the time bar only while the pointer is over any UI element, blocking raycasts when hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowOnlyMoueOverScript : MonoBehaviour
{
    public CanvasGroup timeBarCanvas;
    void Update()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Hide()
    {
        timeBarCanvas.alpha = 0;
        // Turning off raycast blocking lets clicks pass through the hidden bar.
        timeBarCanvas.blocksRaycasts = false;
    }

    private void Show()
    {
        timeBarCanvas.alpha = 1;
        timeBarCanvas.blocksRaycasts = true;
    }
}
