using System.Reflection;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace GamepadFixes;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGUID = "com.calmeto.GamepadFixes";
    public const string PluginName = "GamepadFixes";
    public const string PluginVersion = "1.0.1";

    const string GameModeSettingName = "gamemode";

    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> TextBoxDiagnostics;

    Harmony harmony;

    public void Awake()
    {
        Log = Logger;
        harmony = new Harmony(PluginGUID);
        TextBoxDiagnostics = Config.Bind("Diagnostics", "TextBoxDiagnostics", false,
            "Logs each change of a selected text box's state and how many characters reached the game, never the text.");

        // Initialize and OnEnable both route here, so the picker is fixed whichever runs last
        // after its choices are set up.
        TryPatch(AccessTools.Method(typeof(CarouselController), "Initialize"),
            typeof(Plugin), nameof(OnCarouselReady));
        TryPatch(AccessTools.Method(typeof(BaseSettingsControl), "OnEnable"),
            typeof(Plugin), nameof(OnCarouselReady));
        TryPatch(AccessTools.Method(typeof(HostGamePanelController), "OnEnable"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.HostGamePanel_OnEnable));
        TryPatch(AccessTools.Method(typeof(RoR2.RemoteGameBrowser.RemoteGameBrowserController), "Start"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.RemoteGameBrowser_Start));
        TryPatch(AccessTools.Method(typeof(LobbyUserList), "Awake"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.LobbyUserList_Awake));
        TryPatch(AccessTools.Method(typeof(HGGamepadInputEvent), "Update"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.HGGamepadInputEvent_Update), prefix: true);
        TryPatch(AccessTools.Method(typeof(MPToggle), "LateUpdate"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.MPToggle_LateUpdate));
        TryPatch(AccessTools.Method(typeof(TMP_InputField), "OnSelect"),
            typeof(GamepadTextField), nameof(GamepadTextField.TMP_InputField_OnSelect));
        TryPatch(AccessTools.Method(typeof(Selectable), "FindSelectableOnUp"),
            typeof(VerticalNavLink), nameof(VerticalNavLink.Selectable_FindSelectableOnUp));
        TryPatch(AccessTools.Method(typeof(Selectable), "FindSelectableOnDown"),
            typeof(VerticalNavLink), nameof(VerticalNavLink.Selectable_FindSelectableOnDown));
        TryPatch(AccessTools.Method(typeof(LobbyUserList), "RebuildPlayers"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.LobbyUserList_RebuildPlayers));
        TryPatch(AccessTools.Method(typeof(RoR2.UI.MainMenu.MultiplayerMenuController), "Awake"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.MultiplayerMenu_Awake));
        TryPatch(AccessTools.Method(typeof(RoR2.UI.MainMenu.LocalMultiplayerMenuController), "Awake"),
            typeof(MultiplayerMenuFixes), nameof(MultiplayerMenuFixes.LocalMultiplayerMenu_Awake));
        TryPatch(AccessTools.Method(typeof(MPButton), "OnPointerEnter"),
            typeof(GamepadTextField), nameof(GamepadTextField.MPButton_OnPointerEnter), prefix: true);
        TryPatch(AccessTools.Method(typeof(MPControlHelper), "OnPointerEnter"),
            typeof(GamepadTextField), nameof(GamepadTextField.MPControlHelper_OnPointerEnter), prefix: true);
        TryPatch(AccessTools.Method(typeof(PickupPickerPanel), "Refresh"),
            typeof(PickupPickerFixes), nameof(PickupPickerFixes.PickupPickerPanel_Refresh));
    }

    void TryPatch(MethodBase original, System.Type patchClass, string patchName, bool prefix = false)
    {
        // Falls back to the patch name because a missing target has no name to report.
        var name = original != null ? $"{original.DeclaringType?.Name}.{original.Name}" : patchName;
        try
        {
            if (original == null)
            {
                // Thrown so a missing target takes the same log path as a failed patch.
                throw new System.MissingMethodException("Target method not found (the game may have changed)");
            }
            var patch = new HarmonyMethod(AccessTools.Method(patchClass, patchName));
            if (prefix)
            {
                harmony.Patch(original, prefix: patch);
            }
            else
            {
                harmony.Patch(original, postfix: patch);
            }
        }
        catch (System.Exception ex)
        {
            Log.LogError($"Could not patch '{name}', its gamepad fix will not apply: {ex.Message}");
        }
    }

    static void OnCarouselReady(BaseSettingsControl __instance)
    {
        try
        {
            // The OnEnable patch covers every settings control; only the game mode carousel is
            // changed.
            if (__instance is CarouselController && __instance.settingName == GameModeSettingName)
            {
                MakeReachable(__instance.GetComponent<Selectable>());
            }
        }
        catch (System.Exception ex)
        {
            Log.LogError($"Failed to fix game mode picker navigation: {ex}");
        }
    }

    static void MakeReachable(Selectable picker)
    {
        if (picker == null || picker.transform.parent == null)
        {
            return;
        }
        var navigation = picker.navigation;
        var previous = FindNavigableSibling(picker, -1);
        // Skipped when the previous control already points down at the picker, so repeated calls
        // do not relink it.
        if (previous != null && previous.navigation.mode == Navigation.Mode.Explicit
            && previous.navigation.selectOnDown != picker)
        {
            // Slot the picker into the explicit chain, between the previous control and whatever
            // followed it.
            var previousNavigation = previous.navigation;
            // Uses the previous control's existing down link as the picker's next; if it had none,
            // the next navigable sibling.
            var next = previousNavigation.selectOnDown != null
                ? previousNavigation.selectOnDown
                : FindNavigableSibling(picker, 1);
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = previous;
            navigation.selectOnDown = next;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            picker.navigation = navigation;
            previousNavigation.selectOnDown = picker;
            previous.navigation = previousNavigation;
            // The next control's up link is only moved when it pointed at the previous control,
            // leaving other explicit layouts alone.
            if (next != null && next.navigation.mode == Navigation.Mode.Explicit
                && next.navigation.selectOnUp == previous)
            {
                var nextNavigation = next.navigation;
                nextNavigation.selectOnUp = picker;
                next.navigation = nextNavigation;
            }
            Log.LogInfo($"Linked game mode picker '{picker.name}' between " +
                $"'{previous.name}' and '{(next != null ? next.name : "nothing")}'");
        }
        else if (navigation.mode == Navigation.Mode.None)
        {
            // Without an explicit chain, Vertical mode lets Unity find neighbours by position;
            // modes other than None are left unchanged.
            navigation.mode = Navigation.Mode.Vertical;
            picker.navigation = navigation;
            Log.LogInfo($"Enabled vertical navigation on game mode picker '{picker.name}'");
        }
    }

    static Selectable FindNavigableSibling(Selectable picker, int step)
    {
        var parent = picker.transform.parent;
        // Walks siblings in one direction, step -1 or 1, skipping inactive controls and those with
        // navigation off.
        for (var i = picker.transform.GetSiblingIndex() + step; i >= 0 && i < parent.childCount; i += step)
        {
            var sibling = parent.GetChild(i).GetComponent<Selectable>();
            if (sibling != null && sibling.gameObject.activeSelf && sibling.navigation.mode != Navigation.Mode.None)
            {
                return sibling;
            }
        }
        return null;
    }
}
