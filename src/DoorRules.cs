/*
 * Tracks each networked door in a dictionary keyed by its ZNetView with an "is opening" flag.
 * Entries are added on Door.Awake, removed on ZNetView.OnDestroy, and refilled from the live scene
 * by HotRestore. When a door opens with mirrored sync enabled and the bypass key not held,
 * TryGetOtherDoor scans the tracked doors for the nearest fitting partner and opens it too. The
 * flag is set in the Open prefix and cleared in the finalizer, so the partner's own Open sees the
 * first door as opening and does not open it again.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
static class DoorRules
{
  // It is not possible to add extra data to ZNetView so we need to track any possible instance separately
  static readonly Dictionary<ZNetView, bool> DoorIsOpening = new();

  /// <summary>
  /// Prefab names that are never paired with a mirrored partner.
  /// </summary>
  static readonly string[] IgnoreDoubleDoors =
  [
    "wood_door",
    "ashwood_door"
  ];

  [HarmonyPostfix, HarmonyPatch(typeof(Door), "Awake")]
  static void Door_Awake(Door __instance)
  {
    if (__instance.m_nview)
    {
      DoorIsOpening[__instance.m_nview] = false;
    }
  }

  [HarmonyPostfix, HarmonyPatch(typeof(ZNetView), "OnDestroy")]
  static void ZNetView_OnDestroy(ZNetView __instance)
  {
    DoorIsOpening.Remove(__instance);
  }

  public static void HotRestore()
  {
    foreach (Door door in UnityEngine.Object.FindObjectsByType<Door>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
    {
      if (door.m_nview)
      {
        DoorIsOpening[door.m_nview] = false;
      }
    }
  }

  /// <summary>
  /// Acts only when the beam option is off, and edits the shared prefab so grates spawned
  /// afterwards lack the visual under "New".
  /// </summary>
  public static void SetupPrefabs()
  {
    if (!Configs.DoorIronGateBeam.Value)
    {
      var grate = GlobalStatic.GetPrefab("iron_grate");
      if (!grate)
      {
        return;
      }

      // 0 - (Transform) Visual
      grate.transform.Find("New").GetChild(0).gameObject.SetActive(false);
    }
  }

  [HarmonyPatch(typeof(Door), "Open")]
  static class DoorOpen
  {
    [UsedImplicitly]
    static void Prefix(Door __instance)
    {
      // Set before the game's Open runs, so a partner opened from the postfix below reads this
      // door as opening and skips it.
      DoorIsOpening[__instance.m_nview] = true;
    }

    [UsedImplicitly]
    static void Postfix(Door __instance, Vector3 userDir)
    {
      if (!Configs.DoorSyncMirrored.Value)
      {
        return;
      }

      if (ZInput.GetKey(Configs.DoorSyncMirroredBypassKey.Value))
      {
        return;
      }

      // Opening the partner runs this same patch on it, but by then this door is flagged, so the
      // chain stops after one pair.
      if (TryGetOtherDoor(__instance, out var otherDoor, out var isOtherDoorOpening))
      {
        if (!isOtherDoorOpening)
        {
          otherDoor.Open(userDir);
        }
      }
    }

    [UsedImplicitly]
    static void Finalizer(Door __instance)
    {
      DoorIsOpening[__instance.m_nview] = false;
    }
  }

  static bool TryGetOtherDoor(this Door self, out Door otherDoor, out bool isOtherDoorOpening)
  {
    isOtherDoorOpening = false;

    if (IgnoreDoubleDoors.ContainsString(self.m_nview.GetPrefabName(), StringComparison.InvariantCulture))
    {
      Logger.Info($"Ignoring double door: {self.m_nview.GetPrefabName()}");
      otherDoor = null!;
      return false;
    }

    // get closest door
    ZNetView? maybeMirroredDoor = null;
    var minDistance = float.MaxValue;
    var door = self.m_nview;
    var doorTransform = door.transform;
    var doorPosition = doorTransform.position;
    // A candidate must be the same prefab. It must lie within 2.5 units and be closer than the
    // best so far, with at most 0.5 height difference. It must not sit at the same spot, must not
    // lie within 60 degrees of this door's right side, and must face within 45 degrees of the
    // opposite direction.
    foreach (var (doorView, doorIsOpening) in DoorIsOpening.AsTuple())
    {
      if (doorView == door || doorView.GetPrefabName() != door.GetPrefabName())
      {
        continue;
      }

      var otherPosition = doorView.transform.position;
      var distance = doorPosition.DistanceTo(otherPosition);
      if (distance > 2.5f || distance >= minDistance)
      {
        continue;
      }

      if (Mathf.Abs(otherPosition.y - doorPosition.y) > 0.5f)
      {
        continue;
      }

      // Flattened to the ground plane so the side test and overlap test ignore height.
      var directionToOtherDoor = (otherPosition - doorPosition) with { y = 0 };
      // ignore overlapping doors (mods like AutoDoors duplicate doors)
      if (directionToOtherDoor.sqrMagnitude <= 0.001f)
      {
        continue;
      }

      if (Vector3.Dot(directionToOtherDoor.normalized, doorTransform.right) > 0.5f)
      {
        continue;
      }

      if (Vector3.Angle(doorView.transform.forward, -door.transform.forward) > 45f)
      {
        continue;
      }

      minDistance = distance;
      maybeMirroredDoor = doorView;
      // Overwritten on every accepted candidate, so the flag returned belongs to the closest one.
      isOtherDoorOpening = doorIsOpening;
    }

    // With no candidate accepted, otherDoor is null and the result is false.
    return (otherDoor = maybeMirroredDoor ? maybeMirroredDoor.GetComponent<Door>() : null!) != null;
  }
}
