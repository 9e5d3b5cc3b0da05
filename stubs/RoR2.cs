// Stand-in for the game's own classes (RoR2, RoR2.UI, RoR2.UI.MainMenu, RoR2.RemoteGameBrowser),
// which can't be had here. Each keeps the members that the plug-in patches or reads, with the
// game's plain behaviour around them; the menus' own set-up, which the plug-in only follows, is
// left to the host that builds them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace RoR2
{
    public class ChildLocator : MonoBehaviour
    {
        public Transform FindChild(string childName) =>
            GetComponentsInChildren<Transform>(true).FirstOrDefault(child => child.name == childName);
    }
}

namespace RoR2.UI
{
    public class MPEventSystem : EventSystem
    {
        public enum InputSource { MouseAndKeyboard, Gamepad }

        public InputSource currentInputSource;
        public Player player;
    }

    public class MPEventSystemLocator : MonoBehaviour
    {
        public MPEventSystem eventSystem => EventSystem.current as MPEventSystem;
    }

    public class MPButton : Button
    {
        public bool defaultFallbackButton;

        public MPEventSystem eventSystem => EventSystem.current as MPEventSystem;

        /// <summary>The pointer moving onto the button selects it.</summary>
        public void OnPointerEnter() => eventSystem?.SetSelectedGameObject(gameObject);
    }

    /// <summary>Pointer handling that the game's toggles and sliders share.</summary>
    public struct MPControlHelper
    {
        public Selectable owner;

        public MPEventSystem eventSystem => EventSystem.current as MPEventSystem;

        public void OnPointerEnter() => eventSystem?.SetSelectedGameObject(owner.gameObject);
    }

    public class MPToggle : Toggle
    {
        public Graphic hoverGraphic;

        /// <summary>The game shows the hover graphic only under the pointer; this host has no pointer over it.</summary>
        void LateUpdate()
        {
            if (hoverGraphic != null)
            {
                hoverGraphic.enabled = false;
            }
        }
    }

    /// <summary>Runs its event when its action's button is down, such as the menu's cancel.</summary>
    public class HGGamepadInputEvent : MonoBehaviour
    {
        public string actionName;
        public UnityEvent actionEvent = new UnityEvent();

        void Update()
        {
            var eventSystem = GetComponent<MPEventSystemLocator>()?.eventSystem;
            if (eventSystem?.player != null && eventSystem.player.GetButtonDown(actionName))
            {
                actionEvent.Invoke();
            }
        }
    }

    public class BaseSettingsControl : MonoBehaviour
    {
        public string settingName;

        void OnEnable()
        {
        }
    }

    public class CarouselController : BaseSettingsControl
    {
        public void Initialize()
        {
        }
    }

    public class SettingsTextBox : BaseSettingsControl
    {
        public TMP_InputField textbox;
    }

    public class ScrollToSelection : MonoBehaviour
    {
    }

    public class HostGamePanelController : MonoBehaviour
    {
        public CarouselController gameModePicker;

        void OnEnable()
        {
        }
    }

    public class LobbyUserList : MonoBehaviour
    {
        public MPButton copyLobbyButton;
        public MPButton leaveLobbyButton;
        public Transform playerListContainer;

        void Awake()
        {
        }

        /// <summary>The game calls this when players join or leave; the host has placed their rows.</summary>
        public void RebuildPlayers()
        {
        }
    }

    /// <summary>Adds elements of T as children of its container until it holds as many as asked for.</summary>
    public class UIElementAllocator<T> where T : Component, new()
    {
        readonly Transform container;
        readonly List<T> allocated = new List<T>();

        public UIElementAllocator(Transform container)
        {
            this.container = container;
            elements = allocated.AsReadOnly();
        }

        public ReadOnlyCollection<T> elements { get; }

        public void AllocateElements(int count)
        {
            while (allocated.Count < count)
            {
                var element = new GameObject(typeof(T).Name + allocated.Count).AddComponent<T>();
                element.transform.parent = container;
                allocated.Add(element);
            }
        }
    }

    public class PickupPickerPanel : MonoBehaviour
    {
        public GridLayoutGroup gridlayoutGroup;
        public int maxColumnCount;
        UIElementAllocator<MPButton> buttonAllocator;
        bool[] options = new bool[0];

        void Awake() => buttonAllocator = new UIElementAllocator<MPButton>(transform);

        /// <summary>One button per option; an option that can't be picked gets a button that is not interactable.</summary>
        public void SetPickupOptions(bool[] available)
        {
            options = available;
            Refresh();
        }

        void Refresh()
        {
            buttonAllocator.AllocateElements(options.Length);
            for (var i = 0; i < options.Length; i++)
            {
                buttonAllocator.elements[i].interactable = options[i];
            }
        }
    }
}

namespace RoR2.UI.MainMenu
{
    public class MultiplayerMenuController : MonoBehaviour
    {
        public CarouselController gameModePicker;
        public MPButton backButton;

        void Awake()
        {
        }
    }

    public class LocalMultiplayerMenuController : MonoBehaviour
    {
        public CarouselController gameModePicker;
        public MPButton backButton;

        void Awake()
        {
        }
    }
}

namespace RoR2.RemoteGameBrowser
{
    public class RemoteGameBrowserController : MonoBehaviour
    {
        public Transform filterControlContainer;
        public GameObject cardPrefab;

        void Start()
        {
        }
    }
}
