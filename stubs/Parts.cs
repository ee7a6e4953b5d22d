// Stand-ins for Unity's state-only parts (Animator, audio, particles, trails, sprites), its UI,
// TextMeshPro and the Input System's PlayerInput: they keep the state the scripts set, with no
// renderer, sound device or input device behind them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        /*
         * The state last played, for the host to show
         */
        public string state { get; private set; } = "";

        public void Play(string a_stateName) => state = a_stateName;
        public bool GetBool(string a_name) => bools.TryGetValue(a_name, out bool v) && v;
        public void SetBool(string a_name, bool a_value) => bools[a_name] = a_value;
        public void SetFloat(string a_name, float a_value) => floats[a_name] = a_value;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip a_clip, float a_volumeScale = 1) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        private float startSpeed;
        private Color startColor;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem a_system) { system = a_system; }

            public float startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
            public Color startColor { get => system.startColor; set => system.startColor = value; }
        }
    }

    public class TrailRenderer : Component { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> levels = new Dictionary<string, float>();

        /*
         * Keeps the level of an exposed parameter and logs it when it changes
         */
        public bool SetFloat(string a_name, float a_value)
        {
            if (levels.TryGetValue(a_name, out float old) && old == a_value) return true;
            levels[a_name] = a_value;
            Debug.Log("Mixer " + a_name + " = " + a_value + " dB");
            return true;
        }

        public bool GetFloat(string a_name, out float a_value) => levels.TryGetValue(a_name, out a_value);
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class InputField : Behaviour
    {
        public string text = "";

        /*
         * What the field calls when the user ends an edit, as the scene wires it
         */
        public Action onEndEdit;
    }

    public class Slider : Behaviour
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private float m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public float value { get => m_Value; set => m_Value = Math.Min(m_MaxValue, Math.Max(m_MinValue, value)); }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";

        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly object value;

        public InputValue(object a_value) { value = a_value; }

        public T Get<T>() => value is T v ? v : default;
    }

    public class PlayerInput : MonoBehaviour
    {
        public string defaultActionMap { get; set; }

        /*
         * Passes an action to this object as the message On<Action>, only while an action map is set
         */
        public void Send(string a_action, object a_value)
        {
            if (string.IsNullOrEmpty(defaultActionMap)) return;
            gameObject.SendMessage("On" + a_action, new InputValue(a_value));
        }
    }
}
