/*
 * Tests the building rules, each driven by a config value: road deforming, material recovery, the
 * alt-place snap icon, lists that turn off support, limits on building on scenery and trees,
 * station extension reach, and no-build zones around locations. Thing makes bare objects to act as
 * targets or supports. Status places the hammer's ghost against one target. Supported reports
 * whether a wall standing on one object gets support after a frame.
 */
using UnityEngine;
using Xunit;
using Zen.Lib;
using Zen.Lib.Config;
using ZenConstruction;
using ZenConstruction.Section;

namespace Tests;

public class StructureTests : World
{
    /// <summary>
    /// These prefabs are static and shared by every test, so a test that renames or nulls parts of
    /// them puts them back before it ends.
    /// </summary>
    static readonly GameObject Hoe = GlobalStatic.GetPrefab("Hoe");
    static readonly GameObject Road = Hoe.GetComponent<PieceTable>().m_pieces[0];

    static GameObject Thing(string name, Vector3 at, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        foreach (var t in components) { go.AddComponent(t); }
        return go;
    }

    /// <summary>
    /// The ghost is updated directly, so the status depends only on the given target and normal.
    /// The default normalY of 0.5 counts as steep, while 0.9 and 1 count as flat ground.
    /// </summary>
    Player.PlacementStatus Status(GameObject target, float normalY = 0.5f)
    {
        Player.EquipItem(Give("Hammer"));
        Player.SetSelectedPiece(new Vector2Int(1, 0));
        Player.m_placementTarget = target;
        Player.m_placementNormal = new Vector3(0, normalY, 0);
        Player.UpdatePlacementGhost(false);
        return Player.m_placementStatus;
    }

    /// <summary>Whether a wall resting only on the given support has support after a frame.</summary>
    static bool Supported(GameObject below)
    {
        // The collider gives the wall something to rest on. The wall is spawned one unit above it.
        below.AddComponent<Collider>();
        var wall = Spawn("wood_wall", below.transform.position + new Vector3(0, 1, 0)).GetComponent<WearNTear>();
        Frame();
        // Both objects are removed so that later checks at the same spot start empty.
        // m_haveSupport still holds what the frame worked out.
        Object.Destroy(below);
        Object.Destroy(wall.gameObject);
        return wall.m_haveSupport;
    }

    [Fact]
    public void TheRoadFollowsPavedRoadNoDeformAndMissingPartsAreLogged()
    {
        // The road prefab follows the config as soon as the value changes. When deforming is off,
        // both smoothing and alt ground placement are off.
        Configs.PavedRoadNoDeform.Value = true;
        Assert.False(Road.GetComponent<TerrainOp>().m_settings.m_smooth);
        Assert.False(Road.GetComponent<Piece>().m_allowAltGroundPlacement);
        Configs.PavedRoadNoDeform.Value = false;
        Assert.True(Road.GetComponent<TerrainOp>().m_settings.m_smooth);
        // Each step breaks one part and restores it before the next, so each log line below comes
        // from exactly one missing part: the renamed hoe, the null piece table and the renamed
        // road.
        Hoe.name = "Rake";
        PavedRoadTool.UpdateTool();
        Hoe.name = "Hoe";
        Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = null;
        PavedRoadTool.UpdateTool();
        Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = Hoe.GetComponent<PieceTable>();
        Road.name = "road";
        PavedRoadTool.UpdateTool();
        Road.name = "paved_road_v2";
        var log = TakeLog();
        Assert.Contains("Hoe not found", log);
        Assert.Contains("PieceTable not found", log);
        Assert.Contains("Unable to find paved_road_v2", log);
    }

    [Fact]
    public void ListedPiecesRecoverEveryMaterialAndUnknownNamesAreLogged()
    {
        // "nope" is not a prefab and is only logged. Every resource of wood_wall becomes
        // recoverable.
        Configs.RecoverAllMats.Value = new StringList("nope", "wood_wall");
        RecoverAllMats.SetupPrefabs();
        Assert.Contains("Prefab nope not found", TakeLog());
        Assert.All(GlobalStatic.GetPrefab<Piece>("wood_wall").m_resources, r => Assert.True(r.m_recover));
    }

    [Fact]
    public void HoldingAltPlaceShowsTheSnapIconButNotForGroundPiecesWithoutIt()
    {
        var wall = GlobalStatic.GetPrefab<Piece>("wood_wall");
        Assert.Null(Hud.instance.GetSnappingIconForPiece(wall));
        ZInput.Press("AltPlace");
        Assert.NotNull(Hud.instance.GetSnappingIconForPiece(wall));
        ZInput.Release("AltPlace");
        // With the gamepad active, JoyAltPlace shows the icon in the default layout but not in
        // Alternative1.
        ZInput.m_gamepadActive = true;
        ZInput.Press("JoyAltPlace");
        Assert.NotNull(Hud.instance.GetSnappingIconForPiece(wall));
        ZInput.InputLayout = InputLayout.Alternative1;
        Assert.Null(Hud.instance.GetSnappingIconForPiece(wall));
        Player.m_altPlace = true;
        // With deforming off, the road has no alt ground placement, so it gets no icon even while
        // alt place is held.
        Configs.PavedRoadNoDeform.Value = true;
        Assert.Null(Hud.instance.GetSnappingIconForPiece(Road.GetComponent<Piece>()));
        ZInput.Release("JoyAltPlace");
    }

