/*
 * When enabled, makes Player.AlternativePlacementActive also report true while the alternate place
 * button is held. On keyboard this is AltPlace; on gamepad it is JoyAltPlace, and only with the
 * default layout. It also hides the snapping icon for ground pieces that disallow alternate ground
 * placement.
 */
using HarmonyLib;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
static class ShowSnapIcon
{
  [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.AlternativePlacementActive), MethodType.Getter)]
  static void Player_AlternativePlacementActive(Player __instance, ref bool __result)
  {
    if (!Configs.ShowSnapIcon.Value)
    {
      return;
    }

    if (!ZInput.IsGamepadActive())
    {
      // OR-ing keeps any true result the game already computed.
      __result = __result || ZInput.GetButton("AltPlace");
    }
    else
    {
      if (ZInput.InputLayout != InputLayout.Default)
      {
        return;
      }

      __result = __result || ZInput.GetButton("JoyAltPlace");
    }
  }

  [HarmonyPostfix, HarmonyPatch(typeof(Hud), nameof(Hud.GetSnappingIconForPiece))]
  static void Hud_GetSnappingIconForPiece(Hud __instance, Piece? piece, ref UnityEngine.Sprite? __result)
  {
    // For example, the paved road with deformation turned off shows no snap icon.
    if (__result && piece is { m_groundPiece: true, m_allowAltGroundPlacement: false })
    {
      __result = null;
    }
  }
}
