/*
 * Replaces every read of Piece.m_randomInitBuildRotation inside Player.SetupPlacementGhost with a
 * call to IsRandomInitBuildRotation, so the ghost setup asks this class whether to randomize. When
 * the reset setting is on and the no-cost cheat is off, a piece without random rotation keeps its
 * current rotation if a crafting station is in build range. Otherwise the player's placement
 * rotation is snapped to face the camera. Priority.Last orders this transpiler after other
 * transpilers on the same method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
static class BuildRotationReset
{
  [HarmonyPriority(Priority.Last)]
  [HarmonyTranspiler]
  [HarmonyPatch(typeof(Player), nameof(Player.SetupPlacementGhost))]
  static IEnumerable<CodeInstruction> Player_SetupPlacementGhost(IEnumerable<CodeInstruction> codes)
  {
    // Each ldfld of the field becomes a static call. The call takes the Piece reference the ldfld
    // would have taken and leaves a bool, so the stack stays balanced.
    var from = AccessTools.DeclaredField(typeof(Piece), nameof(Piece.m_randomInitBuildRotation));
    var to = (System.Func<Piece, bool>)IsRandomInitBuildRotation;

    return Transpilers.Manipulator(codes, c => c.Is(OpCodes.Ldfld, from), c =>
    {
      c.opcode = OpCodes.Call;
      c.operand = to.Method;
    });
  }

  static bool IsRandomInitBuildRotation(Piece piece)
  {
    if (!Configs.ResetBuildCursorRotation.Value || Player.m_localPlayer.NoCostCheat())
    {
      return piece.m_randomInitBuildRotation;
    }

    if (piece.m_randomInitBuildRotation)
    {
      return true;
    }

    // A station counts when its horizontal distance to the player is below its build range. For
    // example, a station 15 units away with a range of 20 leaves the rotation untouched.
    var inRangeStation = CraftingStation.m_allStations.Any(station =>
      station.DistanceToXZ(Player.m_localPlayer) < station.GetStationBuildRange());
    if (inRangeStation)
    {
      Logger.Info("Crafting station found in range, rotation not changed");
      return false;
    }
    
    // Returning false reports no random rotation; the rotation change is a side effect of the call
    // above.
    SetPlacementRotationToFaceCamera();
    return false;
  }

  static void SetPlacementRotationToFaceCamera()
  {
    Logger.Info("Rotate the piece to face the player");

    var player = Player.m_localPlayer;
    // Adding 180 turns the piece back toward the camera. With 22.5-degree steps there are 16
    // segments, and a yaw of 100 gives 280, then 12.44, which rounds to 12. The modulo wraps large
    // values, so a yaw of 359 gives 539, which rounds to 24 and wraps to 8.
    var cameraRot = GameCamera.instance.transform.rotation.eulerAngles.y + 180f;
    var segmentCount = UnityEngine.Mathf.RoundToInt(360f / player.m_placeRotationDegrees);
    var rotation = UnityEngine.Mathf.RoundToInt(cameraRot / player.m_placeRotationDegrees) % segmentCount;

    player.m_placeRotation = rotation;
  }
}
