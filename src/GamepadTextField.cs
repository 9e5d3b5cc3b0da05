/*
 * Lets a gamepad edit TMP text fields in two steps: selecting a field only highlights it, and a
 * row click or a submit press starts typing. Attach adds one controller per field and wires the
 * row's click to BeginEdit. The static hooks stop TMP from activating on plain selection and
 * report when hover or cancel handling should stand down. Each frame, Update colors the outline,
 * reads the Rewired player's cancel and horizontal presses while typing, and hands selection back
 * to the row when typing ends.
 */
using HarmonyLib;
using Rewired;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GamepadFixes
{
    internal class GamepadTextField : MonoBehaviour
    {
        internal static readonly Color HighlightColor =
            new Color(0.984f, 0.761f, 0.165f, 1f);

        const int UIHorizontalActionId = 13;
        const int UISubmitActionId = 14;
        const int UICancelActionId = 15;

        static AccessTools.FieldRef<TMP_InputField, bool> shouldActivateNextUpdate;

        /// <summary>
        /// A single shared record of the last cancel press that closed a field: its frame and its
        /// event system. A later press from any event system replaces it.
        /// </summary>
        static int cancelConsumedFrame = -1;
        static MPEventSystem cancelConsumedBy;

        TMP_InputField field;
        Selectable row;
        Graphic outline;
        Color outlineColor;
        MPEventSystemLocator locator;

        /// <summary>
        /// wasFocused marks that typing happened since selection, and activateFrame holds the frame
        /// BeginEdit asked TMP to activate, or -1 when none is pending. Update uses both to decide
        /// when to hand selection back.
        /// </summary>
        bool wasFocused;
        int activateFrame = -1;
        string lastDiagnostic;
        bool diagnosticWasSelected;

        /// <summary>
        /// Does nothing for a null field or one that already has a controller, so repeated calls
        /// add nothing twice. The outline's current color is kept to restore when gamepad focus
        /// leaves.
        /// </summary>
        public static void Attach(TMP_InputField field, MPButton row, Graphic outline = null)
        {
            if (field == null || field.GetComponent<GamepadTextField>() != null)
            {
                return;
            }

            var controller = field.gameObject.AddComponent<GamepadTextField>();
            controller.field = field;
            controller.row = row;
            controller.outline = outline;
            controller.outlineColor = outline != null ? outline.color : Color.white;
            controller.locator = field.GetComponent<MPEventSystemLocator>();
            if (controller.locator == null)
            {
                controller.locator = field.gameObject.AddComponent<MPEventSystemLocator>();
            }

            if (row != null)
            {
                // With a row, editing starts from the row's click. Update checks submit itself
                // only when row is null.
                row.onClick.AddListener(controller.BeginEdit);
            }
        }

        /// <summary>
        /// Under gamepad input, clears TMP_InputField's private m_ShouldActivateNextUpdate flag, so
        /// that selection alone does not open the field. BeginEdit then activates it explicitly.
        /// </summary>
        internal static void TMP_InputField_OnSelect(TMP_InputField __instance)
        {
            var controller = __instance.GetComponent<GamepadTextField>();
            if (controller == null || !controller.IsGamepad(out _))
            {
                return;
            }

            if (shouldActivateNextUpdate == null)
            {
                shouldActivateNextUpdate =
                    AccessTools.FieldRefAccess<TMP_InputField, bool>("m_ShouldActivateNextUpdate");
            }

            shouldActivateNextUpdate(__instance) = false;
        }

        /// <summary>
        /// True while this event system's selected field is being typed into, or during the frame
        /// in which Update closed a field with cancel. After DeactivateInputField the field is no
        /// longer focused, so the frame record is what keeps later checks in that frame counting
        /// the press as used.
        /// </summary>
        public static bool IsConsumingCancel(MPEventSystem eventSystem)
        {
            return (eventSystem != null && cancelConsumedBy == eventSystem
                                        && cancelConsumedFrame == Time.frameCount) || IsEditing(eventSystem);
        }

        static bool IsEditing(MPEventSystem eventSystem)
        {
            var selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            var controller = selected != null ? selected.GetComponent<GamepadTextField>() : null;
            return controller != null && controller.field != null && controller.field.isFocused;
        }

        /// <summary>
        /// Returns false while the event system is typing into one of these fields, so hover
        /// handling can be skipped during editing.
        /// </summary>
        internal static bool MPButton_OnPointerEnter(MPButton __instance)
        {
            return !IsEditing(__instance.eventSystem);
        }

        internal static bool MPControlHelper_OnPointerEnter(ref MPControlHelper __instance)
        {
            return !IsEditing(__instance.eventSystem);
        }

        bool IsGamepad(out MPEventSystem eventSystem)
        {
            eventSystem = locator != null ? locator.eventSystem : null;
            return eventSystem != null && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad;
        }

        /// <summary>
        /// Acts only under gamepad input. The recorded frame lets Update give up if TMP has not
        /// focused the field soon after.
        /// </summary>
        void BeginEdit()
        {
            if (!IsGamepad(out var eventSystem))
            {
                return;
            }

            eventSystem.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            activateFrame = Time.frameCount;
        }

        void Update()
        {
            var eventSystem = locator != null ? locator.eventSystem : null;
            var selected = field != null && eventSystem != null && eventSystem.player != null &&
                           eventSystem.currentSelectedGameObject == field.gameObject;
            var gamepadFocused = selected && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad;

            if (Plugin.TextBoxDiagnostics.Value)
            {
                LogDiagnostics(eventSystem, selected);
            }

            if (outline != null)
            {
                outline.color = gamepadFocused ? HighlightColor : outlineColor;
            }

            if (!selected)
            {
                wasFocused = false;
                activateFrame = -1;
                return;
            }

            var player = eventSystem.player;
            // While typing, cancel or either horizontal direction closes the field and reselects
            // the row. Non-gamepad input leaves it open.
            if (field.isFocused)
            {
                wasFocused = true;
                activateFrame = -1;
                if (!gamepadFocused)
                {
                    return;
                }

                var cancel = player.GetButtonDown(UICancelActionId);
                if (cancel || player.GetButtonDown(UIHorizontalActionId) ||
                    player.GetNegativeButtonDown(UIHorizontalActionId))
                {
                    if (cancel)
                    {
                        cancelConsumedBy = eventSystem;
                        cancelConsumedFrame = Time.frameCount;
                    }

                    field.DeactivateInputField();
                    ReturnToRow(eventSystem);
                }
                return;
            }

            if (!gamepadFocused)
            {
                return;
            }

            // TMP releases the field when Return ends the name. If capture never started, do not trap navigation.
            if (wasFocused || (activateFrame >= 0 && Time.frameCount > activateFrame + 2))
            {
                ReturnToRow(eventSystem);
                return;
            }

            if (row == null && player.GetButtonDown(UISubmitActionId))
            {
                BeginEdit();
            }
        }

        /// <summary>
        /// Logs only when the state text changes, plus one line on the frame selection is lost,
        /// then stays quiet until the next selection. Without a row, the parent's name labels the
        /// log.
        /// </summary>
        void LogDiagnostics(MPEventSystem eventSystem, bool selected)
        {
            if (!selected && !diagnosticWasSelected)
            {
                return;
            }

            var controlName = row != null ? row.name : field.transform.parent.name;
            var selectedObject = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            var state = selected
                ? $"selected, typing={field.isFocused}, windowFocused={Application.isFocused}, input={eventSystem.currentInputSource}"
                : "lost selection to '" + (selectedObject != null ? selectedObject.name : "nothing") + "'";

            if (state != lastDiagnostic)
            {
                Plugin.Log.LogInfo($"[Text box {controlName}] {state}");
                lastDiagnostic = state;
            }

            if (selected && !string.IsNullOrEmpty(Input.inputString))
            {
                Plugin.Log.LogInfo($"[Text box {controlName}] {Input.inputString.Length} character(s) reached the game this frame");
            }

            diagnosticWasSelected = selected;
        }

        /// <summary>
        /// With no row, selection stays on the field and only the pending state resets, so a later
        /// submit can start editing again.
        /// </summary>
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
}