    [Fact]
    public void ListedAndAllowListedPrefabsStopSupporting()
    {
        var prefab = GlobalStatic.GetPrefab<WearNTear>("wood_wall");
        foreach (var list in new[] { Configs.NoSupportPrefabs, Configs.BuildOnSceneryAllowPrefabs })
        {
            Configs.BuildOnScenery.Value = false;
            // Upper case still matches wood_wall, so name matching ignores case. Either list makes
            // a wall standing on a wall unsupported.
            list.Value = new StringList("WOOD_WALL");
            Structure.SetupPrefabs();
            Assert.False(Supported(Spawn("wood_wall", new Vector3(0, 0, 40))));
            // The shared prefab's flag is set back by hand, so that the next pass and the final
            // check start from a prefab that supports.
            prefab.m_supports = true;
            list.Value = new StringList();
        }
        Assert.True(Supported(Spawn("wood_wall", new Vector3(0, 0, 40))));
    }

    [Fact]
    public void WithoutSceneryBuildingGhostsStandOnlyOnFlatGroundTerrainPiecesOrWhenAllowListed()
    {
        var rock = Thing("rock", new Vector3(0, 0, 5));
        Assert.Equal(Player.PlacementStatus.Valid, Status(rock));
        Configs.BuildOnScenery.Value = false;
        Assert.Equal(Player.PlacementStatus.Invalid, Status(rock));
        // Steep scenery is refused. Flat ground, Heightmap terrain and built pieces are accepted.
        Assert.Equal(Player.PlacementStatus.Valid, Status(rock, 0.9f));
        Assert.Equal(Player.PlacementStatus.Valid, Status(Thing("ground", Vector3.zero, typeof(Heightmap))));
        Assert.Equal(Player.PlacementStatus.Valid, Status(Spawn("wood_wall", Vector3.zero)));
        // The rock is not on the list, so the allow list is matched against the piece being
        // placed, here wood_wall.
        Configs.BuildOnSceneryAllowPrefabs.Value = new StringList("wood_wall");
        Assert.Equal(Player.PlacementStatus.Valid, Status(rock));
    }

    [Fact]
    public void WithoutSceneryBuildingTreesSupportOnlyWhenAllowedOrTheOptionIsOff()
    {
        // Supported destroys what it is given, so each check needs a new tree.
        GameObject Tree() => Thing("Oak", new Vector3(0, 0, 60), typeof(TreeBase));
        Configs.BuildOnScenery.Value = false;
        Assert.False(Supported(Tree()));
        // This object has no TreeBase, so the name alone marks it as a tree.
        Assert.False(Supported(Thing("Beech_tree", new Vector3(0, 0, 60))));
        Assert.True(Supported(Thing("rock", new Vector3(0, 0, 60))));
        Configs.BuildOnSceneryAllowPrefabs.Value = new StringList("wood_wall");
        Assert.True(Supported(Tree()));
        Configs.BuildOnSceneryAllowPrefabs.Value = new StringList();
        Configs.BuildOnSceneryNoTreeSupport.Value = false;
        Assert.True(Supported(Tree()));
    }

    [Fact]
    public void StationExtensionsReachFartherOnlyWithAScaleAbove1()
    {
        // The workbench is 7 units away. It is out of the extension's reach at the default scale
        // and within reach at scale 1.5.
        Spawn("piece_workbench", new Vector3(7, 0, 0));
        Assert.Null(Thing("forge_ext", Vector3.zero, typeof(StationExtension)).GetComponent<StationExtension>().m_craftingStation);
        Configs.StationExtensionDistanceScale.Value = 1.5f;
        Assert.NotNull(Thing("forge_ext", Vector3.zero, typeof(StationExtension)).GetComponent<StationExtension>().m_craftingStation);
    }

    [Fact]
    public void ListedLocationsForbidBuildingWithinTheRadius()
    {
        Configs.NoBuildLocations.Value = new StringList("Ruin");
        Thing("Ruin", new Vector3(0, 0, -100), typeof(Location));
        Thing("Camp", new Vector3(100, 0, 0), typeof(Location));
        // A normal of 1 rules out the slope check. The rock at -75 is 25 units from the listed
        // Ruin and is refused. The one at -135 is 35 units away, and the one beside the unlisted
        // Camp is 5 units away; both are allowed.
        Assert.Equal(Player.PlacementStatus.Invalid, Status(Thing("rock", new Vector3(0, 0, -75)), 1));
        Assert.Equal(Player.PlacementStatus.Valid, Status(Thing("rock", new Vector3(0, 0, -135)), 1));
        Assert.Equal(Player.PlacementStatus.Valid, Status(Thing("rock", new Vector3(100, 0, 5)), 1));
    }
}
