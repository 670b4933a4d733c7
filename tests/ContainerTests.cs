using UnityEngine;
using Xunit;
using Zen.Lib;
using Zen.Lib.Config;
using ZenConstruction;

namespace Tests;

public class ContainerTests : World
{
    static readonly Piece Workbench = GlobalStatic.GetPrefab<Piece>("piece_workbench");

    /// <summary>
    /// The Container is taken from the spawned object's children, so a prefab such as "Cart" also
    /// works when its container is not on the root. A wood count of 0 adds no wood.
    /// </summary>
    static Container Chest(Vector3 at, int wood = 0, string prefab = "piece_chest_wood")
    {
        var chest = Spawn(prefab, at).transform.GetComponentInChildren<Container>();
        chest.GetInventory().AddItem(GlobalStatic.GetPrefab("Wood"), wood);
        return chest;
    }

    /// <summary>
    /// The recipe has a single wood requirement. With oneIngredient set, the recipe requires only
    /// one ingredient.
    /// </summary>
    static Recipe Recipe(int wood, bool oneIngredient) => new()
    {
        m_resources = [new Piece.Requirement { m_resItem = GlobalStatic.GetPrefab<ItemDrop>("Wood"), m_amount = wood }],
        m_requireOnlyOneIngredient = oneIngredient
    };

    int Wood(Inventory inventory) => inventory.CountItems("$item_wood", -1, true);

    [Fact]
    public void BuildingAndCraftingCountAndPayFromTheOpenContainer()
    {
        // The player holds 14 wood and the chest 10. The requirement text counts both, 14 + 10 =
        // 24, against the workbench's 10. The 20-wood recipe then takes all 14 from the player and
        // the remaining 6 from the chest, leaving 4 in it.
        Give("Wood", 14);
        var chest = Chest(new Vector3(2, 0, 0), 10);
        chest.Interact(Player, false, false);
        InventoryGui.instance.m_selectedRecipe.Recipe = Recipe(20, false);
        Assert.Equal("24/10", InventoryGui.instance.SetupRequirement(Workbench.m_resources[0], Player));
        Assert.True(InventoryGui.instance.DoCrafting(Player));
        Assert.Equal(0, Wood(Player.GetInventory()));
        Assert.Equal(4, Wood(chest.GetInventory()));
        // The player now has 6 and the chest 4 + 6 = 10. The 10-wood workbench takes the player's
        // 6 and 4 from the chest, leaving 6.
        Give("Wood", 6);
        chest.GetInventory().AddItem(GlobalStatic.GetPrefab("Wood"), 6);
        Assert.True(Player.PlacePiece(Workbench));
        Assert.Equal(0, Wood(Player.GetInventory()));
        Assert.Equal(6, Wood(chest.GetInventory()));
    }

    [Fact]
    public void APlayerWhoCoversTheCostTakesNothingFromTheContainer()
    {
        // The player's 12 covers the cost of 10 alone, so the chest keeps all 10.
        Give("Wood", 12);
        var chest = Chest(new Vector3(2, 0, 0), 10);
        chest.Interact(Player, false, false);
        Assert.True(Player.PlacePiece(Workbench));
        Assert.Equal(2, Wood(Player.GetInventory()));
        Assert.Equal(10, Wood(chest.GetInventory()));
    }

    [Fact]
    public void WithNoContainerOpenThePulledCartCountsOnlyWhileCartBuildingIsOn()
    {
        // The player's 6 wood cannot pay the 10 alone. With the setting off the cart is not
        // counted and placing fails. With it on, placing takes the player's 6 and 4 from the
        // cart's 10, leaving 6.
        Give("Wood", 6);
        var cart = Spawn("Cart", new Vector3(2, 0, 0)).GetComponent<Vagon>();
        cart.m_container.GetInventory().AddItem(GlobalStatic.GetPrefab("Wood"), 10);
        cart.AttachTo(Player.gameObject);
        Configs.ContainerOpenAttached.Value = false;
        Assert.False(Player.PlacePiece(Workbench));
        Configs.ContainerOpenAttached.Value = true;
        Assert.True(Player.PlacePiece(Workbench));
        Assert.Equal(6, Wood(cart.m_container.GetInventory()));
    }

    [Fact]
    public void OneIngredientRecipesCountThePlayersItemsAlone()
    {
        // The recipe needs 5 and the player has 2. The open chest's 10 is not added for a
        // one-ingredient recipe, so crafting fails and the text shows only the player's 2.
        Give("Wood", 2);
        Chest(new Vector3(2, 0, 0), 10).Interact(Player, false, false);
        InventoryGui.instance.m_selectedRecipe.Recipe = Recipe(5, true);
        Assert.False(InventoryGui.instance.DoCrafting(Player));
        Assert.Equal("2/10", InventoryGui.instance.SetupRequirement(Workbench.m_resources[0], Player));
    }

