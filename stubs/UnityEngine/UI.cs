// Stand-in for the engine's UI components: they hold their state and raise their events, and draw
// nothing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        /// <summary>
        /// This method is empty in this stub, so nothing is marked for rebuild, unlike Unity, which
        /// flags the layout, vertices and material as dirty.
        /// </summary>
        public void SetAllDirty()
        {
        }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Image image => GetComponent<Image>();

        /// <summary>
        /// Stores a new value and raises the change event, as the engine does when a value changes.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, UnityEvent<T> changed)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                changed.Invoke(value);
            }
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool on;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set => SetValue(ref on, value, onValueChanged);
        }
    }

    public class InputField : Selectable
    {
        private string value = "";

        public enum ContentType
        {
            Standard = 0,
            Password = 7,
        }

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public Text textComponent { get; set; }

        public ContentType contentType { get; set; }

        public string text
        {
            get => value;
            set => SetValue(ref this.value, value, onValueChanged);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }

    public class Dropdown : Selectable
    {
        private int selected;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get => selected;
            // This stub stores any index without clamping it to the option range, unlike Unity,
            // which clamps the index and refreshes the shown option.
            set => SetValue(ref selected, value, onValueChanged);
        }

        /// <summary>
        /// Opens the list: its object is the child "Dropdown List", as the engine names it.
        /// </summary>
        public void Show()
        {
            var list = transform.Find("Dropdown List");
            if (list == null)
            {
                list = new GameObject("Dropdown List").transform;
                list.SetParent(transform);
            }

            list.gameObject.SetActive(true);
        }

        public void Hide() => transform.Find("Dropdown List")?.gameObject.SetActive(false);

        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }
    }
}
