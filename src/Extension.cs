/*
 * Adds a GetActive helper to ToggleGroup that returns the group's first active toggle, or null
 * when no toggle is on.
 */
using UnityEngine.UI;
using System.Linq;
public static class ToggleGroupExtension
{
    public static Toggle GetActive(this ToggleGroup aGroup)
    {
        return aGroup.ActiveToggles().FirstOrDefault();
    }
}
