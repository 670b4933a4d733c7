/*
 * Lets the player cycle the hammer's placement rotation step through configured segment counts,
 * and keeps that step in line with pieces being copied. HandleInput turns Shift or JoyAlt plus a
 * left or right press into a step of -1 or +1. SetNextBuildRotation then re-parses the config
 * list, wraps the index, and hands the chosen entry to SetBuildRotation. SetBuildRotation writes
 * Player.m_placeRotationDegrees and records _currentIndex. A CopyPiece transpiler selects the
 * first entry whose step divides the copied piece's yaw, and a second transpiler makes random
 * placement rotation range over the current segment count.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;

namespace ZenConstruction.Section;

[HarmonyPatch]
internal static class BuildRotation
{
    /// <summary>
    /// Position of the active entry within the list returned by GetRotationConfigs, which counts
    /// only entries that parsed successfully.
    /// </summary>
    private static int _currentIndex;

    private readonly record struct RotationConfigEntry(int Segments, string Label, int Index)
    {
        /// <summary>
        /// Parsed entries always have at least 2 segments, so the zero guard only matters for the
        /// default struct. For example, 8 segments gives 45° and 12 gives 30°.
        /// </summary>
        public float AnglePerSegment => Segments == 0 ? 0 : 360f / Segments;
    }

    /// <summary>
    /// Parses strings of the form "segments:label", so "16:Fine" becomes 16 segments labelled
    /// "Fine". An entry is logged and skipped if it has no colon or more than one, a non-integer
    /// count, or fewer than 2 segments; skipped entries take no index. The config is re-read on
    /// every call.
    /// </summary>
    private static List<RotationConfigEntry> GetRotationConfigs()
    {
        var entries = new List<RotationConfigEntry>();
        var index = 0;
        foreach (var rotation in Configs.RotationSegments.Value)
        {
            var entry = rotation.Split(':');
            if (entry.Length != 2 ||
                !int.TryParse(entry[0], out var segments) ||
                segments < 2)
            {
                Zen.Logging<Plugin>.Error($"Invalid rotation segments in configs: {rotation}");
                continue;
            }

            var label = entry[1].Trim();
            entries.Add(new RotationConfigEntry(segments, label, index));
            ++index;
        }

        return entries;
    }

    private static RotationConfigEntry FindRotationConfigFromAngle(float rotationAngle)
    {
        foreach (var config in GetRotationConfigs())
        {
            // Compares in hundredths of a degree, so float noise such as 89.9999 rounds to 9000.
            // With yaw 90 and 8 segments, 9000 % 4500 == 0 matches; with yaw 30, 3000 % 4500 fails
            // while 12 segments matches. A yaw of 0 matches every entry, so the first entry wins.
            if (Mathf.RoundToInt(rotationAngle * 100f) % Mathf.RoundToInt(config.AnglePerSegment * 100f) == 0)
            {
                return config;
            }
        }

        // The default value has Segments 0, and the CopyPiece intercept compares against it to
        // detect that nothing matched.
        return default;
    }

    public static void HandleInput()
    {
        if (!Configs.RotationAngleChange.Value) { return; }

        if (!Zen.Lib.UI.IsBuildModeActive) { return; }

        if (!Player.m_localPlayer.IsUsing("Hammer")) { return; }

        var direction = 0;
        // If left and right are both pressed in the same frame, right wins because it is checked
        // second.
        if (ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetButton(Zen.Lib.Controls.ControlInputs.JoyAlt))
        {
            if (ZInput.GetKeyDown(KeyCode.LeftArrow, true) ||
                ZInput.GetButtonDown("JoyDPadLeft"))
            {
                direction = -1;
            }

            if (ZInput.GetKeyDown(KeyCode.RightArrow, true) ||
                ZInput.GetButtonDown("JoyDPadRight"))
            {
                direction = +1;
            }
        }

        if (direction != 0)
        {
            SetNextBuildRotation(direction);
        }
    }

    private static void SetNextBuildRotation(int direction)
    {
        if (!Player.m_localPlayer) { return; }

        var configs = GetRotationConfigs();

        if (configs.Count == 0)
        {
            Zen.Logging<Plugin>.Info("No rotation segments defined.");
            return;
        }

        // Wraps in both directions: with 3 entries, index 2 plus 1 gives 3 % 3 = 0, and index 0
        // minus 1 gives -1, which becomes 2.
        var index = _currentIndex + direction;
        index = index < 0
            ? configs.Count - 1
            : index % configs.Count;

        var config = configs[index];

        SetBuildRotation(Player.m_localPlayer, config);
    }

    private static void SetBuildRotation(Player player, RotationConfigEntry config)
    {
        // The step is formatted to at most two decimals, so 7 segments shows as "51.43°".
        var msg = Zen.Lib.StringExt.Localize("$msg_build_rotation", config.Label, config.Segments.ToString(),
            $"{config.AnglePerSegment:0.##}°");
        // Recorded so the next cycle steps from this entry and the CopyPiece intercept can tell
        // when nothing would change.
        _currentIndex = config.Index;
        player.m_placeRotationDegrees = config.AnglePerSegment;
        player.Message(MessageHud.MessageType.Center, msg);
    }

    [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
    [HarmonyPostfix]
    private static void Game_SpawnPlayer()
    {
        // Resets the index to the first entry on every spawn; the player's current rotation step
        // is not touched here.
        _currentIndex = 0;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.CopyPiece))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Player_CopyPiece(IEnumerable<CodeInstruction> codes)
    {
        void InterceptPiece(Player player, Piece piece)
        {
            var rotationAngle = piece.transform.rotation.eulerAngles.y;
            var config = FindRotationConfigFromAngle(rotationAngle);
            // When no entry fits, or the matching entry is already selected and its step set, nothing
            // is reapplied and no message is shown.
            if (config == default || config.Index == _currentIndex && config.AnglePerSegment == player.m_placeRotationDegrees) { return; }

            SetBuildRotation(player, config);
        }

        // Anchors on the first load of this.m_placeRotationDegrees in CopyPiece. The call is
        // inserted before it, so that load reads the value after the intercept may have updated
        // it.
        var match = new CodeMatch[]
        {
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(Player), nameof(Player.m_placeRotationDegrees)))
        };

        // Pushes the player and local slot 1 as the Piece, then calls InterceptPiece, which
        // consumes both values and leaves the stack as the original code expects.
        var instructions = new CodeInstruction[]
        {
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldloc_1),
            new(OpCodes.Call, new System.Action<Player, Piece>(InterceptPiece).Method)
        };

        return new CodeMatcher(codes)
            .MatchStartForward(match)
            .Insert(instructions)
            .InstructionEnumeration();
    }

    [HarmonyPatch]
    [HarmonyPriority(Priority.Last)]
    private static class SegmentRandomization
    {
        [UsedImplicitly]
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            return new System.Reflection.MethodBase[]
            {
                AccessTools.DeclaredMethod(typeof(Player), "SetupPlacementGhost"),
                AccessTools.DeclaredMethod(typeof(Player), "PlacePiece")
            };
        }

        [UsedImplicitly]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
        {
            // Ignores maxExclusive and uses the segment count derived from the local player's
            // current step: a 45° step gives 8, so results fall in min..7.
            int RandomRangeIntercept(int min, int maxExclusive)
            {
                var segmentCount = Mathf.RoundToInt(360f / Player.m_localPlayer.m_placeRotationDegrees);
                return Random.Range(min, segmentCount);
            }

            var randomRangeMethod = AccessTools.DeclaredMethod(typeof(Random), nameof(Random.Range), new[] { typeof(int), typeof(int) });
            var randomRangeIntercept = new System.Func<int, int, int>(RandomRangeIntercept).Method;

            // Every call to Random.Range(int, int) in both target methods is replaced.
            return Transpilers.MethodReplacer(codes, randomRangeMethod, randomRangeIntercept);
        }
    }
}
