/*
 * Shows the time bar only while the application window has focus, and hides it otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowOnlyWindowFocusScript : MonoBehaviour
{
    public CanvasGroup timeBarCanvas;
    void Update()
    {
        if (Application.isFocused)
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
        timeBarCanvas.blocksRaycasts = false;
    }

    private void Show()
    {
        timeBarCanvas.alpha = 1;
        timeBarCanvas.blocksRaycasts = true;
    }
}
