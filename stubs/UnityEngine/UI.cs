// Stand-in for the engine's UI, events, text and input packages: sliders, toggles and buttons that
// fire their events, text labels, pointer handlers, and input actions fired by the host's button press.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T>(T value);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T>
    {
        private readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();

        public void AddListener(UnityAction<T> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T> call) => listeners.Remove(call);

        public void Invoke(T value)
        {
            foreach (UnityAction<T> call in listeners.ToArray()) call(value);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : MonoBehaviour
    {
        private float current;

        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => current;
            set
            {
                float old = current;
                SetValueWithoutNotify(value);
                if (current != old) onValueChanged.Invoke(current);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            current = wholeNumbers ? Mathf.RoundToInt(v) : v;
        }
    }

    public class Toggle : MonoBehaviour
    {
        private bool on = true;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(bool value) => on = value;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>An action bound to one control; performed fires when the host presses it.</summary>
    public class InputAction
    {
        private static readonly List<InputAction> all = new List<InputAction>();
        private readonly string control;

        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        /// <summary>
        /// name is ignored here, while Unity's InputAction keeps it in its name property.
        /// </summary>
        public InputAction(string name = null, string binding = null)
        {
            control = binding;
            all.Add(this);
        }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        internal static void Fire(string control)
        {
            // performed is raised at once for each enabled action whose binding string matches
            // exactly. started and canceled, which Unity also raises, never fire here, and the
            // context holds no value to read.
            foreach (InputAction action in all.ToArray())
                if (action.enabled && action.control == control) action.performed?.Invoke(new CallbackContext());
        }

        internal static void Clear() => all.Clear();

        public struct CallbackContext { }
    }
}
