// Stand-in for the rest of UnityEngine the scripts call: Camera, Screen, Time, Input, Application,
// renderers, canvas groups, physics markers, Random and the coroutine yields.
namespace UnityEngine
{
    /// <summary>An orthographic camera centred on the world origin, orthographicSize high.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main => FindObjectOfType<Camera>();
        float UnitsPerPixel => orthographicSize * 2 / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);

        public Vector3 WorldToScreenPoint(Vector3 p) =>
            new Vector3(p.x / UnitsPerPixel + Screen.width / 2f, p.y / UnitsPerPixel + Screen.height / 2f, p.z);
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam.WorldToScreenPoint(worldPoint);
    }

    /// <summary>The window's size in pixels; the window controller and the user's resizing set it.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 400;
        public static int height { get; private set; } = 700;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : Engine.frameLength;
    }

    /// <summary>The pointer and wheel, as the host sets them; the wheel reads for one frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static float scrollWheel { get; set; }
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0;
    }

    public static class Application
    {
        public static bool isFocused { get; set; } = true;
        public static bool isQuitting { get; private set; }
        public static string version => "1.0.0";
        public static Action<string> openURL = url => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => isQuitting = true;
        public static void OpenURL(string url) => openURL(url);
    }

    /// <summary>
    /// Seen when its bounds (centred on x, from y upward, as big as lossyScale) meet the camera's view.
    /// </summary>
    public class Renderer : Component
    {
        public bool isVisible
        {
            get
            {
                var cam = Camera.main;
                if (!cam || !gameObject.activeInHierarchy) return false;
                var p = transform.position;
                var s = transform.lossyScale;
                var low = cam.WorldToScreenPoint(new Vector3(p.x - Math.Abs(s.x) / 2, Math.Min(p.y, p.y + s.y)));
                var high = cam.WorldToScreenPoint(new Vector3(p.x + Math.Abs(s.x) / 2, Math.Max(p.y, p.y + s.y)));
                return high.x >= 0 && low.x <= Screen.width && high.y >= 0 && low.y <= Screen.height;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        /// <summary>Raised before every frame and by ForceUpdateCanvases; the host lays out its UI here.</summary>
        public static Action willRenderCanvases;
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public class Collider : Component { }
    public class Rigidbody : Component { }

    public enum PrimitiveType
    {
        Sphere
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random(1);
        public static float value => (float)random.NextDouble();
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
