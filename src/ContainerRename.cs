/*
 * Shows the cart's or ship's piece name as the container title. The Show postfix stores the
 * localized piece name only when the option is on and the container belongs to a Vagon or Ship,
 * and the UpdateContainer postfix writes that name into the title on every update.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
internal static class ContainerRename
{
    private static string _containerName;

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    // ReSharper disable once InconsistentNaming
    private static void InventoryGui_Show(InventoryGui __instance, Container container)
    {
        // Cleared at the start of every Show, so a vehicle's name never carries over to a
        // different container.
        _containerName = null;
        if (!Configs.ContainerRenameForVehicle.Value) { return; }
        if (!container || !container.m_nview) { return; }
        if (!container.m_nview.GetComponent<Vagon>() && !container.m_nview.GetComponent<Ship>()) { return; }

        var piece = container.m_nview.GetComponent<Piece>();
        if (piece)
        {
            _containerName = piece.m_name.Localize();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
    [HarmonyPostfix]
    // ReSharper disable once InconsistentNaming
    private static void InventoryGui_UpdateContainer(InventoryGui __instance)
    {
        if (_containerName != null)
        {
            __instance.m_containerName.text = _containerName;
        }
    }
}
