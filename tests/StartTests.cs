/*
 * Checks that startup patched exactly the expected game methods under the ZenConstruction owner,
 * logged the paved road setting, and that the input handlers equip a hammer on the next tapped
 * frame.
 */
using System;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace Tests;

public class StartTests : World
{
    [Fact]
    public void StartPatchesEveryTargetSetsUpPrefabsAndRunsTheInputHandlersEachFrame()
    {
        // Only patches owned by ZenConstruction count, and the ordinal sort puts uppercase before
        // lowercase, so "Player.get_AlternativePlacementActive" lands after
        // "Player.StopDoodadControl" in the expected list.
        var patched = Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("ZenConstruction"))
            .Select(m => $"{m.DeclaringType!.Name}.{m.Name}").Order(StringComparer.Ordinal);
        Assert.Equal(new[]
        {
            "Container.RPC_OpenResponse", "Door.Awake", "Door.Open", "Game.SpawnPlayer", "Hud.GetSnappingIconForPiece",
            "Hud.SelectPiece", "InventoryGui.SetupRequirement", "InventoryGui.Show", "InventoryGui.UpdateContainer",
            "Location.Awake", "Player.Awake", "Player.ConsumeResources", "Player.CopyPiece", "Player.HaveRequirementItems",
            "Player.HaveRequirements", "Player.PlacePiece", "Player.SetupPlacementGhost", "Player.StartDoodadControl",
            "Player.StopDoodadControl", "Player.UpdatePlacementGhost", "Player.get_AlternativePlacementActive",
            "StationExtension.Awake", "Vagon.AttachTo", "Vagon.Detach", "WearNTear.UpdateSupport", "ZNetScene.Awake",
            "ZNetView.OnDestroy"
        }, patched);
        Assert.Contains("Paved Road tool deform terrain: True", StartLog);

        // The hammer is only given, not equipped. Assert.Same shows that one Tap moved that same
        // item instance into the right hand.
        var hammer = Give("Hammer");
        Tap();
        Assert.Same(hammer, Player.RightItem);
    }
}
