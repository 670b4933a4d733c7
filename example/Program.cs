// The host's part: BepInEx loads the plug-in, the game wakes its prefab registry and spawns the
// player, and a few frames run. The plug-in's log lines are printed as they come.
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.LoadPlugins(typeof(ZenConstruction.Plugin).Assembly);
new GameObject("Game").AddComponent<Game>().SpawnPlayer(Vector3.zero);
for (var i = 0; i < 3; i++) { PlayerLoop.RunFrame(); }
