/*
 * Describes a held lane's charge note, its start time and its initial transform.
 */
using UnityEngine;

public class InputtingNoteInfo
{
    public float startSeconds { get; set; }
    public GameObject note { get; set; }
    public Vector3 initialScale { get; set; }
    public Vector3 initialPosition { get; set; }
}
