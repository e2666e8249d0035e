// Stand-in for UnityEngine.UI (uGUI): Image, RawImage, Text, Toggle, Button, layout groups placing their children; nothing is drawn.
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;

        public void SetNativeSize()
        {
            if (texture != null) GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// Unlike Unity's Toggle, setting this field raises no onValueChanged.
        /// </summary>
        public bool isOn;

        void OnMouseUpAsButton() => isOn = !isOn; // a click ticks or unticks it
    }

    // While enabled, its active RectTransform children share its rect evenly: a column from the top or a row from the left.
    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// Unity's layout groups also apply padding, spacing, alignment and child sizes; this one
        /// ignores all of them.
        /// </summary>
        void LateUpdate()
        {
            Rect r = GetComponent<RectTransform>().rect;
            bool column = this is VerticalLayoutGroup;
            RectTransform[] children = transform.Cast<Transform>().OfType<RectTransform>().Where(t => t.gameObject.activeSelf).ToArray();
            for (int i = 0; i < children.Length; i++)
            {
                float share = (i + 0.5f) / children.Length;
                children[i].sizeDelta = column ? new Vector2(r.width, r.height / children.Length) : new Vector2(r.width / children.Length, r.height);
                children[i].anchoredPosition = column ? new Vector2(r.center.x, r.yMax - share * r.height) : new Vector2(r.xMin + share * r.width, r.center.y);
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        // The prefab's persistent onClick call (target, method, string argument): fields, so Instantiate copies and remaps them.
        public MonoBehaviour clickTarget;
        public string clickMethod;
        public string clickArgument;

        ButtonClickedEvent clicked;
        public ButtonClickedEvent onClick { get { return clicked ??= new ButtonClickedEvent(this); } }

        public class ButtonClickedEvent : UnityEvent
        {
            readonly Button button;
            public ButtonClickedEvent(Button button) { this.button = button; }

            public override void Invoke()
            {
                if (button.clickTarget != null && button.clickMethod != null)
                {
                    MethodInfo m = button.clickTarget.GetType().GetMethod(button.clickMethod, BindingFlags.Public | BindingFlags.Instance);
                    m.Invoke(button.clickTarget, BindingFlags.DoNotWrapExceptions, null,
                        m.GetParameters().Length == 0 ? null : new object[] { button.clickArgument }, null);
                }
                base.Invoke();
            }
        }
    }
}
