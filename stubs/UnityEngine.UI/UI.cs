// Stand-in for UnityEngine.UI (uGUI): Image, RawImage, Text, Toggle, Button, layout groups holding their state; nothing is drawn or laid out.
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
        public bool isOn;
    }

    public class VerticalLayoutGroup : MonoBehaviour { }

    public class HorizontalLayoutGroup : MonoBehaviour { }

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
