/*
 * Finds the paved_road_v2 piece in the hoe's piece table and sets both its terrain smoothing and
 * its alternate ground placement to the inverse of the no-deform setting. Each missing link logs a
 * warning and stops without changing anything. If a local player exists, its placement ghost is
 * rebuilt so the change shows at once.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
static class PavedRoadTool
{
  internal static void UpdateTool()
  {
    var hoe = GlobalStatic.GetPrefab<ItemDrop>("Hoe");
    if (!hoe)
    {
      Logger.Warning("Hoe not found, can not update PavedRoadTool");
      return;
    }

    var buildPieces = hoe.m_itemData.m_shared.m_buildPieces;
    if (!buildPieces)
    {
      Logger.Warning("PieceTable not found, can not update PavedRoadTool");
      return;
    }

    var pavedRoadPrefab = buildPieces.m_pieces.Find(p => p.name == "paved_road_v2");
    if (!pavedRoadPrefab)
    {
      Logger.Warning("Unable to find paved_road_v2");
      return;
    }

    if (!pavedRoadPrefab.TryGet<TerrainOp>(out var terrainOp))
    {
      return;
    }

    if (!pavedRoadPrefab.TryGet<Piece>(out var piece))
    {
      return;
    }

    // With no-deform on, both flags become false: the road stops smoothing terrain and alternate
    // placement is turned off.
    var deformTerrain = !Configs.PavedRoadNoDeform.Value;
    terrainOp.m_settings.m_smooth = deformTerrain;
    piece.m_allowAltGroundPlacement = deformTerrain;

    Logger.Info($"Paved Road tool deform terrain: {deformTerrain}");

    // Rebuilding the ghost lets a road piece that is already selected pick up the new flags.
    if (Player.m_localPlayer)
    {
      Player.m_localPlayer.SetupPlacementGhost();
    }
  }

  /// <summary>
  /// TryGetComponent that also logs a warning naming the missing type and the object.
  /// </summary>
  static bool TryGet<T>(this GameObject gameObject, out T component) where T : Component
  {
    if (gameObject.TryGetComponent(out component))
    {
      return true;
    }

    Logger.Warning($"Component: {typeof(T)} is missing from {gameObject.name}");
    return false;
  }
}
