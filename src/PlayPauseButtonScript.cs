/*
 * Toggles the time bar between paused and playing, and every frame relabels the button with the
 * action a click would take.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlayPauseButtonScript : MonoBehaviour
{
    private TimeBarKnobScript timeBarKnobScript;

    // Start is called before the first frame update
    void Start()
    {
        timeBarKnobScript = FindObjectOfType<TimeBarKnobScript>();
    }

    // Update is called once per frame
    void Update()
    {
        if (timeBarKnobScript.IsPaused())
        {
            // The first child Text is assumed to be the label.
            gameObject.GetComponentsInChildren<Text>().First().text = "Play";
        }
        else
        {
            gameObject.GetComponentsInChildren<Text>().First().text = "Pause";
        }
    }

    public void OnClick()
    {
        if (timeBarKnobScript.IsPaused())
        {
            timeBarKnobScript.Play();
        }
        else
        {
            timeBarKnobScript.Pause();
        }
    }
}
