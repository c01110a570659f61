// Stand-in for UnityEngine.EventSystems: the UI raycast finds every shown UI graphic under the
// pointer, deepest first.
namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.AddRange(Engine.ActiveObjects()
                .Where(o => o.transform is RectTransform r && o.GetComponent<UI.Graphic>() && Contains(r, eventData.position))
                .Reverse()
                .Select(o => new RaycastResult { gameObject = o }));
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        static bool Contains(RectTransform r, Vector2 point)
        {
            var centre = r.position;
            return Math.Abs(point.x - centre.x) <= r.sizeDelta.x / 2 && Math.Abs(point.y - centre.y) <= r.sizeDelta.y / 2;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
