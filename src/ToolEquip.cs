namespace ZenConstruction;

internal static class ToolEquip
{
    /// <summary>Puts the hammer in the local player's hand, or away when it is already there.</summary>
    public static void ToggleHammer(ItemDrop.ItemData hammer)
    {
        var player = Player.m_localPlayer;
        if (player.RightItem == hammer)
        {
            player.UnequipItem(hammer);
            return;
        }

        player.QueueEquipAction(hammer);
    }
}