    [Fact]
    public void AVehiclesContainerShowsTheVehiclesNameAndAPlainOneItsOwn()
    {
        // A cart's container is titled with the vehicle name and a chest with its own name. Each
        // title is read only after a frame.
        Chest(new Vector3(2, 0, 0), 0, "Cart").Interact(Player, false, false);
        Frame();
        Assert.Equal("$tool_cart", InventoryGui.instance.m_containerName.text);
        InventoryGui.instance.CloseContainer();
        Chest(new Vector3(-2, 0, 0)).Interact(Player, false, false);
        Frame();
        Assert.Equal("$piece_chest", InventoryGui.instance.m_containerName.text);
    }

    [Fact]
    public void UsingAStationOpensTheClosestContainerHighlightedUntilClosed()
    {
        // The station at x = 3 is 3 from the chest at 6 and 9 from the chest at 12, so the nearer
        // chest opens. Gamepad input is on here, and the asserts show the active group is then 3.
        ZInput.m_gamepadActive = true;
        Chest(new Vector3(12, 0, 0));
        var chest = Chest(new Vector3(6, 0, 0));
        Spawn("piece_workbench", new Vector3(3, 0, 0)).GetComponent<CraftingStation>().Interact(Player, false, false);
        Assert.Null(InventoryGui.instance.m_currentContainer);
        Frame();
        Assert.Same(chest, InventoryGui.instance.m_currentContainer);
        // The chosen chest stays highlighted while open. One frame after it closes, the highlight
        // set is empty.
        Assert.Contains(chest.m_piece, Highlight.Selected);
        Assert.Equal(3, InventoryGui.instance.m_activeGroup);
        InventoryGui.instance.CloseContainer();
        Frame();
        Assert.Empty(Highlight.Selected);
    }

    [Fact]
    public void StationsSkipIgnoredInUseAndWardedContainersAndIgnoredOrOwnStations()
    {
        // From the station at x = 3, the in-use chest at 4 and the warded chest at 5 are passed
        // over, so the chest at 7 opens.
        var station = Spawn("piece_workbench", new Vector3(3, 0, 0)).GetComponent<CraftingStation>();
        Chest(new Vector3(4, 0, 0)).m_inUse = true;
        Spawn("piece_chest_wood", new Vector3(5, 0, 0)).AddComponent<PrivateArea>().m_radius = 0.5f;
        var open = Chest(new Vector3(7, 0, 0));
        // Closes whatever is open, uses the station, runs a frame and returns the container
        // opened.
        Container Use()
        {
            InventoryGui.instance.CloseContainer();
            station.Interact(Player, false, false);
            Frame();
            return InventoryGui.instance.m_currentContainer;
        }
        Assert.Same(open, Use());
        // With this setting on, the new chest at x = -1 is picked over the one at 7, though both
        // are 4 from the station.
        Configs.StationContainerOpenPlayer.Value = true;
        Assert.Same(Chest(new Vector3(-1, 0, 0)), Use());
        Configs.ContainersIgnored.Value = new StringList("piece_chest_wood");
        Assert.Null(Use());
        Configs.ContainersIgnored.Value = new StringList();
        Configs.StationsIgnored.Value = new StringList("piece_workbench");
        Assert.Null(Use());
        Configs.StationsIgnored.Value = new StringList();
        // Once the station has a Container in a child of its own, using it opens nothing.
        var own = new GameObject("box");
        own.transform.parent = station.transform;
        own.AddComponent<Container>();
        Assert.Null(Use());
    }

    [Fact]
    public void OpeningTheInventoryOpensTheAttachedVehiclesContainer()
    {
        var cart = Spawn("Cart", new Vector3(2, 0, 0)).GetComponent<Vagon>();
        cart.AttachTo(Player.gameObject);
        // The cart's container needs two frames after the inventory opens, the ship's only one.
        InventoryGui.instance.Show(null);
        Frame();
        Frame();
        Assert.Same(cart.m_container, InventoryGui.instance.m_currentContainer);
        Assert.Equal("$tool_cart", InventoryGui.instance.m_containerName.text);
        cart.Detach();
        InventoryGui.instance.CloseContainer();
        var ship = Spawn("Karve", new Vector3(-2, 0, 0)).GetComponent<Ship>();
        Player.StartDoodadControl(ship);
        InventoryGui.instance.Show(null);
        Frame();
        Assert.Same(ship.GetComponentInChildren<Container>(), InventoryGui.instance.m_currentContainer);
    }

    [Fact]
    public void TheAttachedDistanceHoldsOnlyWhileAttached()
    {
        // The cart is 8 away. While it is attached its container opens and stays open. One frame
        // after it detaches, the container closes.
        var cart = Spawn("Cart", new Vector3(8, 0, 0)).GetComponent<Vagon>();
        cart.AttachTo(Player.gameObject);
        cart.m_container.Interact(Player, false, false);
        Frame();
        Assert.True(InventoryGui.instance.IsContainerOpen());
        cart.Detach();
        Frame();
        Assert.False(InventoryGui.instance.IsContainerOpen());
    }
}
