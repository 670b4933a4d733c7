/*
 * Tests the hammer quick-select keys. A tap puts the best usable hammer in hand, or shows the
 * missing-item message. A hold of Repair switches between the repair tool and the last piece. The
 * tests also cover that a new player starts on the repair tool and when the Repair and Place key
 * hints are shown or hidden.
 */
using UnityEngine;
using Xunit;

namespace Tests;

public class QuickSelectTests : World
{
    static void Hold(string button)
    {
        // The button stays down for ten frames so the press counts as a hold, then one more frame
        // runs after release.
        ZInput.Press(button);
        for (var i = 0; i < 10; i++) { PlayerLoop.RunFrame(); }
        ZInput.Release(button);
        Frame();
    }

    Vector2Int Selected => Player.m_buildPieces.GetSelectedIndex();

    [Fact]
    public void APressPutsTheBestUsableHammerInHandAndASecondPutsItAway()
    {
        // Qualities 1, 2 and 3. The quality-3 hammer has durability 0, so the quality-2 one is
        // chosen.
        Give("Hammer").m_quality = 1;
        var best = Give("Hammer");
        best.m_quality = 2;
        var broken = Give("Hammer");
        broken.m_quality = 3;
        broken.m_durability = 0;
        Tap();
        Assert.Same(best, Player.RightItem);
        Tap();
        Assert.Null(Player.RightItem);
    }

    [Fact]
    public void WithoutAUsableHammerThePressShowsTheMissingItem()
    {
        Give("Hammer").m_durability = 0;
        Tap();
        Assert.Null(Player.RightItem);
        Assert.Equal("$msg_missingitem: $item_hammer", MessageHud.m_centerMessage);
    }

    [Fact]
    public void HoldingRepairSelectsTheRepairToolAndHoldingAgainRestoresThePieceUnlessOneWasPicked()
    {
        var hammer = Give("Hammer");
        Player.EquipItem(hammer);
        Player.SetSelectedPiece(new Vector2Int(2, 0));
        // Holding Build keeps piece (2, 0).
        Hold("Build");
        Assert.Equal(new Vector2Int(2, 0), Selected);
        // The first Repair hold moves to the repair tool at (0, 0) and keeps the hammer in hand.
        // The second hold returns to (2, 0).
        Hold("Repair");
        Assert.Equal(new Vector2Int(0, 0), Selected);
        Assert.Same(hammer, Player.RightItem);
        Hold("Repair");
        Assert.Equal(new Vector2Int(2, 0), Selected);
        // This hold lands on the repair tool. Piece (3, 0) is then picked from the menu, so the
        // next hold goes to the repair tool again instead of back to (2, 0).
        Hold("Repair");
        Hud.instance.SelectPiece(new Vector2Int(3, 0));
        Hold("Repair");
        Assert.Equal(new Vector2Int(0, 0), Selected);
    }

    [Fact]
    public void OnGamepadWithTheMenuOpenHoldingDoesNothing()
    {
        Player.EquipItem(Give("Hammer"));
        Player.SetSelectedPiece(new Vector2Int(2, 0));
        // With gamepad input and the piece menu open, the hold changes neither the piece nor the
        // item in hand.
        ZInput.m_gamepadActive = true;
        Hud.instance.m_pieceSelectionVisible = true;
        Hold("Repair");
        Assert.Equal(new Vector2Int(2, 0), Selected);
        Assert.NotNull(Player.RightItem);
    }

    [Fact]
    public void APlayerWakingWithTheHammerInHandStartsOnTheRepairTool()
    {
        var hammer = Give("Hammer");
        Player.EquipItem(hammer);
        Player.SetSelectedPiece(new Vector2Int(2, 0));
        // A second Player is given a hoe while inactive and keeps it when activated. Only after
        // Game.SpawnPlayer is the hammer's piece table on index 0.
        var other = new GameObject("Player");
        other.SetActive(false);
        var hoe = Give("Hoe");
        other.AddComponent<Player>().EquipItem(hoe);
        other.SetActive(true);
        Assert.Same(hoe, other.GetComponent<Player>().RightItem);
        Game.SpawnPlayer(Vector3.zero);
        Assert.Equal(new Vector2Int(0, 0), hammer.m_shared.m_buildPieces.GetSelectedIndex());
    }

    [Fact]
    public void TheRepairHintShowsOnlyWithTheHammerAndPlaceHidesWithTheMenu()
    {
        Player.EquipItem(Give("Hammer"));
        Frame();
        Assert.Contains("Repair", KeyHints.instance.m_hints);
        Assert.DoesNotContain("Repair", KeyHints.instance.m_hidden);
        Hud.instance.m_pieceSelectionVisible = true;
        Frame();
        Assert.Contains("Place", KeyHints.instance.m_hidden);
        Player.UnequipItem(Player.RightItem);
        Frame();
        Assert.Contains("Repair", KeyHints.instance.m_hidden);
    }
}
