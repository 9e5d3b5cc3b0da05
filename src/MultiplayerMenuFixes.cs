/*
 * Adjusts gamepad navigation on the multiplayer menus; each static method takes __instance from
 * the menu type it handles. Host panel controls and menu columns get explicit or chained up/down
 * links, while browser filters, lobby buttons and game cards get automatic navigation or a
 * VerticalNavLink chain. Text fields get a GamepadTextField. Two further hooks hold back UICancel
 * while a field uses it and turn a toggle's hover graphic on under gamepad selection. Each hook
 * catches and logs its own exceptions.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GamepadFixes
{
    internal static class MultiplayerMenuFixes
    {
        const string HostGameButtonName = "HostGameButton";
        const string FilterMainControlName = "MainControl";
        const string CancelActionName = "UICancel";
        const string FilterOutlineName = "Outline for Depth";
        static readonly string[] LobbyRowButtonNames = { "InviteButton", "PromoteButton", "VoiceButton" };
        /// <summary>
        /// Instance IDs LogOnce has already logged for. It is never cleared here, so each object
        /// logs at most once.
        /// </summary>
        static readonly HashSet<int> loggedObjects = new HashSet<int>();
        /// <summary>
        /// Player-row count last seen per LobbyUserList instance ID, used to skip re-chaining when
        /// the count is unchanged.
        /// </summary>
        static readonly Dictionary<int, int> lobbyRowCounts = new Dictionary<int, int>();

        /// <summary>
        /// Runs on every enable and rebuilds links from the children active at that moment. Only a
        /// panel's first enable logs.
        /// </summary>
        internal static void HostGamePanel_OnEnable(HostGamePanelController __instance)
        {
            try
            {
                var layout = __instance.gameModePicker != null
                    ? __instance.gameModePicker.transform.parent
                    : null;
                if (layout == null)
                {
                    LogOnce(__instance, "Host Game panel layout not found, its gamepad fix is skipped", true);
                    return;
                }

                var selectables = new List<Selectable>();
                foreach (Transform child in layout)
                {
                    // Inactive rows are skipped so that up and down pass over hidden controls.
                    var selectable = child.gameObject.activeSelf ? FindSelectable(child) : null;
                    if (selectable != null)
                    {
                        selectables.Add(selectable);
                    }
                }

                // The host button is a sibling of the layout, not a child, and goes last so down
                // from the final row reaches it.
                var hostButton = layout.parent != null
                    ? layout.parent.Find(HostGameButtonName)
                    : null;
                if (hostButton != null && hostButton.gameObject.activeSelf)
                {
                    var selectable = hostButton.GetComponent<Selectable>();
                    if (selectable != null)
                    {
                        selectables.Add(selectable);
                    }
                }
                LinkVertically(selectables);

                // Includes inactive text boxes. Attach skips fields already handled, so repeated
                // enables add no second controller.
                foreach (var textBox in layout.GetComponentsInChildren<SettingsTextBox>(true))
                {
                    GamepadTextField.Attach(textBox.textbox, textBox.GetComponent<MPButton>());
                }

                LogOnce(__instance, $"Linked {selectables.Count} Host Game panel controls for gamepad navigation");
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix Host Game panel navigation: {error}");
            }
        }

        internal static void RemoteGameBrowser_Start(RoR2.RemoteGameBrowser.RemoteGameBrowserController __instance)
        {
            try
            {
                var container = __instance.filterControlContainer;
                if (container == null)
                {
                    return;
                }

                var enabledFilters = 0;
                var filters = new List<Selectable>();
                foreach (Transform child in container)
                {
                    if (!child.gameObject.activeSelf)
                    {
                        continue;
                    }

                    var main = child.Find(FilterMainControlName);
                    var selectable = main != null ? main.GetComponent<Selectable>() : null;
                    if (selectable == null)
                    {
                        continue;
                    }

                    // Counts only filters whose navigation was None. Every filter found joins the
                    // chain either way.
                    if (EnableNavigation(selectable))
                    {
                        enabledFilters++;
                    }
                    filters.Add(selectable);

                    // Filter fields have no row button, so GamepadTextField starts editing on
                    // submit itself. It highlights the outline child when one exists.
                    if (selectable is TMP_InputField field)
                    {
                        var outline = field.transform.Find(FilterOutlineName);
                        GamepadTextField.Attach(field, null,
                            outline != null ? outline.GetComponent<Graphic>() : null);
                    }
                }
                VerticalNavLink.Chain(filters, false);

                // Searches parents, inactive ones included, and adds ScrollToSelection at most
                // once per scroll view.
                var scrollRect = container.GetComponentInParent<ScrollRect>(true);
                if (scrollRect != null && scrollRect.GetComponent<ScrollToSelection>() == null)
                {
                    scrollRect.gameObject.AddComponent<ScrollToSelection>();
                }

                var enabledCards = 0;
                var cardLayout = __instance.cardPrefab != null
                    ? __instance.cardPrefab.transform.parent
                    : null;
                // Only cards present under the prefab's parent at Start are seen, and only those
                // in Vertical mode are switched to Automatic and counted.
                if (cardLayout != null)
                {
                    foreach (Transform child in cardLayout)
                    {
                        var card = child.GetComponent<Selectable>();
                        if (card != null && card.navigation.mode == Navigation.Mode.Vertical)
                        {
                            var navigation = card.navigation;
                            navigation.mode = Navigation.Mode.Automatic;
                            card.navigation = navigation;
                            enabledCards++;
                        }
                    }
                }

                LogOnce(__instance, $"Enabled gamepad navigation on {enabledFilters} server browser filters and {enabledCards} game cards");
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix server browser filter navigation: {error}");
            }
        }

        /// <summary>
        /// Enables navigation on the copy-lobby button and on each direct child MPButton whose mode
        /// was None. A log line is written once per changed child button.
        /// </summary>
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
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix lobby panel navigation: {error}");
            }
        }

        /// <summary>
        /// Relinks only when the player-row count differs from the last call for this list. The
        /// count is stored before linking begins.
        /// </summary>
        internal static void LobbyUserList_RebuildPlayers(LobbyUserList __instance)
        {
            try
            {
                var rows = __instance.playerListContainer.childCount;
                if (lobbyRowCounts.TryGetValue(__instance.GetInstanceID(), out var previous) && previous == rows)
                {
                    return;
                }
                lobbyRowCounts[__instance.GetInstanceID()] = rows;

                // Chain order is the list's own child buttons, then each row's invite, promote and
                // voice buttons from its ChildLocator, then every button beside leave-lobby.
                // Example: two rows add up to six row buttons between header and footer; AddButton
                // drops missing or repeated ones.
                var chain = new List<Selectable>();
                foreach (Transform child in __instance.transform)
                {
                    AddButton(chain, child);
                }
                foreach (Transform row in __instance.playerListContainer)
                {
                    var locator = row.GetComponent<ChildLocator>();
                    if (locator == null)
                    {
                        continue;
                    }
                    foreach (var name in LobbyRowButtonNames)
                    {
                        AddButton(chain, locator.FindChild(name));
                    }
                }

                var footer = __instance.leaveLobbyButton != null
                    ? __instance.leaveLobbyButton.transform.parent
                    : null;
                if (footer != null)
                {
                    foreach (Transform child in footer)
                    {
                        AddButton(chain, child);
                    }
                }

                VerticalNavLink.Chain(chain, false);

                var scrollRect = __instance.playerListContainer.GetComponentInParent<ScrollRect>(true);
                if (scrollRect != null && scrollRect.GetComponent<ScrollToSelection>() == null)
                {
                    scrollRect.gameObject.AddComponent<ScrollToSelection>();
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix lobby player list navigation: {error}");
            }
        }

        internal static void MultiplayerMenu_Awake(MultiplayerMenuController __instance)
        {
            ChainMenuColumn(__instance.gameModePicker, __instance.backButton);
        }

        internal static void LocalMultiplayerMenu_Awake(LocalMultiplayerMenuController __instance)
        {
            ChainMenuColumn(__instance.gameModePicker, __instance.backButton);
        }

        /// <summary>
        /// Chains the MPButtons directly under the game mode picker's parent, then the back button,
        /// passing true unlike the lobby and browser chains. A back button already in the layout is
        /// kept once.
        /// </summary>
        static void ChainMenuColumn(CarouselController gameModePicker, MPButton backButton)
        {
            try
            {
                var layout = gameModePicker != null ? gameModePicker.transform.parent : null;
                if (layout == null)
                {
                    return;
                }

                var chain = new List<Selectable>();
                foreach (Transform child in layout)
                {
                    AddButton(chain, child);
                }
                if (backButton != null)
                {
                    AddButton(chain, backButton.transform);
                }
                VerticalNavLink.Chain(chain, true);
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix multiplayer menu navigation: {error}");
            }
        }

        /// <summary>
        /// Checks the target itself, not its descendants. A null target adds nothing, and Contains
        /// keeps each button once.
        /// </summary>
        static void AddButton(List<Selectable> controls, Transform target)
        {
            var button = target != null ? target.GetComponent<MPButton>() : null;
            if (button != null && !controls.Contains(button))
            {
                controls.Add(button);
            }
        }

        /// <summary>
        /// Returns false only for the UICancel event while GamepadTextField is using cancel for
        /// this object's event system. Other actions, and any error, return true.
        /// </summary>
        internal static bool HGGamepadInputEvent_Update(HGGamepadInputEvent __instance)
        {
            try
            {
                if (__instance.actionName != CancelActionName)
                {
                    return true;
                }

                var locator = __instance.GetComponent<MPEventSystemLocator>();
                return !GamepadTextField.IsConsumingCancel(locator != null ? locator.eventSystem : null);
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to check gamepad cancel input: {error}");
                return true;
            }
        }

        /// <summary>
        /// Enables the hover graphic when the toggle is gamepad-selected and the graphic is off.
        /// This method never disables it.
        /// </summary>
        internal static void MPToggle_LateUpdate(MPToggle __instance)
        {
            try
            {
                var hover = __instance.hoverGraphic;
                if (hover == null || hover.enabled)
                {
                    return;
                }

                var locator = __instance.GetComponent<MPEventSystemLocator>();
                var eventSystem = locator != null ? locator.eventSystem : null;
                if (eventSystem != null && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad &&
                    eventSystem.currentSelectedGameObject == __instance.gameObject)
                {
                    hover.enabled = true;
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to update checkbox highlight: {error}");
            }
        }

        /// <summary>
        /// Prefers a Selectable on the row itself, else the first one found among active
        /// descendants.
        /// </summary>
        static Selectable FindSelectable(Transform row)
        {
            var selectable = row.GetComponent<Selectable>();
            return selectable != null ? selectable : row.GetComponentInChildren<Selectable>();
        }

        /// <summary>
        /// Explicit links without wrap. Example: [A, B, C] gives A up=null, down=B; B up=A, down=C;
        /// C down=null. Left and right keep their previous values.
        /// </summary>
        static void LinkVertically(List<Selectable> chain)
        {
            for (var i = 0; i < chain.Count; i++)
            {
                var navigation = chain[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = i > 0 ? chain[i - 1] : null;
                navigation.selectOnDown = i < chain.Count - 1 ? chain[i + 1] : null;
                chain[i].navigation = navigation;
            }
        }

        /// <summary>
        /// Changes only controls whose mode is None, and returns true exactly when it did.
        /// Navigation is a struct, so the changed copy must be assigned back.
        /// </summary>
        static bool EnableNavigation(Selectable selectable)
        {
            if (selectable == null || selectable.navigation.mode != Navigation.Mode.None)
            {
                return false;
            }

            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Automatic;
            selectable.navigation = navigation;
            return true;
        }

        /// <summary>
        /// Keyed on the owner, not the message, so a second message for the same object is dropped
        /// whatever its level.
        /// </summary>
        static void LogOnce(UnityEngine.Object owner, string message, bool error = false)
        {
            if (!loggedObjects.Add(owner.GetInstanceID()))
            {
                return;
            }

            if (error)
            {
                Plugin.Log.LogError(message);
                return;
            }

            Plugin.Log.LogInfo(message);
        }
    }
}
