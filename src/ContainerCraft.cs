/*
 * Lets building and crafting draw on materials in an open container, or in an attached cart, in
 * addition to the player's inventory. In the requirement checks and recipe UI,
 * Inventory.CountItems is swapped for a version that adds the container's count. In
 * ConsumeResources, Inventory.RemoveItem is swapped for one that takes any shortfall from the
 * container. ContainerInventory supplies that container on each access. Recipes needing only one
 * ingredient are counted from the player alone, using a flag set around HaveRequirementItems or
 * the GUI's selected recipe.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace ZenConstruction.Section;

[HarmonyPatch]
internal static class ContainerCraft
{
    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Player_ConsumeResources(IEnumerable<CodeInstruction> codes)
    {
        // Targets only the (string, int, int, bool) overload, and every call to it in
        // ConsumeResources is rerouted.
        var original = AccessTools.Method(typeof(Inventory), nameof(Inventory.RemoveItem), new[]
        {
            typeof(string),
            typeof(int),
            typeof(int),
            typeof(bool)
        });

        var intercept = new System.Action<Inventory, string, int, int, bool>(RemoveItem_Intercept);
        
        return Transpilers.MethodReplacer(codes, original, intercept.Method);
    }

    private static void RemoveItem_Intercept(Inventory playerInv, string name, int amount, int itemQuality,
                                             bool worldLevelBased)
    {
        // With both options off, the call behaves exactly like the replaced one.
        if (!Configs.ContainerOpenCraft.Value && !Configs.CanBuildFromCart)
        {
            playerInv.RemoveItem(name, amount, itemQuality, worldLevelBased);
            return;
        }

        Zen.Logging<Plugin>.Info($"Removing {name} x{amount} from player inventory");
        // Counted before removal so the shortfall can be computed. For example, asking for 10 with
        // 3 in the inventory requests 7 from the container; with 12 in the inventory, extInvQty is
        // -2 and nothing more is removed.
        var playerQty = playerInv.CountItems(name, itemQuality, worldLevelBased);
        playerInv.RemoveItem(name, amount, itemQuality, worldLevelBased);

        var extInvQty = amount - playerQty;
        if (extInvQty <= 0 || ContainerInventory == null) { return; }

        Zen.Logging<Plugin>.Info($"Removing {name} x{extInvQty} from container");
        ContainerInventory.RemoveItem(name, extInvQty, itemQuality, worldLevelBased);
    }

    [HarmonyPatch]
    private static class CheckRequirements
    {
        /// <summary>
        /// Set only for the duration of HaveRequirementItems, so the player-only count applies to
        /// one-ingredient recipes during that check.
        /// </summary>
        private static bool _isOneIngredient;

        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), typeof(Piece),
                      typeof(Player.RequirementMode))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Player_HaveRequirements_Transpiler(
            IEnumerable<CodeInstruction> codes) => Inventory_CountItems(codes);

        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Player_HaveRequirementItems_Transpiler(
            IEnumerable<CodeInstruction> codes) => Inventory_CountItems(codes);

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InventoryGui_SetupRequirement_Transpiler(
            IEnumerable<CodeInstruction> codes) => Inventory_CountItems(codes);

        private static IEnumerable<CodeInstruction> Inventory_CountItems(IEnumerable<CodeInstruction> codes)
        {
            var original = AccessTools.Method(typeof(Inventory), nameof(Inventory.CountItems));
            var intercept = new System.Func<Inventory, string, int, bool, int>(CountItems_Intercept);
            return Transpilers.MethodReplacer(codes, original, intercept.Method);
        }

        private static int CountItems_Intercept(Inventory playerInv, string name, int quality, bool matchWorldLevel)
        {
            var playerQty = playerInv.CountItems(name, quality, matchWorldLevel);
            if (!Configs.ContainerOpenCraft.Value && !Configs.CanBuildFromCart) { return playerQty; }
            // One-ingredient recipes count only the player's inventory. This is detected either
            // from the flag or from the recipe currently selected in InventoryGui.
            if (_isOneIngredient || (InventoryGui.instance.m_selectedRecipe.Recipe?.m_requireOnlyOneIngredient ?? false)) { return playerQty; }

            if (ContainerInventory == null) { return playerQty; }
            var containerQty = ContainerInventory.CountItems(name, quality, matchWorldLevel);
            Zen.Logging<Plugin>.Debug($"Items {name} Player: {playerQty} + Container: {containerQty}");
            // For example, 4 carried plus 6 in the container reports 10.
            return playerQty + containerQty;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
        private static class PlayerHaveRequirementItems
        {
            [UsedImplicitly]
            private static void Prefix(Recipe piece)
            {
                _isOneIngredient = piece.m_requireOnlyOneIngredient;
            }

            [UsedImplicitly]
            private static void Postfix()
            {
                // Cleared afterwards so counts made outside HaveRequirementItems are not limited
                // to the player.
                _isOneIngredient = false;
            }
        }
    }

    /// <summary>
    /// Re-evaluated on every access and null when no container applies. An open container takes
    /// precedence; the attached cart is used only when nothing is open and CanBuildFromCart is set.
    /// Unity's bool conversion treats destroyed objects as missing.
    /// </summary>
    private static Inventory ContainerInventory
    {
        get
        {
            var currentOrVehicle = InventoryGui.instance.m_currentContainer;
            if (!currentOrVehicle && Configs.CanBuildFromCart)
            {
                currentOrVehicle = ContainerVehicle.IsAttached(out Vagon cart)
                    ? cart.m_container
                    : null;
            }
            return !currentOrVehicle ? null : currentOrVehicle.GetInventory();
        }
    }
}
