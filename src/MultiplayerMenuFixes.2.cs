using System.Collections.Generic;
using HarmonyLib;
using RoR2.UI;
using RoR2.RemoteGameBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GamepadFixes;

/// <summary>
/// Harmony postfixes and a prefix that make multiplayer menu controls reachable by gamepad; each
/// catches its own exceptions so a layout change only logs.
/// </summary>
internal static class MultiplayerMenuFixes
{
    const string HostGameButtonName = "HostGameButton";
    const string FilterMainControlName = "MainControl";
    const string CancelActionName = "UICancel";
    const string FilterOutlineName = "Outline for Depth";
    /// <summary>
    /// Instance ids of objects already logged, so repeated OnEnable calls log once per object.
    /// </summary>
    static readonly HashSet<int> loggedObjects = new HashSet<int>();

    // Links the Host Game panel's active controls into one vertical chain ending at the host button.
    internal static void HostGamePanel_OnEnable(HostGamePanelController __instance)
    {
        try
        {
            // The panel's controls are the children of the game mode picker's parent.
            var content = __instance.gameModePicker != null ? __instance.gameModePicker.transform.parent : null;
            if (content == null)
            {
                LogOnce(__instance, "Host Game panel layout not found, its gamepad fix is skipped", true);
                return;
            }
            var chain = new List<Selectable>();
            foreach (Transform child in content)
            {
                var selectable = child.gameObject.activeSelf ? FindSelectable(child) : null;
                if (selectable != null)
                {
                    chain.Add(selectable);
                }
            }
            // The host button lives beside the content, not inside it, and is appended as the
            // chain's last link.
            var hostButton = content.parent != null ? content.parent.Find(HostGameButtonName) : null;
            if (hostButton != null && hostButton.gameObject.activeSelf)
            {
                var preset = hostButton.GetComponent<Selectable>();
                if (preset != null)
                {
                    chain.Add(preset);
                }
            }
            // Explicit links are rebuilt on every enable, so controls shown or hidden since then
            // are picked up.
            LinkVertically(chain);
            // Text box settings are edited with a gamepad through their row button.
            foreach (var row in content.GetComponentsInChildren<SettingsTextBox>(true))
            {
                GamepadTextField.Attach(row.textbox, row.GetComponent<MPButton>());
            }
            LogOnce(__instance, $"Linked {chain.Count} Host Game panel controls for gamepad navigation");
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to fix Host Game panel navigation: {ex}");
        }
    }

