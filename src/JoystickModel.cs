/*
 * Enumerations naming three joystick axes, two axis directions and four point-of-view hat
 * directions.
 */
using UniRx;
using UnityEngine;

public enum JoyStickAxis
{
    X,
    Y,
    Z
}

public enum JoyStickAxisDirection
{
    UP,
    DOWN
}

public enum JoyStickPOV
{
    UP,
    RIGHT,
    DOWN,
    LEFT
}
