/*
 * Controls which surfaces hold up and accept structures. SetupPrefabs turns off WearNTear support
 * on prefabs listed as no-support, and on allowed prefabs when building on scenery is off. One
 * transpiler wraps the overlap query in WearNTear.UpdateSupport so trees can be dropped from what
 * a piece rests on. Another overrides the placement status in Player.UpdatePlacementGhost. Further
 * patches widen station extension range and mark configured locations as no-build.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace ZenConstruction.Section;

[HarmonyPatch]
public static class Structure
{
  internal static void SetupPrefabs()
  {
    foreach (var gameObject in ZNetScene.instance.m_prefabs)
    {
      if (Configs.NoSupportPrefabs.Value.Contains(gameObject.name, true))
      {
        RemoveStructureSupports(gameObject);
      }

      if (!Configs.BuildOnScenery.Value && Configs.BuildOnSceneryAllowPrefabs.Value.Contains(gameObject.name, true))
      {
        RemoveStructureSupports(gameObject);
      }
    }
  }

  [HarmonyTranspiler]
  [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.UpdateSupport))]
  static IEnumerable<CodeInstruction> WearNTear_UpdateSupport_Transpiler(IEnumerable<CodeInstruction> codes)
  {
    // Called in place of Physics.OverlapBoxNonAlloc with the same five arguments plus the
    // WearNTear that the transpiler pushes as a sixth.
    int OverlapBoxNonAllocIntercept(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
      int mask, WearNTear wnt)
    {
      var count = Physics.OverlapBoxNonAlloc(center, halfExtents, results, orientation, mask);
      if (Configs.BuildOnScenery.Value || IsAllowedToBuild(wnt.gameObject))
      {
        return count;
      }

      if (!Configs.BuildOnSceneryNoTreeSupport.Value)
      {
        return count;
      }

      // Reached only when scenery building is off, this piece is not allowed, and the
      // no-tree-support option is on.
      return FilterTrees(results, count);
    }

    // Compacts the buffer in place and returns the kept count. For example, [wall, tree, rock]
    // with count 3 becomes [wall, rock, rock] and returns 2; slots past the count are stale.
    int FilterTrees(Collider[] colliders, int count)
    {
      var pos = 0;
      for (var i = 0; i < count; i++)
      {
        var collider = colliders[i];
        if (!collider || !collider.enabled || collider.isTrigger || IsTree(collider.transform))
        {
          continue;
        }

        colliders[pos++] = collider;
      }

      return pos;
    }
    
    // A transform is a tree if a parent holds TreeBase, or if its prefab name or any ancestor's
    // contains "tree", in any letter case.
    bool IsTree(Transform t)
    {
      if (t.GetComponentInParent<TreeBase>())
      {
        return true;
      }
      
      while (true)
      {
        if (Utils.GetPrefabName(t.name).ToLower().Contains("tree"))
        {
          return true;
        }
        if (!t.parent) return false;
        t = t.parent;
      }
    }

    var method = AccessTools.Method(typeof(Physics), nameof(Physics.OverlapBoxNonAlloc),
      new[]
      {
        typeof(Vector3), typeof(Vector3), typeof(Collider[]), typeof(Quaternion), typeof(int),
      });
    // At the call the five original arguments are already on the stack. Set swaps the target, and
    // Insert puts ldarg.0 before it, so the WearNTear instance becomes the sixth argument.
    var code = new CodeMatcher(codes)
      .MatchStartForward(new CodeMatch(OpCodes.Call, method))
      .ThrowIfInvalid("Unable to match IL")
      .Set(OpCodes.Call, ((System.Func<Vector3, Vector3, Collider[], Quaternion, int, WearNTear, int>)OverlapBoxNonAllocIntercept).Method)
      .Insert(
        new CodeInstruction(OpCodes.Ldarg_0) // pass wnt
      );
    return code.InstructionEnumeration();
  }

  [HarmonyTranspiler]
  [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
  private static IEnumerable<CodeInstruction> Player_UpdatePlacementGhost_Transpiler(IEnumerable<CodeInstruction> codes, ILGenerator gen)
  {
    // Matches the game storing 0 into m_placementStatus.
    CodeMatch[] match =
    [
      new(OpCodes.Ldarg_0),
      new(OpCodes.Ldc_I4_0),
      new(OpCodes.Stfld, AccessTools.Field(typeof(Player), nameof(Player.m_placementStatus))),
    ];
    // After Advance(2) the inserted code runs just before the stfld. It pops the 0, loads the game
    // method's locals 4, 6 and 5, and calls PlacementStatus, whose result is stored in place of
    // the 0.
    var code = new CodeInstruction[]
    {
      new(OpCodes.Pop), // pop the 0 we pushed
      new(OpCodes.Ldloc_S, (byte)4), // normal
      new(OpCodes.Ldloc_S, (byte)6), // heightmap
      new(OpCodes.Ldloc_S, (byte)5), // piece
      new(OpCodes.Call, ((System.Func<Vector3, Heightmap, Piece, Player.PlacementStatus>)PlacementStatus).Method),
    };

    return new CodeMatcher(codes, gen).MatchStartForward(match)
      .ThrowIfInvalid("Unable to match IL")
      .Advance(2)
      .Insert(code)
      .InstructionEnumeration();
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(StationExtension), nameof(StationExtension.Awake))]
  static void StationExtension_Awake(StationExtension __instance)
  {
    var scale = Configs.StationExtensionDistanceScale.Value;
    // Only enlarges the distance; a scale of 1 or less leaves it as is.
    if (scale > 1)
    {
      __instance.m_maxStationDistance *= scale;
    }
  }

  [HarmonyPostfix, HarmonyPatch(typeof(Location), nameof(Location.Awake))]
  static void Location_Awake(Location __instance)
  {
    CheckIfNoBuild(__instance);
  }

  internal static Player.PlacementStatus PlacementStatus(Vector3 normal, Heightmap heightmap, Piece piece)
  {
    // Valid when the prefab is allowed, when the surface normal's y is above 0.75 (about 41
    // degrees from flat at most), or when a heightmap or piece was hit. Otherwise, for example on
    // a steep rock face, placement is invalid.
    if (IsAllowedToBuild(Player.m_localPlayer.m_placementGhost))
    {
      return Player.PlacementStatus.Valid;
    }

    if (normal.y > 0.75f)
    {
      // floor
      return Player.PlacementStatus.Valid;
    }

    if (heightmap || piece)
    {
      return Player.PlacementStatus.Valid;
    }

    return Player.PlacementStatus.Invalid;
  }

  static bool IsAllowedToBuild(GameObject gameObject)
  {
    // Matches the prefab name derived from the object's name, so spawned instances match their
    // prefab entry.
    return Configs.BuildOnScenery.Value ||
           Configs.BuildOnSceneryAllowPrefabs.Value.Contains(Utils.GetPrefabName(gameObject.name), true);
  }

  static void CheckIfNoBuild(Location location)
  {
    var prefabName = Utils.GetPrefabName(location.gameObject);
    // The configured radius replaces the location's own no-build radius.
    if (Configs.NoBuildLocations.Value.Contains(prefabName, true))
    {
      location.m_noBuild = true;
      location.m_noBuildRadiusOverride = Configs.NoBuildLocationsRadius.Value;
    }
  }

  /// <summary>
  /// Prefabs without WearNTear are left untouched.
  /// </summary>
  static void RemoveStructureSupports(GameObject prefab)
  {
    if (prefab.TryGetComponent<WearNTear>(out var comp))
    {
      Logger.Info($"Remove WearNTear Supports: {prefab.name}");
      comp.m_supports = false;
    }
  }
}