    internal static void RemoteGameBrowser_Start(RemoteGameBrowserController __instance)
    {
        try
        {
            var container = __instance.filterControlContainer;
            if (container == null)
            {
                return;
            }
            var enabledMainControls = 0;
            var chain = new List<Selectable>();
            foreach (Transform child in container)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var mainControl = child.Find(FilterMainControlName);
                var selectable = mainControl != null ? mainControl.GetComponent<Selectable>() : null;
                if (selectable == null)
                {
                    continue;
                }
                // Filters are chained even when navigation was already on; the count covers only
                // those switched from None.
                if (EnableNavigation(selectable))
                {
                    enabledMainControls++;
                }
                chain.Add(selectable);
                if (selectable is TMP_InputField field)
                {
                    var outlineTransform = field.transform.Find(FilterOutlineName);
                    GamepadTextField.Attach(field, null, outlineTransform != null
                        ? outlineTransform.GetComponent<Graphic>() : null);
                }
            }
            // Filter links go through VerticalNavLink instead of explicit navigation, so hidden or
            // non-interactable neighbours fall back to Unity's own search.
            VerticalNavLink.Chain(chain);
            // Keeps the selected filter in view while navigating with a gamepad.
            var scrollRect = container.GetComponentInParent<ScrollRect>(true);
            if (scrollRect != null && scrollRect.GetComponent<ScrollToSelection>() == null)
            {
                scrollRect.gameObject.AddComponent<ScrollToSelection>();
            }
            // Game cards that only navigate vertically are switched to automatic navigation.
            var cardParent = __instance.cardPrefab != null ? __instance.cardPrefab.transform.parent : null;
            var enabledCards = 0;
            if (cardParent != null)
            {
                foreach (Transform card in cardParent)
                {
                    var selectable = card.GetComponent<Selectable>();
                    if (selectable != null && selectable.navigation.mode == Navigation.Mode.Vertical)
                    {
                        var navigation = selectable.navigation;
                        navigation.mode = Navigation.Mode.Automatic;
                        selectable.navigation = navigation;
                        enabledCards++;
                    }
                }
            }
            LogOnce(__instance, $"Enabled gamepad navigation on {enabledMainControls} server browser " +
                $"filters and {enabledCards} game cards");
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to fix server browser filter navigation: {ex}");
        }
    }

    internal static void LobbyUserList_Awake(LobbyUserList __instance)
    {
        try
        {
            EnableNavigation(__instance.copyLobbyButton);
            foreach (Transform child in __instance.transform)
            {
                var button = child.GetComponent<MPButton>();
                if (button != null && EnableNavigation(button))
                {
                    LogOnce(button, $"Enabled gamepad navigation on lobby button '{button.name}'");
                }
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to fix lobby panel navigation: {ex}");
        }
    }

    // Skips the cancel action while a gamepad text field is using the cancel input.
    internal static bool HGGamepadInputEvent_Update(HGGamepadInputEvent __instance)
    {
        try
        {
            if (__instance.actionName != CancelActionName)
            {
                return true;
            }
            var locator = __instance.GetComponent<MPEventSystemLocator>();
            // Returning false skips the original Update, so the menu does not also close on the
            // cancel used to leave a text field.
            return !GamepadTextField.IsConsumingCancel(locator != null ? locator.eventSystem : null);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to check gamepad cancel input: {ex}");
            // On an error the original runs, keeping the game's cancel working.
            return true;
        }
    }

    // Shows the hover graphic of a checkbox that is selected with a gamepad.
    internal static void MPToggle_LateUpdate(MPToggle __instance)
    {
        try
        {
            var graphic = __instance.hoverGraphic;
            // An already enabled graphic is left alone, so this only adds the highlight and never
            // hides it.
            if (graphic == null || graphic.enabled)
            {
                return;
            }
            var locator = __instance.GetComponent<MPEventSystemLocator>();
            var eventSystem = locator != null ? locator.eventSystem : null;
            if (eventSystem != null
                && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad
                && eventSystem.currentSelectedGameObject == __instance.gameObject)
            {
                graphic.enabled = true;
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to update checkbox highlight: {ex}");
        }
    }

    static Selectable FindSelectable(Transform row)
    {
        var selectable = row.GetComponent<Selectable>();
        if (selectable != null)
        {
            return selectable;
        }
        // The row's own Selectable wins over any in its children.
        return row.GetComponentInChildren<Selectable>();
    }

    static void LinkVertically(List<Selectable> chain)
    {
        for (var i = 0; i < chain.Count; i++)
        {
            var navigation = chain[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            // The ends of the chain get null, so Explicit mode stops there instead of wrapping.
            navigation.selectOnUp = i > 0 ? chain[i - 1] : null;
            navigation.selectOnDown = i < chain.Count - 1 ? chain[i + 1] : null;
            chain[i].navigation = navigation;
        }
    }

    static bool EnableNavigation(Selectable selectable)
    {
        // Returns true only when the mode changed from None; controls with any navigation keep
        // their setup.
        if (selectable == null || selectable.navigation.mode != Navigation.Mode.None)
        {
            return false;
        }
        var navigation = selectable.navigation;
        navigation.mode = Navigation.Mode.Automatic;
        selectable.navigation = navigation;
        return true;
    }

    static void LogOnce(Object owner, string message, bool error = false)
    {
        // Keyed by instance id, so a destroyed object whose id is reused would not log again.
        if (!loggedObjects.Add(owner.GetInstanceID()))
        {
            return;
        }
        if (error)
        {
            Plugin.Log.LogError(message);
        }
        else
        {
            Plugin.Log.LogInfo(message);
        }
    }
}
