// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvent (UnityEngine.Events): Text, Image and
// Button with onClick. Nothing is drawn; the host reads Text.text and presses buttons.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) { listeners.Add(a); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a click on the button does in Unity: onClick, when active and interactable.</summary>
        public void Press()
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Stand-in for Unity's EventSystem driven by Rewired's input module: when a controller is
    /// attached, its submit action presses the selected uGUI button (the first selected one while
    /// nothing else is).
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public GameObject firstSelectedGameObject;
        public GameObject currentSelectedGameObject;
        public string submitButton = "BtnA";


        void Update()
        {
            if (Rewired.ReInput.controllers.joystickCount == 0) return;
            GameObject target = currentSelectedGameObject != null && currentSelectedGameObject.activeInHierarchy ? currentSelectedGameObject : firstSelectedGameObject;
            if (target == null || !target.activeInHierarchy || !Rewired.ReInput.players.GetPlayer(0).GetButtonDown(submitButton)) return;
            UI.Button button = target.GetComponent<UI.Button>();
            if (button != null) button.Press();
        }
    }
}
