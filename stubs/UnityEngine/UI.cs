// Stand-in for UnityEngine.UI: the controls' values and events, behaving as Unity's do when set by
// code or by the user (the host).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        ToggleGroup toggleGroup;
        bool on;

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                value?.toggles.Add(this);
            }
        }

        /// <summary>Fires onValueChanged on a change; one turned on turns the rest of its group off.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (group != null && on) group.toggles.Where(t => t != this).ToList().ForEach(t => t.isOn = false);
                // This acts like a group with allowSwitchOff off, a flag this stub's ToggleGroup
                // lacks; Unity keeps the last toggle on only when that flag is off.
                if (group != null && !on && !group.toggles.Any(t => t.on)) on = true;
                onValueChanged.Invoke(on);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public IEnumerable<Toggle> GetToggles() => toggles.ToList();
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn).ToList();
    }

    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue, maxValue = 1;
        float current;

        public float value
        {
            get => current;
            set
            {
                var clamped = Math.Clamp(value, minValue, maxValue);
                if (current == clamped) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class InputField : Selectable
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        string current = "";
        public bool isFocused { get; private set; }

        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        public void ActivateInputField() => isFocused = true;

        /// <summary>Ends the user's edit: the field loses focus and onEndEdit fires.</summary>
        public void DeactivateInputField()
        {
            isFocused = false;
            onEndEdit.Invoke(current);
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float flexibleHeight { get; set; } = -1;
    }
}
