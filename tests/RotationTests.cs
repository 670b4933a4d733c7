/*
 * Tests build-rotation steps taken from a list of "segments:name" entries. Shift+arrow or
 * JoyAlt+D-pad moves through the well-formed entries, wrapping at both ends, with a message naming
 * the entry. Malformed entries are logged, and copying a piece picks the entry whose step fits its
 * yaw. The ghost's rotation index stays within the steps, faces the camera, or is kept in set
 * cases.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zen.Lib;
using Zen.Lib.Config;
using ZenConstruction;

namespace Tests;

public class RotationTests : World
{
    public RotationTests()
    {
        // "bad" is malformed, so three entries are usable: 360/4 = 90°, 360/8 = 45° and 360/16 =
        // 22.5°.
        Configs.RotationSegments.Value = new StringList("4:Right", "8:Diagonal", "bad", "16:Fine");
        Player.EquipItem(Give("Hammer"));
    }

    static void Step(string arrow) => Frame("LeftShift", arrow);

    [Fact]
    public void ShiftArrowsAndGamepadStepThroughTheGoodEntriesWithAMessage()
    {
        // The asserts show the steps going Right (90°) to Diagonal (45°) to Fine (22.5°) and back.
        // The gamepad combination moves the same way as RightArrow.
        Step("RightArrow");
        Assert.Equal(45f, Player.m_placeRotationDegrees);
        Assert.Equal("Build rotation: Diagonal (8 segments, 45°)", MessageHud.m_centerMessage);
        Frame("JoyAlt", "JoyDPadRight");
        Assert.Equal(22.5f, Player.m_placeRotationDegrees);
        Step("LeftArrow");
        Assert.Equal(45f, Player.m_placeRotationDegrees);
    }

    [Fact]
    public void SteppingWrapsAtBothEnds()
    {
        // Going left from the first entry wraps to Fine, 22.5°. Going right from the last wraps to
        // Right, 90°.
        Step("LeftArrow");
        Assert.Equal(22.5f, Player.m_placeRotationDegrees);
        Step("RightArrow");
        Assert.Equal(90f, Player.m_placeRotationDegrees);
    }

    [Fact]
    public void BadAndTooSmallEntriesAreLoggedAndSkipped()
    {
        // "x", "1:One" and "8:a:b" give three log lines. With only "4:Right" left, stepping stays
        // at 90°.
        Configs.RotationSegments.Value = new StringList("x", "1:One", "8:a:b", "4:Right");
        Step("RightArrow");
        Assert.Equal(3, Regex.Matches(TakeLog(), "Invalid rotation segments").Count);
        Assert.Equal(90f, Player.m_placeRotationDegrees);
    }

    [Fact]
    public void AnEmptyListIsLoggedAndTheSettingOffChangesNothing()
    {
        Configs.RotationSegments.Value = new StringList();
        Step("RightArrow");
        Assert.Contains("No rotation segments defined.", TakeLog());
        Configs.RotationSegments.Value = new StringList("4:Right", "8:Diagonal");
        // With the setting off, the step leaves the angle at 22.5° and shows no message.
        Configs.RotationAngleChange.Value = false;
        Step("RightArrow");
        Assert.Equal(22.5f, Player.m_placeRotationDegrees);
        Assert.Null(MessageHud.m_centerMessage);
    }

    [Fact]
    public void CopyingAPieceSelectsTheEntryWhoseStepFitsItsTurn()
    {
        // A wall at yaw 45 fits the Diagonal step, so the index is 45 / 45 = 1.
        Player.m_hovering = Spawn("wood_wall", Vector3.zero, 45);
        Player.CopyPiece();
        Assert.Equal(45f, Player.m_placeRotationDegrees);
        Assert.Equal(1, Player.m_placeRotation);
        Assert.Equal("Build rotation: Diagonal (8 segments, 45°)", MessageHud.m_centerMessage);
        Game.SpawnPlayer(Vector3.zero);
        Step("RightArrow");
        Assert.Equal(45f, Player.m_placeRotationDegrees);
    }

    [Fact]
    public void CopyKeepsTheStepWhenItsEntryIsCurrentOrNoneFits()
    {
        // 10° fits no entry, and 90° fits the current one, so the step stays at 90° and no message
        // is shown.
        Player.m_placeRotationDegrees = 90;
        Player.m_hovering = Spawn("wood_wall", Vector3.zero, 10);
        Player.CopyPiece();
        Player.m_hovering = Spawn("wood_wall", Vector3.zero, 90);
        Player.CopyPiece();
        Assert.Equal(90f, Player.m_placeRotationDegrees);
        Assert.Null(MessageHud.m_centerMessage);
    }

    [Fact]
    public void RandomRotationsAtGhostSetupAndAfterPlacingStayWithinTheSteps()
    {
        var wall = GlobalStatic.GetPrefab<Piece>("wood_wall");
        wall.m_randomInitBuildRotation = true;
        // At 90° there are four positions, so across 40 selections and placements of a randomly
        // rotated wall the index stays within 0–3. The prefab flag is reset at the end.
        Player.m_placeRotationDegrees = 90;
        Player.m_noPlacementCost = true;
        for (var i = 0; i < 40; i++)
        {
            Player.SetSelectedPiece(new Vector2Int(1, 0));
            Assert.InRange(Player.m_placeRotation, 0, 3);
            Player.PlacePiece(wall);
            Assert.InRange(Player.m_placeRotation, 0, 3);
        }
        wall.m_randomInitBuildRotation = false;
    }

    [Fact]
    public void GhostSetupFacesTheCamera()
    {
        // The ghost's index is set from the camera's yaw of 350°.
        GameCamera.instance.transform.rotation = Quaternion.Euler(0, 350, 0);
        Player.SetSelectedPiece(new Vector2Int(1, 0));
        Assert.Equal(8, Player.m_placeRotation);
    }

    [Fact]
    public void GhostSetupKeepsTheRotationNearAStationWithTheCheatAndWhenOff()
    {
        GameCamera.instance.transform.rotation = Quaternion.Euler(0, 350, 0);
        // Sets index 3, then selects a piece and expects it kept. This is run near a station, with
        // the no-cost cheat, and with the reset setting off.
        void Check()
        {
            Player.m_placeRotation = 3;
            Player.SetSelectedPiece(new Vector2Int(1, 0));
            Assert.Equal(3, Player.m_placeRotation);
        }
        var station = Spawn("piece_workbench", new Vector3(5, 0, 0));
        Check();
        Object.Destroy(station);
        Player.m_noPlacementCost = true;
        Check();
        Player.m_noPlacementCost = false;
        Configs.ResetBuildCursorRotation.Value = false;
        Check();
    }
}
