using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

namespace GamepadFixes;

/// <summary>
/// Stores up/down neighbours that the patched FindSelectableOnUp/Down prefer over Unity's search.
/// </summary>
internal class VerticalNavLink : MonoBehaviour
{
    public Selectable up;
    public Selectable down;

    /// <summary>
    /// Reusing an existing component lets a rebuilt list overwrite old links without adding
    /// duplicates.
    /// With wrap, the first control's up is the last control and the last's down the first;
    /// without, the ends are left null.
    /// </summary>
    public static void Chain(List<Selectable> controls, bool wrap)
    {
        for (var i = 0; i < controls.Count; i++)
        {
            var link = controls[i].GetComponent<VerticalNavLink>();
            if (link == null)
            {
                link = controls[i].gameObject.AddComponent<VerticalNavLink>();
            }
            link.up = i > 0 ? controls[i - 1] : null;
            link.down = i < controls.Count - 1 ? controls[i + 1] : null;
        }
        if (wrap && controls.Count > 1)
        {
            controls[0].GetComponent<VerticalNavLink>().up = controls[controls.Count - 1];
            controls[controls.Count - 1].GetComponent<VerticalNavLink>().down = controls[0];
        }
    }

    internal static void Selectable_FindSelectableOnUp(Selectable __instance, ref Selectable __result)
    {
        var link = __instance.GetComponent<VerticalNavLink>();
        // An unusable neighbour leaves Unity's own result, so navigation skips hidden or disabled
        // filters instead of stopping.
        if (link != null && IsUsable(link.up))
        {
            __result = link.up;
        }
    }

    internal static void Selectable_FindSelectableOnDown(Selectable __instance, ref Selectable __result)
    {
        var link = __instance.GetComponent<VerticalNavLink>();
        if (link != null && IsUsable(link.down))
        {
            __result = link.down;
        }
    }

    static bool IsUsable(Selectable target)
    {
        return target != null && target.isActiveAndEnabled && target.IsInteractable();
    }
}
