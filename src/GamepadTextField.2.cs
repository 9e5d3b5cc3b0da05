using HarmonyLib;
using Rewired;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GamepadFixes;

/// <summary>
/// Drives gamepad editing of one input field: editing starts from its row or a submit press, and
/// cancel or up/down ends it and returns selection to the row.
/// </summary>
internal class GamepadTextField : MonoBehaviour
{
    internal static readonly Color HighlightColor = new Color(0.984f, 0.761f, 0.165f, 1f);

    /// <summary>
    /// Cached on first use; the flag is private to TMP_InputField and is reached by name.
    /// </summary>
    static AccessTools.FieldRef<TMP_InputField, bool> shouldActivateNextUpdate;
    /// <summary>
    /// Cancel pressed to leave a field is recorded per event system and frame, so the game's own
    /// cancel action skips that same frame even though the field is already unfocused.
    /// </summary>
    static RoR2.UI.MPEventSystem cancelConsumedBy;
    static int cancelConsumedFrame = -1;
    int activateFrame = -1;

    TMP_InputField field;
    Selectable row;
    Graphic outline;
    Color outlineColor;
    MPEventSystemLocator locator;
    bool wasFocused;

    public static void Attach(TMP_InputField field, MPButton row, Graphic outline = null)
    {
        // A field gets at most one component, so patched OnEnable and Start calls that repeat do
        // not stack click listeners.
        if (field == null || field.GetComponent<GamepadTextField>())
        {
            return;
        }
        var component = field.gameObject.AddComponent<GamepadTextField>();
        component.field = field;
        component.row = row;
        component.outline = outline;
        // The original outline colour is kept so Update can restore it whenever the field is not
        // gamepad-selected.
        component.outlineColor = outline != null ? outline.color : Color.white;
        component.locator = field.GetComponent<MPEventSystemLocator>();
        if (component.locator == null)
        {
            component.locator = field.gameObject.AddComponent<MPEventSystemLocator>();
        }
        if (row != null)
        {
            row.onClick.AddListener(component.BeginEdit);
        }
    }

    // Selecting the field with a gamepad does not start editing by itself; editing starts from its
    // row or from the submit button.
    internal static void TMP_InputField_OnSelect(TMP_InputField __instance)
    {
        var component = __instance.GetComponent<GamepadTextField>();
        if (component == null || !component.IsGamepad(out _))
        {
            return;
        }
        if (shouldActivateNextUpdate == null)
        {
            shouldActivateNextUpdate = AccessTools.FieldRefAccess<TMP_InputField, bool>("m_ShouldActivateNextUpdate");
        }
        // Clearing the pending activation keeps selection from opening the field, so a gamepad can
        // move past it without starting to type.
        shouldActivateNextUpdate(__instance) = false;
    }

    public static bool IsConsumingCancel(MPEventSystem eventSystem)
    {
        if (eventSystem == null)
        {
            return false;
        }
        // Matches only the frame the cancel was recorded in; on the next frame this falls back to
        // checking focus.
        if (cancelConsumedBy == eventSystem && cancelConsumedFrame == Time.frameCount)
        {
            return true;
        }
        var selected = eventSystem.currentSelectedGameObject;
        var component = selected != null ? selected.GetComponent<GamepadTextField>() : null;
        return component != null && component.field != null && component.field.isFocused;
    }

    bool IsGamepad(out MPEventSystem eventSystem)
    {
        eventSystem = locator != null ? locator.eventSystem : null;
        return eventSystem != null && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad;
    }

    void BeginEdit()
    {
        if (!IsGamepad(out var eventSystem))
        {
            return;
        }
        // Selection moves to the field before activating, since Update only acts while the field
        // is the selected object.
        eventSystem.SetSelectedGameObject(field.gameObject);
        field.ActivateInputField();
        activateFrame = Time.frameCount;
    }

    void Update()
    {
        var eventSystem = locator != null ? locator.eventSystem : null;
        // A null player is treated as not selected, which also resets the focus state.
        var selected = field != null && eventSystem != null && eventSystem.player != null
            && eventSystem.currentSelectedGameObject == field.gameObject;
        var gamepad = selected && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad;
        if (outline != null)
        {
            outline.color = gamepad ? HighlightColor : outlineColor;
        }
        if (!selected)
        {
            wasFocused = false;
            activateFrame = -1;
            return;
        }
        var player = eventSystem.player;
        // While focused, only gamepad input is handled; mouse or keyboard editing is left to the
        // field.
        if (field.isFocused)
        {
            wasFocused = true;
            activateFrame = -1;
            if (!gamepad)
            {
                return;
            }
            // Rewired action ids read from the player; 15 is used as cancel, 13 as up/down, 14 as
            // submit.
            var cancel = player.GetButtonDown(15);
            if (cancel || player.GetButtonDown(13) || player.GetNegativeButtonDown(13))
            {
                if (cancel)
                {
                    cancelConsumedBy = eventSystem;
                    cancelConsumedFrame = Time.frameCount;
                }
                // Focus is dropped before reselecting the row so the row does not receive a
                // selection while the field is still editing.
                field.DeactivateInputField(false);
                ReturnToRow(eventSystem);
            }
            return;
        }
        if (!gamepad)
        {
            return;
        }
        // Either the field was focused and lost focus by other means, or activation did not take
        // within two frames after it was requested (e.g. requested at frame 100, still unfocused
        // at 103); both return to the row.
        if (wasFocused || (activateFrame >= 0 && Time.frameCount > activateFrame + 2))
        {
            ReturnToRow(eventSystem);
            return;
        }
        // Fields without a row, such as browser filters, start editing from submit pressed on the
        // field itself.
        if (row == null && player.GetButtonDown(14))
        {
            field.ActivateInputField();
            activateFrame = Time.frameCount;
        }
    }

    void ReturnToRow(MPEventSystem eventSystem)
    {
        wasFocused = false;
        activateFrame = -1;
        if (row != null)
        {
            eventSystem.SetSelectedGameObject(row.gameObject);
        }
    }
}
