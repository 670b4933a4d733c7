/*
 * Adds two hammer shortcuts, checked through HandleInput. Holding Repair for 0.8 seconds with a
 * hammer in hand swaps between the selected build piece and the repair tool. The piece index is
 * remembered in _origPieceIndex so the next hold restores it. Pressing Build, or holding it on a
 * gamepad, passes the highest-quality hammer with durability left to ToolEquip.ToggleHammer.
 * Picking a piece from the menu clears the remembered index, and a player that wakes using a
 * hammer starts on the repair tool.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
static class QuickSelectBuild
{
  /// <summary>
  /// Null means the next toggle goes to the repair tool; a value means the next toggle returns to
  /// that piece.
  /// </summary>
  static Vector2Int? _origPieceIndex;

  static bool IsUsingHammer => Player.m_localPlayer?.RightItem?.GetPrefabName() == "Hammer";

  public static void CreateKeyHints()
  {
    KeyHint.Create(HintType.Generic, Inputs.Repair, 2);
    KeyHint.SetEvent(HintType.Generic, OnUpdateHints);
    
    void OnUpdateHints()
    {
      // do not show on controller if the build menu is visible
      KeyHint.SetVisible(Inputs.Repair, IsUsingHammer && (!ZInput.IsGamepadActive() || !Hud.IsPieceSelectionVisible()));
      
      KeyHint.SetVisible("Place", !Hud.IsPieceSelectionVisible());
    }
  }

  public static void HandleInput()
  {
    CheckRepairPressed();
    CheckBuildPressed();
  }

  static bool IsButtonHeld(Controls.ActionString button)
  {
    // A button counts as held only after 0.8 seconds, and its status is then reset so the held
    // time starts over.
    if (ZInput.GetButtonPressedTimer(button) < .8f) return false;
    ZInput.ResetButtonStatus(button);
    return true;
  }

  static void CheckRepairPressed()
  {
    if (!IsUsingHammer) return;

    if (ZInput.IsGamepadActive() && Hud.IsPieceSelectionVisible()) return;

    if (!IsButtonHeld(Inputs.Repair)) return;

    ToggleRepairTool();
  }

  static void ToggleRepairTool()
  {
    if (!IsUsingHammer)
    {
      return;
    }

    var player = Player.m_localPlayer;

    if (_origPieceIndex != null)
    {
      player.SetSelectedPiece(_origPieceIndex.Value);
      player.UpdatePlacementGhost(false);
      _origPieceIndex = null;
    }
    else
    {
      _origPieceIndex = player.m_buildPieces.GetSelectedIndex();
      player.SelectRepairTool();
    }
  }

  static void CheckBuildPressed()
  {
    if (!Player.m_localPlayer.TakeInput()) return;

    // In build mode the action fires on release; otherwise it fires on press.
    var wasPressed = UI.IsBuildModeActive ? ZInput.GetButtonUp(Inputs.Build) : ZInput.GetButtonDown(Inputs.Build);
    // On a gamepad, the tap result is replaced by the 0.8-second hold test, and nothing happens
    // while the piece menu is open.
    if (ZInput.IsGamepadActive())
    {
      if (Hud.IsPieceSelectionVisible()) return;
      if (!IsButtonHeld(Inputs.Build)) return;
      wasPressed = true;
    }

    if (!wasPressed)
    {
      return;
    }

    // Ignores the press when the button's last-press timer is above 0.3 seconds.
    if (ZInput.GetButtonLastPressedTimer(Inputs.Build) > .3f)
    {
      return;
    }

    // Only hammers with durability above zero qualify, highest quality first; OrderByDescending is
    // stable, so ties keep inventory order.
    var bestHammer = Player.m_localPlayer.GetInventory().GetAllItems()
      .Where(item => item.GetPrefabName() == "Hammer" && item.m_durability > 0)
      .OrderByDescending(hammer => hammer.m_quality)
      .FirstOrDefault();

    if (bestHammer == null)
    {
      Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_missingitem: $item_hammer");
      return;
    }

    ToolEquip.ToggleHammer(bestHammer);
  }

  [HarmonyPostfix, HarmonyPatch(typeof(Hud), nameof(Hud.SelectPiece))]
  static void Hud_SelectPiece()
  {
    // Choosing a piece by hand forgets the stored index, so the next Repair hold goes to the
    // repair tool instead of back.
    _origPieceIndex = null;
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
  static void Player_Awake(Player __instance)
  {
    // A player created already using a hammer starts with the repair tool selected.
    if (__instance.IsUsing("Hammer"))
    {
      __instance.SelectRepairTool();
      __instance.HideHandItems(false, true);
    }
  }
}
