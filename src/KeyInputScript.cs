/*
 * Turns raw device state into lane presses each frame. Update asks the DirectInput controller
 * whether any key bound to each lane is active. It then hands the resulting lane lists, stamped
 * with the time keeper's seconds, to the input history and to the note lane drawing. Each binding
 * is checked by the runtime type of its key. The same controller is also used to capture a single
 * key during configuration and to detect Delete or Backspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeyInputScript : MonoBehaviour
{
    private InputNoteLaneContainerScript noteLaneContainerScript;
    private DirectInputControllerScript directInputControllerScript;
    private TimeKeeperScript timeKeeperScript;
    private InputHistoryScript inputHistoryScript;
    protected ConfigScript configScript;
    protected KeyConfigScript keyConfigScript;

    /// <summary>
    /// While true, Update records and draws nothing.
    /// </summary>
    public bool stopped { get; set; }

    private void Start()
    {
        noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        directInputControllerScript = FindObjectOfType<DirectInputControllerScript>();
        timeKeeperScript = FindObjectOfType<TimeKeeperScript>();
        inputHistoryScript = FindObjectOfType<InputHistoryScript>();
        configScript = FindObjectOfType<ConfigScript>();
        keyConfigScript = FindObjectOfType<KeyConfigScript>();
    }

    private void Update()
    {
        if (stopped)
        {
            return;
        }

        // Builds one list per entry of laneKeyMap, holding each lane that has at least one binding
        // active this frame.
        List<List<Lane>> inputtedLaneLists = keyConfigScript.laneKeyMap.Select(map =>
            map.Where(p => IsInput(p.Value))
                    .Select(p => p.Key)
                    .ToList()
            ).ToList();
        // History and drawing receive the same time and lists, so both see identical input for
        // this frame.
        inputHistoryScript.AddInputHistory(timeKeeperScript.secondsFromStart, inputtedLaneLists);

        noteLaneContainerScript.DrawInputs(timeKeeperScript.secondsFromStart, inputtedLaneLists);
    }

    /**
     * keyをコンフィグ中に使用する
     */
    public LaneKeyDefinition GetInputtedKey()
    {
        return directInputControllerScript.GetInputtedKey(timeKeeperScript.secondsFromStart);
    }

    public bool IsInputEscape()
    {
        return directInputControllerScript.IsInputKeyboard(SharpDX.DirectInput.Key.Delete) 
            || directInputControllerScript.IsInputKeyboard(SharpDX.DirectInput.Key.Back);
    }

    private bool IsInput(List<LaneKeyDefinition> keyDefinitions)
    {
        // Null bindings are skipped; a lane counts as pressed when any remaining binding is
        // active.
        return keyDefinitions.Where(d => d != null).Any(IsInput);
    }

    private bool IsInput(LaneKeyDefinition keyDefinition)
    {
        // The runtime type of the key picks the device: a Key means a keyboard key, an int a
        // button number, and a JoyStickAxisWithDirection an axis movement; anything else is cast
        // to a hat direction.
        object key = keyDefinition.key;    
        Type keyType = key.GetType();    

        if (keyType.Equals(typeof(SharpDX.DirectInput.Key)))
        {
            return IsInputKeyboard((SharpDX.DirectInput.Key)key);
        }
        else if (keyType.Equals(typeof(int)))
        {
            return IsInputJoystickButton((int)key, keyDefinition.joystickIndex);
        }
        else if (keyType.Equals(typeof(JoyStickAxisWithDirection)))
        {
            return IsInputJoystickAxis((JoyStickAxisWithDirection)key, keyDefinition.joystickIndex);
        }
        else
        {
            // POV
            return IsInputJoystickPOV((JoyStickPOV)key, keyDefinition.joystickIndex);
        }
    }

    private bool IsInputKeyboard(SharpDX.DirectInput.Key key)
    {
        return directInputControllerScript.IsInputKeyboard(key);
    }

    private bool IsInputJoystickButton(int buttonNo, int joystickIndex)
    {
        return directInputControllerScript.IsInputJoystickButton(buttonNo, joystickIndex);
    }

    private bool IsInputJoystickAxis(JoyStickAxisWithDirection axisWithDirection, int joystickIndex)
    {
        // Axis checks pass the current time so the controller can hold a detected movement for its
        // short wait period.
        return directInputControllerScript.IsInputAxis(axisWithDirection.axis, axisWithDirection.direction, timeKeeperScript.secondsFromStart, joystickIndex);
    }

    private bool IsInputJoystickPOV(JoyStickPOV pov, int joystickIndex)
    {
        return directInputControllerScript.IsInputPOV(pov, joystickIndex);
    }

}
