/*
 * Tracks the cart or ship the local player is attached to, in the single field _attachedComponent.
 * Starting and stopping doodad control set and clear it for controlled components, and the Vagon
 * attach and detach patches do the same for carts. The IsAttached overloads test the field through
 * Unity's bool conversion and type casts.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
internal static class ContainerVehicle
{
    private static Component _attachedComponent;

    public static bool IsAttached()
    {
        return _attachedComponent;
    }

    public static bool IsAttached(out Vagon cart)
    {
        // The 'as' cast yields null when a ship is stored, so this overload returns false while
        // the player is on a ship.
        return cart = _attachedComponent as Vagon;
    }

    public static bool IsAttached(out Ship ship)
    {
        return ship = _attachedComponent as Ship;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.StartDoodadControl))]
    [HarmonyPostfix]
    private static void Player_StartDoodadControl(Player __instance)
    {
        var controller = __instance.GetDoodadController();

        if (controller != null && controller.IsValid())
        {
            _attachedComponent = controller.GetControlledComponent();
        }
        else
        {
            _attachedComponent = null;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.StopDoodadControl))]
    [HarmonyPostfix]
    private static void Player_StopDoodadControl(Player __instance)
    {
        _attachedComponent = null;
    }

    [HarmonyPatch(typeof(Vagon), nameof(Vagon.AttachTo))]
    [HarmonyPostfix]
    private static void Vagon_AttachTo(Vagon __instance)
    {
        // Only a cart attached to the local player is recorded.
        if (Player.m_localPlayer.IsReady() &&
            __instance.IsAttached(Player.m_localPlayer))
        {
            _attachedComponent = __instance;
        }
    }

    [HarmonyPatch(typeof(Vagon), nameof(Vagon.Detach))]
    [HarmonyPrefix]
    private static void Vagon_Detach(Vagon __instance)
    {
        // As a prefix, this check sees the cart before Detach runs. Detaching another player's
        // cart leaves the field unchanged unless the local player isn't ready.
        if (!Player.m_localPlayer.IsReady() ||
            __instance.IsAttached(Player.m_localPlayer))
        {
            _attachedComponent = null;
        }
    }
}
