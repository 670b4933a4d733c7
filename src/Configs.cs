/*
 * Holds the plug-in's settings as BepInEx config entries and registers them all in one Bind call.
 * The entries are grouped into the Build, Structure, Container, Station and Door sections of the
 * config file. Every entry is a public static field that stays null until Bind has run, so Bind
 * must come before any code reads a field or CanBuildFromCart. Each Bind call returns the value
 * already saved under its section and key when there is one, and uses the given default only when
 * the key is new.
 */
using BepInEx.Configuration;
using UnityEngine;
using Zen.Lib.Config;

namespace ZenConstruction;

internal static class Configs
{
    /// <summary>
    /// Switches are read through Value. Most start on; PavedRoadNoDeform and
    /// StationContainerOpenPlayer start off.
    /// </summary>
    public static ConfigEntry<bool> RotationAngleChange, ResetBuildCursorRotation, ContainerOpenCraft,
        ContainerRenameForVehicle, ContainerOpenAttached, StationContainerOpen, StationContainerHighlight,
        StationContainerOpenPlayer, DoorIronGateBeam, DoorSyncMirrored, PavedRoadNoDeform, ShowSnapIcon,
        BuildOnScenery, BuildOnSceneryNoTreeSupport;

    /// <summary>
    /// Distances are in world units. StationContainerRange and ContainerOpenAttachedMaxDistance
    /// both start at 10, and NoBuildLocationsRadius starts at 30.
    /// </summary>
    public static ConfigEntry<float> StationContainerRange, ContainerOpenAttachedMaxDistance,
        StationExtensionDistanceScale, NoBuildLocationsRadius;

    public static ConfigEntry<KeyCode> DoorSyncMirroredBypassKey;

    /// <summary>
    /// Name lists: every one except RotationSegments starts empty, so by default none of them
    /// matches any piece, station, container or location.
    /// </summary>
    public static ConfigEntry<StringList> RotationSegments, StationsIgnored, ContainersIgnored, RecoverAllMats,
        NoSupportPrefabs, BuildOnSceneryAllowPrefabs, NoBuildLocations;

    /// <summary>Building from the pulled cart goes with opening the attached vehicle's container.</summary>
    public static bool CanBuildFromCart => ContainerOpenAttached.Value;

    /// <summary>
    /// Must run once before any field is read, because each field is assigned only here.
    /// </summary>
    public static void Bind(ConfigFile config)
    {
        RotationAngleChange = config.Bind("Build", "RotationAngleChange", true,
            "Shift+Left/Right (gamepad Alt + D-pad) steps through RotationSegments");
        // The 16-segment entry comes first, and 360 / 16 = 22.5, the player's default turn per
        // rotation step.
        RotationSegments = config.Bind("Build", "RotationSegments", new StringList("16:Normal", "8:Coarse", "32:Fine"),
            "Rotation steps as segments:label, segments 2 or more");
        ResetBuildCursorRotation = config.Bind("Build", "ResetBuildCursorRotation", true,
            "A new ghost faces the camera, unless near a crafting station");
        ShowSnapIcon = config.Bind("Build", "ShowSnapIcon", true, "Holding alternative placement shows the snap icon");
        PavedRoadNoDeform = config.Bind("Build", "PavedRoadNoDeform", false, "The paved road does not smooth the terrain");
        RecoverAllMats = config.Bind("Build", "RecoverAllMats", new StringList(),
            "Pieces whose every material is recovered on removal");
        NoSupportPrefabs = config.Bind("Structure", "NoSupportPrefabs", new StringList(), "Pieces that support nothing");
        BuildOnScenery = config.Bind("Structure", "BuildOnScenery", true, "Pieces may stand on any scenery");
        // This list and BuildOnSceneryNoTreeSupport take effect only while BuildOnScenery is
        // false, and BuildOnScenery starts as true.
        BuildOnSceneryAllowPrefabs = config.Bind("Structure", "BuildOnSceneryAllowPrefabs", new StringList(),
            "With BuildOnScenery off: pieces that may stand anywhere and support nothing");
        BuildOnSceneryNoTreeSupport = config.Bind("Structure", "BuildOnSceneryNoTreeSupport", true,
            "With BuildOnScenery off: trees support nothing");
        // The default of 1 leaves the reach of station extensions as it is.
        StationExtensionDistanceScale = config.Bind("Structure", "StationExtensionDistanceScale", 1f,
            "Station extensions reach this much farther, when above 1");
        NoBuildLocations = config.Bind("Structure", "NoBuildLocations", new StringList(), "Locations where nothing is built");
        NoBuildLocationsRadius = config.Bind("Structure", "NoBuildLocationsRadius", 30f, "No-build radius of those locations");
        ContainerOpenCraft = config.Bind("Container", "ContainerOpenCraft", true,
            "Building and crafting use the open container's items");
        ContainerRenameForVehicle = config.Bind("Container", "ContainerRenameForVehicle", true,
            "A cart's or ship's container shows the vehicle's name");
        ContainerOpenAttached = config.Bind("Container", "ContainerOpenAttached", true,
            "The inventory opens the pulled cart's or steered ship's container, and builds from the cart");
        ContainerOpenAttachedMaxDistance = config.Bind("Container", "ContainerOpenAttachedMaxDistance", 10f,
            "While attached, the container closes past this distance");
        ContainersIgnored = config.Bind("Container", "ContainersIgnored", new StringList(), "Containers never opened at a station");
        StationContainerOpen = config.Bind("Station", "StationContainerOpen", true,
            "Using a crafting station opens the closest container");
        StationContainerHighlight = config.Bind("Station", "StationContainerHighlight", true,
            "That container is highlighted until closed");
        StationContainerOpenPlayer = config.Bind("Station", "StationContainerOpenPlayer", false,
            "Look for it around the player first");
        StationContainerRange = config.Bind("Station", "StationContainerRange", 10f, "How far to look for it");
        StationsIgnored = config.Bind("Station", "StationsIgnored", new StringList(), "Stations that open no container");
        DoorSyncMirrored = config.Bind("Door", "DoorSyncMirrored", true, "Opening one of a mirrored pair opens both");
        DoorSyncMirroredBypassKey = config.Bind("Door", "DoorSyncMirroredBypassKey", KeyCode.LeftAlt,
            "Held, only one door of the pair opens");
        DoorIronGateBeam = config.Bind("Door", "DoorIronGateBeam", true, "The iron grate shows its beam");
    }
}
