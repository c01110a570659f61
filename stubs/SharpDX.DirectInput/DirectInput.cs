// Stand-in for SharpDX.DirectInput: a keyboard and game pads whose state the host sets in
// DirectInput.pressedKeys and DirectInput.pads.
namespace SharpDX
{
    public class SharpDXException : Exception
    {
        public SharpDXException(string message) : base(message) { }
    }
}

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Gamepad,
        Joystick
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        RelativeAxis = 1,
        AbsoluteAxis = 2,
        Axis = 3
    }

    public enum Key
    {
        Unknown, Escape, D1, D2, D3, D4, D5, D6, D7, D8, D9, D0, Minus, Equals, Back, Tab,
        Q, W, E, R, T, Y, U, I, O, P, LeftBracket, RightBracket, Return, LeftControl,
        A, S, D, F, G, H, J, K, L, Semicolon, Apostrophe, Grave, LeftShift, Backslash,
        Z, X, C, V, B, N, M, Comma, Period, Slash, RightShift, Multiply, LeftAlt, Space, Capital,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Kana, Convert, NoConvert, Kanji,
        RightControl, RightAlt, Home, Up, PageUp, Left, Right, End, Down, PageDown, Insert, Delete
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    public class JoystickState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public bool[] Buttons { get; set; } = new bool[128];
        public int[] PointOfViewControllers { get; set; } = { -1, -1, -1, -1 };
    }

    public class KeyboardState
    {
        public List<Key> PressedKeys { get; set; }
    }

    public class DirectInput
    {
        /// <summary>The keys held now, as the host sets them.</summary>
        public static List<Key> pressedKeys = new List<Key>();
        /// <summary>One state a game pad plugged in, as the host sets them; null for one pulled out.</summary>
        public static List<JoystickState> pads = new List<JoystickState>();

        internal static Guid PadGuid(int index) => new Guid(index + 1, 0, 0, new byte[8]);

        public IList<DeviceInstance> GetDevices(DeviceType type, DeviceEnumerationFlags flags)
        {
            if (type != DeviceType.Gamepad) return new List<DeviceInstance>();
            return pads.Select((_, i) => new DeviceInstance { InstanceGuid = PadGuid(i) }).ToList();
        }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    public class ObjectProperties
    {
        public InputRange Range { get; set; }
    }

    public struct InputRange
    {
        public InputRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public int Minimum { get; }
        public int Maximum { get; }
    }

    public struct DeviceObjectId
    {
        public DeviceObjectTypeFlags Flags { get; set; }
        public int InstanceNumber { get; set; }
    }

    public class DeviceObjectInstance
    {
        public DeviceObjectId ObjectId { get; set; }
    }

    public abstract class Device
    {
        public DeviceProperties Properties { get; } = new DeviceProperties();
        public void Acquire() { }
        public void Poll() { }
    }

    public class Keyboard : Device
    {
        public Keyboard(DirectInput directInput) { }
        public KeyboardState GetCurrentState() => new KeyboardState { PressedKeys = DirectInput.pressedKeys.ToList() };
    }

    public class Joystick : Device
    {
        readonly int index;
        readonly Dictionary<int, ObjectProperties> axes = new Dictionary<int, ObjectProperties>();

        public Joystick(DirectInput directInput, Guid guid)
        {
            index = Enumerable.Range(0, DirectInput.pads.Count).First(i => DirectInput.PadGuid(i) == guid);
        }

        public IList<DeviceObjectInstance> GetObjects() => Enumerable.Range(0, 3)
            .Select(i => new DeviceObjectInstance { ObjectId = new DeviceObjectId { Flags = DeviceObjectTypeFlags.AbsoluteAxis, InstanceNumber = i } })
            .ToList();

        public ObjectProperties GetObjectPropertiesById(DeviceObjectId id)
        {
            if (!axes.ContainsKey(id.InstanceNumber)) axes[id.InstanceNumber] = new ObjectProperties();
            return axes[id.InstanceNumber];
        }

        public JoystickState GetCurrentState()
        {
            var state = index < DirectInput.pads.Count ? DirectInput.pads[index] : null;
            if (state == null) throw new SharpDXException("Input device not attached");
            return new JoystickState
            {
                X = state.X, Y = state.Y, Z = state.Z,
                Buttons = state.Buttons.ToArray(),
                PointOfViewControllers = state.PointOfViewControllers.ToArray()
            };
        }
    }
}
