/*
 * Rebuilds gamepad navigation for the item picker's buttons after each refresh. The allocator's
 * list is treated as a grid filled row by row from the upper left. Disabled buttons lose their
 * default-fallback flag until re-enabled, and each enabled button gets explicit links to the
 * nearest enabled neighbor in its row and column. When no column count can be derived, navigation
 * is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HarmonyLib;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace GamepadFixes
{
    internal static class PickupPickerFixes
    {
        /// <summary>
        /// Accessor for the panel's private buttonAllocator field, built on the first refresh.
        /// </summary>
        static AccessTools.FieldRef<PickupPickerPanel, UIElementAllocator<MPButton>> buttonAllocator;
        /// <summary>
        /// IDs of buttons whose fallback flag this class turned off, so only those are turned back
        /// on; buttons that started false stay untouched.
        /// </summary>
        static readonly HashSet<int> fallbackDisabled = new HashSet<int>();

        internal static void PickupPickerPanel_Refresh(PickupPickerPanel __instance)
        {
            try
            {
                if (buttonAllocator == null)
                {
                    buttonAllocator = AccessTools.FieldRefAccess<PickupPickerPanel, UIElementAllocator<MPButton>>(
                        "buttonAllocator");
                }

                ReadOnlyCollection<MPButton> buttons = buttonAllocator(__instance)?.elements;
                if (buttons == null)
                {
                    return;
                }
                foreach (var button in buttons)
                {
                    UpdateFallback(button);
                }

                var columns = GetColumnCount(__instance, buttons.Count);
                if (columns <= 0)
                {
                    return;
                }

                for (var index = 0; index < buttons.Count; index++)
                {
                    var button = buttons[index];
                    // Disabled buttons keep their old links, and the finders never return them, so
                    // no enabled button points to one.
                    if (!button.interactable)
                    {
                        continue;
                    }

                    var navigation = button.navigation;
                    navigation.mode = Navigation.Mode.Explicit;
                    navigation.selectOnLeft = FindInRow(buttons, columns, index, -1);
                    navigation.selectOnRight = FindInRow(buttons, columns, index, 1);
                    navigation.selectOnUp = FindInColumn(buttons, columns, index, -1);
                    navigation.selectOnDown = FindInColumn(buttons, columns, index, 1);
                    button.navigation = navigation;
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError($"Failed to fix item picker navigation: {error}");
            }
        }

        /// <summary>
        /// Returns 0 for grids not filled horizontally from the upper left, or with a flexible
        /// constraint, which tells Refresh to skip linking.
        /// </summary>
        static int GetColumnCount(PickupPickerPanel panel, int buttonCount)
        {
            var grid = panel.gridlayoutGroup;
            if (grid == null)
            {
                return Mathf.Max(1, panel.maxColumnCount);
            }

            if (grid.startAxis != GridLayoutGroup.Axis.Horizontal ||
                grid.startCorner != GridLayoutGroup.Corner.UpperLeft)
            {
                return 0;
            }

            switch (grid.constraint)
            {
                case GridLayoutGroup.Constraint.FixedColumnCount:
                    return Mathf.Max(1, grid.constraintCount);

                case GridLayoutGroup.Constraint.FixedRowCount:
                    var rows = Mathf.Max(1, grid.constraintCount);
                    // Example: 10 buttons in 3 rows gives ceil(3.333 - 0.001) = 4 columns; 9 in 3
                    // rows gives ceil(2.999) = 3. The offset stops an exact division from rounding
                    // up.
                    return Mathf.Max(1, Mathf.CeilToInt(buttonCount / (float)rows - 0.001f));

                default:
                    return 0;
            }
        }

        static void UpdateFallback(MPButton button)
        {
            var id = button.GetInstanceID();
            if (!button.interactable && button.defaultFallbackButton)
            {
                button.defaultFallbackButton = false;
                fallbackDisabled.Add(id);
                return;
            }

            if (button.interactable && fallbackDisabled.Remove(id))
            {
                button.defaultFallbackButton = true;
            }
        }

        static Selectable FindInRow(IList<MPButton> buttons, int columns, int index, int step)
        {
            // Example: with 4 columns and index 6, the row starts at 4. Left checks 5 then 4;
            // right checks 7 and stops at the row's edge or the list's end, without wrapping.
            var row = index - index % columns;
            for (int column = index % columns + step; column >= 0 && column < columns; column += step)
            {
                var candidate = row + column;
                if (candidate >= buttons.Count)
                {
                    break;
                }

                if (buttons[candidate].interactable)
                {
                    return buttons[candidate];
                }
            }
            return null;
        }

        static Selectable FindInColumn(IList<MPButton> buttons, int columns, int index, int step)
        {
            // The first pass looks straight along the column, skipping disabled buttons and the
            // missing slots of a short last row. The second pass takes, row by row, the enabled
            // button nearest in column, with ties going to the leftmost. Example: 4 columns, 10
            // buttons, index 3 moving down: 7 if enabled; otherwise row 2 has no column 3, so it
            // takes the nearest enabled of 4–7, then of 8–9.
            var rows = (buttons.Count + columns - 1) / columns;
            var column = index % columns;
            for (int row = index / columns + step; row >= 0 && row < rows; row += step)
            {
                var exact = row * columns + column;
                if (exact < buttons.Count && buttons[exact].interactable)
                {
                    return buttons[exact];
                }
            }

            for (int row = index / columns + step; row >= 0 && row < rows; row += step)
            {
                Selectable best = null;
                var bestDistance = int.MaxValue;
                for (int otherColumn = 0; otherColumn < columns; otherColumn++)
                {
                    var candidate = row * columns + otherColumn;
                    if (candidate >= buttons.Count)
                    {
                        break;
                    }

                    var distance = Math.Abs(otherColumn - column);
                    if (buttons[candidate].interactable && distance < bestDistance)
                    {
                        best = buttons[candidate];
                        bestDistance = distance;
                    }
                }
                if (best != null)
                {
                    return best;
                }
            }
            return null;
        }
    }
}
