/*
 * Tests the pairing of double doors: opening one door also opens a neighbour that mirrors it,
 * unless the bypass key is held or the neighbour fails a rule of distance, height, side, facing or
 * door type. Doors that exist before a test starts are paired too. A setting hides the iron
 * grate's beam on the shared prefab.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib;
using ZenConstruction;
using ZenConstruction.Section;

namespace Tests;

public class DoorTests : World
{
    /// <summary>Opens a door at (0, 0, 20) facing +z; whether the door at the offset, turned by yaw, opens too.</summary>
    static bool OpensOther(Vector3 offset, float yaw = 180, string name = "iron_door")
    {
        // Both doors are destroyed before the return so that later calls in the same test start
        // clean. The states are read from the components kept in locals.
        var at = new Vector3(0, 0, 20);
        var door = Door(name, at, 0).GetComponent<Door>();
        var other = Door(name, at + offset, yaw).GetComponent<Door>();
        door.Interact(Player.m_localPlayer, false, false);
        Object.Destroy(door.gameObject);
        Object.Destroy(other.gameObject);
        return door.m_state != 0 && other.m_state != 0;
    }

    [Fact]
    public void OpeningOneOfAMirroredPairOpensTheOtherUnlessTheBypassKeyIsHeld()
    {
        Assert.True(OpensOther(new Vector3(-1.5f, 0, 0)));
        ZInput.Press("LeftAlt");
        Assert.False(OpensOther(new Vector3(-1.5f, 0, 0)));
        ZInput.Release("LeftAlt");
    }

    [Fact]
    public void DoorsThatAreIgnoredFarHigherOverlappingOnTheRightOrNotMirroredStayShutAndDestroyedOnesAreForgotten()
    {
        // In order: an ignored door type, a door 3 away, one 1 higher, one on the same spot, one
        // on the right, and one with yaw 0 (not mirrored). None of them opens.
        Assert.False(OpensOther(new Vector3(-1.5f, 0, 0), name: "wood_door"));
        Assert.False(OpensOther(new Vector3(-3, 0, 0)));
        Assert.False(OpensOther(new Vector3(-1.5f, 1, 0)));
        Assert.False(OpensOther(Vector3.zero));
        Assert.False(OpensOther(new Vector3(1.5f, 0, 0)));
        Assert.False(OpensOther(new Vector3(-1.5f, 0, 0), 0));
        // A door at -1.5 is destroyed at once. The pair at -2 still opens, so the destroyed door
        // is not kept as a partner.
        Object.Destroy(Door("iron_door", new Vector3(-1.5f, 0, 20), 180));
        Assert.True(OpensOther(new Vector3(-2, 0, 0)));
    }

    [Fact]
    public void DoorsThatExistedBeforeTheStartArePairedToo()
    {
        // Only doors beyond x = 90 are used here. They are all closed first, so the assert shows
        // that opening one opened the others.
        var doors = Object.FindObjectsByType<Door>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Where(d => d.transform.position.x > 90).ToList();
        doors.ForEach(d => d.m_state = 0);
        doors[0].Open(doors[0].transform.forward);
        Assert.All(doors, d => Assert.NotEqual(0, d.m_state));
    }

    [Fact]
    public void TheIronGrateBeamIsHiddenOnlyWithTheSettingOff()
    {
        var beam = GlobalStatic.GetPrefab("iron_grate").transform.Find("New").GetChild(0).gameObject;
        Assert.True(beam.activeSelf);
        Configs.DoorIronGateBeam.Value = false;
        DoorRules.SetupPrefabs();
        Assert.False(beam.activeSelf);
        // The beam lives on the shared prefab, so it is switched back on for later tests.
        beam.SetActive(true);
    }
}
