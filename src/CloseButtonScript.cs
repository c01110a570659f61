/*
 * Quits the application when the close button is clicked.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CloseButtonScript : MonoBehaviour
{
  public void OnClickClose()
  {
    Application.Quit();
  }
}
