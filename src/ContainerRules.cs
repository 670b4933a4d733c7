/*
 * Opens containers automatically when the inventory is shown without one and adjusts container
 * handling around stations and vehicles. Without a container, an end-of-frame check tries a
 * container near the current crafting station, then the attached cart or ship, and opens the
 * result through Interact. Once access is granted at a station, the container's piece is
 * highlighted until the GUI has no current container. A transpiler substitutes a configured
 * auto-close distance while a vehicle is attached.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenConstruction.Section;

[HarmonyPatch]
internal static class ContainerRules
{
    /// <summary>
    /// VeryLow priority makes this prefix run after most others on Show.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.VeryLow)]
    // ReSharper disable once InconsistentNaming
    private static void InventoryGui_Show(InventoryGui __instance, Container container)
    {
        if (container)
        {
            if (Configs.ContainerOpenCraft.Value)
            {
                InventoryGui.instance.m_currentContainer = container;
            }
        }
        else
        {
            // The automatic search is deferred to the end of the frame, with the GUI as the timing
            // owner.
            Timing.EndOfFrame(__instance, TryOpenAutomaticContainers);
        }
    }

    private static void TryOpenAutomaticContainers()
    {
        // A station container takes precedence; the attached vehicle is tried only when no station
        // container is found.
        if (TryGetStationContainer(out var container) ||
            TryGetAttachedContainer(out container))
        {
            Open(container);
        }
    }

    private static void Open(Container container)
    {
        Zen.Logging<Plugin>.Info($"Open container: {container.m_nview?.GetPrefabName() ?? container.name}");
        container.Interact(Player.m_localPlayer, false, false);
    }

    private static bool TryGetAttachedContainer(out Container container)
    {
        container = null;

        if (!Configs.ContainerOpenAttached.Value) { return false; }

        Container attached = null;
        // A cart supplies its m_container; a ship supplies the first Container among its children.
        // A container already in use is rejected.
        if (ContainerVehicle.IsAttached(out Vagon cart))
        {
            attached = cart.m_container;
        }
        else if (ContainerVehicle.IsAttached(out Ship ship))
        {
            attached = ship.GetComponentInChildren<Container>();
        }

        if (!attached || attached.IsInUse()) { return false; }

        container = attached;
        return true;
    }

    private static bool TryGetStationContainer(out Container container)
    {
        container = null;

        if (!Configs.StationContainerOpen.Value) { return false; }

        var station = Player.m_localPlayer.m_currentStation;
        if (!station) { return false; }

        // Stations that carry their own container are skipped.
        if (station.GetComponentInChildren<Container>())
        {
            Zen.Logging<Plugin>.Info($"{station.GetHoverName()} has Container, ignoring");
            return false;
        }

        if (!station.m_nview) { return false; }
        if (Configs.StationsIgnored.Value.Contains(station.m_nview.GetPrefabName())) { return false; }

        container = GetClosestContainer(station);
        if (!container) { return false; }

        // Any container already open is closed first, so the found container replaces it when
        // opened.
        if (InventoryGui.instance.IsContainerOpen())
        {
            InventoryGui.instance.CloseContainer();
        }

        return true;
    }

    [HarmonyPatch(typeof(Container), nameof(Container.RPC_OpenResponse))]
    [HarmonyPostfix]
    private static void Container_RPC_OpenResponse(Container __instance, bool granted)
    {
        Zen.Logging<Plugin>.Info($"Access granted? {granted}");
        if (!granted) { return; }

        // Highlighting and gamepad focus apply only while the local player is at a crafting
        // station.
        if (Player.m_localPlayer.m_currentStation)
        {
            if (Configs.StationContainerHighlight.Value)
            {
                Highlight(__instance);
            }

            if (ZInput.IsGamepadActive())
            {
                InventoryGui.instance.SetActiveGroup(3, false);
            }
        }
    }

    private static Container GetClosestContainer(CraftingStation station)
    {
        // With StationContainerOpenPlayer on, the search is made around the player first, falling
        // back to the station's position.
        var closest = Configs.StationContainerOpenPlayer.Value ? GetClosestContainer(Player.m_localPlayer.gameObject) : null;
        if (!closest)
        {
            closest = GetClosestContainer(station.gameObject);
        }

        if (closest)
        {
            Zen.Logging<Plugin>.Info($"Closest container: {closest.name} @ {closest.transform.position.XZY()}");
        }
        else
        {
            Zen.Logging<Plugin>.Info("No nearby containers found");
        }

        return closest;
    }

    internal static Container GetClosestContainer(GameObject g)
    {
        var ignored = Configs.ContainersIgnored.Value;
        var radius = Configs.StationContainerRange.Value;

        // Candidates are limited by the configured radius and Accept, which rejects containers
        // that are in use, fail the ward access check, lack a network view, or have an ignored
        // prefab name.
        return g.GetClosest<Container>(radius, Accept);

        bool Accept(Container c)
        {
            return !c.IsInUse() &&
                   c.CanAccessWard(false) &&
                   c.m_nview &&
                   !ignored.Contains(c.m_nview.GetPrefabName());
        }
    }

    private static void Highlight(Container container)
    {
        bool IsClosed() => !InventoryGui.instance.m_currentContainer;

        // Uses the container's own piece if set, otherwise the nearest Piece among its parents.
        var piece = container.m_piece ? container.m_piece : container.GetComponentInParent<Piece>();
        Zen.Lib.Highlight.Select(piece);

        // Registers the unselect to run once IsClosed is true, that is, once the GUI has no
        // current container.
        Timing.When(container, IsClosed, () => Zen.Lib.Highlight.Unselect(piece));
    }
    
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
    [HarmonyTranspiler]
    // ReSharper disable once InconsistentNaming
    private static IEnumerable<CodeInstruction> InventoryGui_UpdateContainer_Transpiler(
        IEnumerable<CodeInstruction> codes)
    {
        var autoCloseDistanceField = AccessTools.DeclaredField(typeof(InventoryGui), "m_autoCloseDistance");
        System.Func<InventoryGui, float> intercept = AutoCloseDistance;

        // Each ldfld of m_autoCloseDistance becomes a static call taking the same InventoryGui
        // reference already on the stack, so the stack stays balanced.
        return Transpilers.Manipulator(codes,
            c => c.Is(OpCodes.Ldfld, autoCloseDistanceField),
            c =>
            {
                c.opcode = OpCodes.Call;
                c.operand = intercept.Method;
            });
        
        float AutoCloseDistance(InventoryGui gui)
        {
            // While any vehicle is attached, the configured maximum distance is returned instead
            // of the GUI's own field.
            return !ContainerVehicle.IsAttached()
                ? gui.m_autoCloseDistance
                : Configs.ContainerOpenAttachedMaxDistance.Value;
        }
    }
}
