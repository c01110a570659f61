/*
 * Reads the keyboard and every attached gamepad or joystick through DirectInput and answers
 * whether a given key, button, axis movement or hat direction is active. Start creates the devices
 * once. It sorts joystick GUIDs so an index stays stable, and gives each axis a ±10000 range that
 * the axis logic relies on. Every query acquires and polls the device for fresh state. Axis
 * queries also keep a stored last value, direction and time per joystick and axis, so a movement
 * reports once and then stays active briefly. GetInputtedKey scans all of these to find the first
 * active input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SharpDX.DirectInput;

public class DirectInputControllerScript : MonoBehaviour
{
    // keyboard
    private Keyboard keyboard;

    // joystick
    private List<Joystick> joysticks = new List<Joystick>();

    // ref. axis axisState
    private Dictionary<int, Dictionary<JoyStickAxis, AxisState>> prevAxisStates = new Dictionary<int, Dictionary<JoyStickAxis, AxisState>>();

    // joystick axis config
    private static readonly int STICK_AXIS_RANGE = 10000;
    /// <summary>
    /// After an axis movement has been reported, an unchanged reading keeps reporting the same
    /// direction for this many seconds, measured against the caller's secondsFromStart.
    /// </summary>
    private static readonly float STICK_WAIT_TIME_SECONDS = 0.1f;

    // input setting
    private static readonly int BUFFER_SIZE = 128;

    // input axis rage type
    private static readonly int AXIS_DIRECTION_PLUS = 1;
    private static readonly int AXIS_DIRECTION_MINUS = -1;

    // ref. pov value
    private static readonly int POV_INTERVAL = 9000;
    /// <summary>
    /// Hat readings are in hundredths of a degree, so four sectors 9000 wide span 0 to 36000;
    /// adding the 4500 offset moves a reading of 0 to 4500, the middle of sector 0.
    /// </summary>
    private static readonly int POV_MAX = POV_INTERVAL * 4;

    // ref. pov offset
    private static readonly int POV_OFFSET = POV_INTERVAL / 2;

    private void Start()
    {
        // Keyboard and joysticks are created from this instance here and kept in fields for later
        // polling.
        DirectInput directInput = new DirectInput();
        if (directInput == null)
        {
            throw new Exception("can't use DirectInput");
        }

        InitKeyboard(directInput);
        InitJoysticks(directInput);
    }

    private void InitKeyboard(DirectInput directInput)
    {
        keyboard = new Keyboard(directInput);
        if (keyboard == null)
        {
            throw new Exception("can't use keyboard with DirectInput");
        }
        keyboard.Properties.BufferSize = BUFFER_SIZE;
    }

    private void InitJoysticks(DirectInput directInput)
    {
        // Joysticks are added in sorted GUID order, so a joystick index used elsewhere is a
        // position in this list.
        GetJoystickGuids(directInput).ForEach(guid =>
        {
            Joystick joystick = new Joystick(directInput, guid);
            if (joystick == null)
            {
                throw new Exception("Can't use Joystick with DirectInput");
            }

            // 最大最小値の設定
            joystick.Properties.BufferSize = BUFFER_SIZE;
            foreach (var deviceObject in joystick.GetObjects())
            {
                // Every axis object is given the range -10000..10000, which IsInputAxis depends
                // on; an axis that rejects the setting keeps its own range because the exception
                // is swallowed.
                if (
                    deviceObject.ObjectId.Flags.HasFlag(DeviceObjectTypeFlags.RelativeAxis) ||
                    deviceObject.ObjectId.Flags.HasFlag(DeviceObjectTypeFlags.AbsoluteAxis) ||
                    deviceObject.ObjectId.Flags.HasFlag(DeviceObjectTypeFlags.Axis)
                )
                {
                    ObjectProperties objectProperties = joystick.GetObjectPropertiesById(deviceObject.ObjectId);
                    if (objectProperties != null)
                    {
                        try {
                            objectProperties.Range = new InputRange(-STICK_AXIS_RANGE, STICK_AXIS_RANGE);
                        } catch (Exception) {
                        }
                    }
                }
            }

            joysticks.Add(joystick);
        });
    }

    private List<Guid> GetJoystickGuids(DirectInput directInput)
    {
        List<Guid> guids = new List<Guid>();

        // gamepad
        foreach (DeviceInstance di in directInput.GetDevices(SharpDX.DirectInput.DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices))
        {
            guids.Add(di.InstanceGuid);
        }

        // joystick
        foreach (DeviceInstance di in directInput.GetDevices(SharpDX.DirectInput.DeviceType.Joystick, DeviceEnumerationFlags.AllDevices))
        {
            guids.Add(di.InstanceGuid);
        }

        // Sorting gamepads and joysticks together by GUID gives an order that does not depend on
        // the order devices were enumerated in.
        guids.Sort();

        return guids;
    }

    public bool IsInputKeyboard(Key key)
    {
        return GetKeyboardCurrentState().PressedKeys.Contains(key);
    }

    public bool IsInputJoystickButton(int buttonNo, int joyStickIndex)
    {
        // An index past the created joysticks reports not pressed instead of throwing.
        if (joysticks.Count <= joyStickIndex)
        {
            return false;
        }
        JoystickState joystickState = GetJoystickCurrentState(joyStickIndex);
        if (joystickState == null) {
            return false;
        }
        return joystickState.Buttons[buttonNo];
    }

    public bool IsInputAxis(JoyStickAxis axis, JoyStickAxisDirection direction, float secondsFromStart, int joyStickIndex)
    {
        if (joysticks.Count <= joyStickIndex)
        {
            return false;
        }
        JoystickState joystickState = GetJoystickCurrentState(joyStickIndex);
        if (joystickState == null) {
            return false;
        }

        // set previous axisState
        AxisState prevAxisState = GetOrInitializePrevAxisState(axis, joyStickIndex);

        // now value
        int nowValue = GetCurrentAxisValue(axis, joystickState);
        // 初回
        if (prevAxisState.value == AxisState.INITIAL_VALUE)
        {
            // The first reading only seeds the stored value; INITIAL_VALUE lies outside the ±10000
            // range, so it cannot equal a real reading.
            prevAxisState.value = nowValue;
            return false;
        }
        if (prevAxisState.value == nowValue)
        {
            // When the axis has not moved, the last reported direction stays active for
            // STICK_WAIT_TIME_SECONDS: reported UP at 5.00 s and queried again at 5.05 s with the
            // same value, UP returns true and DOWN false; at 5.20 s both return false.
            return secondsFromStart - prevAxisState.secondsFromInputStart < STICK_WAIT_TIME_SECONDS && prevAxisState.direction == direction;
        }

        // 方向
        int directionVal = nowValue > prevAxisState.value ? AXIS_DIRECTION_PLUS : AXIS_DIRECTION_MINUS;

        // check range
        int diff = Math.Abs(nowValue - prevAxisState.value);

        // A jump larger than 10000 flips the direction: going from -10000 to 10000 gives diff
        // 20000, so the rise counts as MINUS; going from 0 to 5000 gives diff 5000 and stays PLUS.
        if (diff > STICK_AXIS_RANGE)
        {
            directionVal *= -1;
        }

        // 反応を返す
        // 上
        bool res = direction == JoyStickAxisDirection.UP && directionVal == AXIS_DIRECTION_PLUS
            || direction == JoyStickAxisDirection.DOWN && directionVal == AXIS_DIRECTION_MINUS;
        // 重複して反応しないように前回値を変更
        if (res)
        {
            // 100%の時はすぐに変えない（下方向と２つ反応するため）
            if (diff != STICK_AXIS_RANGE)
            {
                // Only a matching call updates the stored state, so the call for the other
                // direction still compares against the old value; with diff exactly 10000 (0 to
                // 10000) the stored value stays at 0.
                prevAxisState.value = nowValue;
            }
            prevAxisState.direction = direction;
            prevAxisState.secondsFromInputStart = secondsFromStart;
        }

        return res;
    }

    public bool IsInputPOV(JoyStickPOV pov, int joyStickIndex)
    {
        if (joysticks.Count <= joyStickIndex)
        {
            return false;
        }
        JoystickState joystickState = GetJoystickCurrentState(joyStickIndex);
        if (joystickState == null) {
            return false;
        }
        // Only the first hat of the device is read.
        int nowVal = joystickState.PointOfViewControllers[0];
        // too early
        if (nowVal == -1)
        {
            // A value of -1 means the hat reports no direction, which counts as not pressed.
            return false;
        }

        // Example: reading 31500 gives (31500+4500)%36000 = 0, which matches the POV with enum
        // value 0 and, through the explicit check, LEFT. Reading 4500 gives 9000, which sits on a
        // shared edge and matches enum values 0 and 1, since both ends are inclusive.
        int dVal = (nowVal + POV_OFFSET) % POV_MAX;
        int povVal = (int)pov * POV_INTERVAL;

        return ((dVal == 0 && pov == JoyStickPOV.LEFT) || (dVal >= povVal && dVal <= povVal + POV_INTERVAL));
    }

    /// <summary>
    /// Checks each joystick in index order for axes, then the hat, then buttons, and only after
    /// that the keyboard; returns null when nothing is found. The axis checks run through
    /// IsInputAxis, so scanning here also updates the stored axis state.
    /// </summary>
    public LaneKeyDefinition GetInputtedKey(float secondsFromStart)
    {
        // Find is used only to stop at the first joystick whose callback returns true; the binding
        // found is carried out through this captured variable.
        LaneKeyDefinition inputtedKey = null;
        
        // joystick
        joysticks.Select((_, joyStickIndex) => joyStickIndex).ToList().Find(joyStickIndex =>
        {
            // axis
            foreach (JoyStickAxis axis in Enum.GetValues(typeof(JoyStickAxis)))
            {
                foreach (JoyStickAxisDirection direction in Enum.GetValues(typeof(JoyStickAxisDirection)))
                {
                    if (IsInputAxis(axis, direction, secondsFromStart, joyStickIndex))
                    {
                        inputtedKey = new LaneKeyDefinition()
                        {
                            joystickIndex = joyStickIndex,
                            key = new JoyStickAxisWithDirection()
                            {
                                axis = axis,
                                direction = direction
                            }
                        };
                        return true;
                    }
                }
            }

            // POV
            foreach (JoyStickPOV pov in Enum.GetValues(typeof(JoyStickPOV)))
            {
                if (IsInputPOV(pov, joyStickIndex))
                {
                    inputtedKey = new LaneKeyDefinition()
                    {
                        joystickIndex = joyStickIndex,
                        key = pov
                    };
                    return true;
                }
            }

            // button
            JoystickState joystickState = GetJoystickCurrentState(joyStickIndex);
            if (joystickState == null) {
                return false;
            }
            // The lowest pressed button number wins.
            int buttonNo = joystickState.Buttons.ToList().FindIndex(b => b == true);
            if (buttonNo >= 0) {
                inputtedKey = new LaneKeyDefinition()
                {
                    joystickIndex = joyStickIndex,
                    key = buttonNo
                };
                return true;
            };
            return false;
        });
        if (inputtedKey != null)
        {
            return inputtedKey;
        }

        // keyboard
        var pressedKeys = GetKeyboardCurrentState().PressedKeys;
        if (pressedKeys.Count == 0)
        {
            return null;
        }
        // Keys are taken in PressedKeys order, skipping the listed keys; if only those are held,
        // the result is null.
        foreach (Key key in pressedKeys)
        {
            // CapsLock, Kana, Kanji
            if (key == Key.Capital || key == Key.Kana || key == Key.Kanji)
            {
                continue;
            }
            return new LaneKeyDefinition()
            {
                key = key,
            };
        }

        return null;

    }

    private int GetCurrentAxisValue(JoyStickAxis axis, JoystickState state)
    {
        // Only X, Y and Z are mapped; any other JoyStickAxis value throws.
        switch (axis)
        {
            case JoyStickAxis.X:
                return state.X;
            case JoyStickAxis.Y:
                return state.Y;
            case JoyStickAxis.Z:
                return state.Z;
            default:
                throw new Exception("undefined Axis type");
        }
    }

    private JoystickState GetJoystickCurrentState(int index)
    {
        Joystick joystick = joysticks[index];
        try
        {
            // Acquire and Poll run on every query, so each check sees fresh state; any
            // SharpDXException turns into null, which the callers treat as not pressed.
            joystick.Acquire();
            joystick.Poll();
            return joystick.GetCurrentState();
        }
        catch (SharpDX.SharpDXException)
        {
            // ジョイスティックがささってない時はここにくる
            return null;
        }
    }

    /**
     * class ref. axis axisState
     */
    private class AxisState
    {
        public static float INITIAL_CHANGE_SECOND = -1.0f;
        /// <summary>
        /// This sentinel lies outside the ±10000 axis range and marks an axis that has not been
        /// read yet.
        /// </summary>
        public static int INITIAL_VALUE = -99999;

        public JoyStickAxisDirection direction;
        public float secondsFromInputStart = INITIAL_CHANGE_SECOND;
        public int value = INITIAL_VALUE;
    }

    /// <summary>
    /// Returns the stored instance itself, creating the per-joystick dictionary and the axis entry
    /// on first use, so changes made by IsInputAxis persist across calls.
    /// </summary>
    private AxisState GetOrInitializePrevAxisState(JoyStickAxis axis, int joyStickIndex)
    {
        AxisState prevAxisState = null;

        Dictionary<JoyStickAxis, AxisState> axisState;
        prevAxisStates.TryGetValue(joyStickIndex, out axisState);
        if (axisState == null)
        {
            prevAxisStates.Add(joyStickIndex, new Dictionary<JoyStickAxis, AxisState>());
        } 
        else {
            axisState.TryGetValue(axis, out prevAxisState);
        }

        if (prevAxisState == null)
        {
            prevAxisState = new AxisState();
            prevAxisStates[joyStickIndex][axis] = prevAxisState;
        }
        return prevAxisState;
    }

    private KeyboardState GetKeyboardCurrentState()
    {
        // Null is returned when no keyboard object exists.
        if (keyboard == null)
        {
            // any keyboard in not attached
            return null;
        }
        keyboard.Acquire();
        keyboard.Poll();
        return keyboard.GetCurrentState();
    }

}
