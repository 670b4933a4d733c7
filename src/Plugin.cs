using BepInEx;
using HarmonyLib;
using ZenConstruction.Section;

namespace ZenConstruction;

/// <summary>
/// The start: BepInEx loads this class; it binds the settings, patches the game and runs the input
/// handlers each frame while a local player exists.
/// </summary>
[HarmonyPatch]
public class Plugin : BaseUnityPlugin
{
    private void Awake()
    {
        Configs.Bind(Config);
        Localization.AddWord("msg_build_rotation", "Build rotation: $1 ($2 segments, $3)");
        new Harmony("ZenConstruction").PatchAll(typeof(Plugin).Assembly);
        QuickSelectBuild.CreateKeyHints();
        DoorRules.HotRestore();
        Configs.PavedRoadNoDeform.SettingChanged += (_, _) => PavedRoadTool.UpdateTool();
        Logger.Info("Loaded");
    }

    private void Update()
    {
        if (!Player.m_localPlayer) { return; }

        BuildRotation.HandleInput();
        QuickSelectBuild.HandleInput();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    private static void ZNetScene_Awake()
    {
        Structure.SetupPrefabs();
        RecoverAllMats.SetupPrefabs();
        DoorRules.SetupPrefabs();
        PavedRoadTool.UpdateTool();
    }
}
