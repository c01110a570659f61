/*
 * Adapts a note for held input. It keeps a UI outline stretched over the note's span on screen,
 * and it refuses destruction while its key is still being held.
 */
using UnityEngine;

public class ChargeNoteScript : NoteScript
{
    private static float OVERLAP_OFFSET = 0.5f;

    public float noteHeight { get; set; }
    public bool inputEnded { get; set; }

    protected override void UpdateOutline()
    {
        if (outline == null) return;

        // The outline is anchored 120 pixels below the note's screen point and then raised by
        // noteHeight minus the overlap, which is the same amount its height is reduced by.
        var pos = mainCamera.WorldToScreenPoint(this.gameObject.transform.position) - new Vector3(0, 120, 0);
        outline.GetComponent<RectTransform>().anchoredPosition = pos + new Vector3(0, noteHeight - OVERLAP_OFFSET, 0);
        var worldZeroPoint = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        // The note's world scale is offset by the world point of the screen origin, so converting
        // it back to the screen gives the note's size in pixels.
        Vector2 sizeDelta = mainCamera.WorldToScreenPoint(this.gameObject.transform.lossyScale + worldZeroPoint);
        outline.GetComponent<RectTransform>().sizeDelta = sizeDelta + new Vector2(0, -noteHeight + OVERLAP_OFFSET);
    }

    protected override void DestroyNote()
    {
        // While input 0 is held on this key, destruction is skipped, so the note stays until a
        // later call finds the key released.
        if (!inputHistoryScript.IsInputting(0, key))
        {
            base.DestroyNote();
        }
    }
}
