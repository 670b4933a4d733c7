// Game stand-in: a plain replacement for the game's types that the plug-in calls and patches. Not the
// game: each member does just enough for the plug-in's code to run and show its result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Game : MonoBehaviour
{
    public static int m_worldLevel;

    /// <summary>Sets up the game's scene: the prefab registry wakes here.</summary>
    public void Awake()
    {
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        new GameObject("InventoryGui").AddComponent<InventoryGui>();
        new GameObject("Hud").AddComponent<Hud>();
        new GameObject("KeyHints").AddComponent<KeyHints>();
        new GameObject("Camera").AddComponent<GameCamera>();
    }

    /// <summary>A new local player takes over the items and the hand of the one before it.</summary>
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        var player = go.AddComponent<Player>();
        player.transform.position = spawnPoint;
        // Here the new player takes its items, hand item and build tools straight from the old
        // object, which is then destroyed. The game instead creates the player from a prefab and
        // loads these from the player's profile.
        var before = Player.m_localPlayer;
        if (before)
        {
            player.m_inventory = before.m_inventory;
            player.RightItem = before.RightItem;
            player.m_buildPieces = before.m_buildPieces;
            Destroy(before.gameObject);
        }
        go.SetActive(true);
        Player.m_localPlayer = player;
        return player;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    public void Awake()
    {
        instance = this;
        m_prefabs.AddRange(Prefabs.Create());
    }
}

public class ZNetView : MonoBehaviour
{
    void OnDestroy() { }
}

public class Character : MonoBehaviour;

public class Humanoid : Character;

public interface IDoodadController
{
    bool IsValid();
    Component GetControlledComponent();
}

public class Player : Humanoid
{
    public enum PlacementStatus { Valid, Invalid }
    public enum RequirementMode { CanBuild, IsKnown }

    public static Player m_localPlayer;
    public Inventory m_inventory = new();
    public ItemDrop.ItemData RightItem;
    public PieceTable m_buildPieces;
    public float m_placeRotationDegrees = 22.5f;
    public int m_placeRotation;
    public PlacementStatus m_placementStatus;
    public GameObject m_placementGhost;
    public GameObject m_hovering;
    public GameObject m_placementTarget;
    public Vector3 m_placementNormal = new(0, 1, 0);
    public CraftingStation m_currentStation;
    public bool m_noPlacementCost;
    public bool m_altPlace;
    IDoodadController m_doodadController;
    ItemDrop.ItemData m_queuedEquip;
    float m_queuedAt;

    /// <summary>
    /// Empty here, while the game's player sets up its components in Awake.
    /// </summary>
    public void Awake() { }

    void Update()
    {
        if (m_queuedEquip != null && Time.time - m_queuedAt >= 0.3f)
        {
            EquipItem(m_queuedEquip);
            m_queuedEquip = null;
        }
        if (m_buildPieces) { UpdatePlacementGhost(false); }
    }

    /// <summary>The player's own equipping takes a moment before the item is in hand.</summary>
    public void QueueEquipAction(ItemDrop.ItemData item)
    {
        m_queuedEquip = item;
        m_queuedAt = Time.time;
    }

    public bool AlternativePlacementActive => m_altPlace;
    public bool NoCostCheat() => m_noPlacementCost;
    /// <summary>
    /// Here this only checks for the local player. The game's version also refuses input while
    /// menus, chat or the console are open.
    /// </summary>
    public bool TakeInput() => this == m_localPlayer;
    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string text)
    {
        // The game shows this text on its message HUD. Here it is localized, written to the
        // console and, for Center, kept in MessageHud.m_centerMessage.
        var msg = Localization.Localize(text);
        if (type == MessageHud.MessageType.Center) { MessageHud.m_centerMessage = msg; }
        Console.WriteLine($"[Message] {msg}");
    }

    public void EquipItem(ItemDrop.ItemData item)
    {
        RightItem = item;
        m_buildPieces = item.m_shared.m_buildPieces;
        SetupPlacementGhost();
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null || item != RightItem) { return; }
        RightItem = null;
        m_buildPieces = null;
        SetupPlacementGhost();
    }

    /// <summary>
    /// Both arguments are ignored here and only the right-hand item is unequipped. The game also
    /// hides the left hand unless onlyRightHand is set.
    /// </summary>
    public void HideHandItems(bool onlyRightHand, bool animation) => UnequipItem(RightItem);

    public void SetSelectedPiece(Vector2Int p)
    {
        if (!m_buildPieces) { return; }
        m_buildPieces.m_selectedPiece = p;
        SetupPlacementGhost();
    }

    /// <summary>Copies the piece the player points at: selects it and takes its turn in steps. The copied
    /// Piece is local 1, as the plug-in's patch reads it.</summary>
    public void CopyPiece()
    {
        GameObject hovering = m_hovering;
        Piece piece = hovering ? hovering.transform.GetComponentInParent<Piece>() : null;
        if (!piece || !m_buildPieces) { return; }
        SetSelectedPiece(new Vector2Int(m_buildPieces.m_pieces.Select(p => p.name).ToList().IndexOf(Utils.GetPrefabName(piece.gameObject)), 0));
        m_placeRotation = Mathf.RoundToInt(piece.transform.rotation.eulerAngles.y / m_placeRotationDegrees);
    }

    public void SetupPlacementGhost()
    {
        Destroy(m_placementGhost);
        m_placementGhost = null;
        Piece piece = m_buildPieces ? m_buildPieces.GetSelectedPiece() : null;
        if (!piece) { return; }
        if (piece.m_randomInitBuildRotation) { m_placeRotation = Random.Range(0, 16); }
        m_placementGhost = Instantiate(piece.gameObject, transform.position, Quaternion.identity);
    }

    /// <summary>The ghost goes where the player points; the status says whether it may be placed there.
    /// Locals 4, 5 and 6 are the normal, piece and heightmap that the plug-in's patch reads.</summary>
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        GameObject ghost = m_placementGhost;
        GameObject target = m_placementTarget;
        Vector3 point = target ? target.transform.position : transform.position;
        bool valid = ghost && target;
        Vector3 normal = m_placementNormal;
        Piece piece = valid ? target.transform.GetComponentInParent<Piece>() : null;
        Heightmap heightmap = valid ? target.transform.GetComponentInParent<Heightmap>() : null;
        if (!valid)
        {
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        ghost.transform.position = point;
        ghost.transform.rotation = Quaternion.Euler(0, m_placeRotation * m_placeRotationDegrees, 0);
        m_placementStatus = PlacementStatus.Valid;
        if (Location.IsInsideNoBuildLocation(point)) { m_placementStatus = PlacementStatus.Invalid; }
    }

    public bool PlacePiece(Piece piece)
    {
        if (!NoCostCheat())
        {
            if (!HaveRequirements(piece, RequirementMode.CanBuild)) { return false; }
            ConsumeResources(piece.m_resources, 0);
        }
        var at = m_placementGhost ? m_placementGhost.transform : transform;
        Instantiate(piece.gameObject, at.position, at.rotation).SetActive(true);
        if (piece.m_randomInitBuildRotation) { m_placeRotation = Random.Range(0, 16); }
        return true;
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        foreach (var r in piece.m_resources)
        {
            if (mode == RequirementMode.CanBuild && m_inventory.CountItems(r.Name, -1, true) < r.m_amount) { return false; }
        }
        return true;
    }

    /// <summary>One-ingredient recipes need any one of their ingredients, others all.</summary>
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel)
    {
        var have = 0;
        foreach (var r in piece.m_resources)
        {
            if (m_inventory.CountItems(r.Name, -1, true) >= r.m_amount) { have++; }
        }
        return piece.m_requireOnlyOneIngredient ? have > 0 : have == piece.m_resources.Length;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1)
    {
        foreach (var r in requirements) { m_inventory.RemoveItem(r.Name, r.m_amount, itemQuality, true); }
    }

    public void StartDoodadControl(IDoodadController shipControl) => m_doodadController = shipControl;
    public void StopDoodadControl() => m_doodadController = null;
    public IDoodadController GetDoodadController() => m_doodadController;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public int m_stack = 1, m_quality = 1, m_worldLevel;
        public float m_durability = 100;
    }

    public class SharedData
    {
        public string m_name;
        public PieceTable m_buildPieces;
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        var item = new ItemDrop.ItemData
        {
            m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = prefab, m_stack = amount,
            m_worldLevel = Game.m_worldLevel
        };
        m_inventory.Add(item);
        return item;
    }

    /// <summary>A quality below 0 matches any; world-level matching skips items from a lower world level.</summary>
    IEnumerable<ItemDrop.ItemData> Matching(string name, int quality, bool worldLevel) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality) &&
                               (!worldLevel || i.m_worldLevel >= Game.m_worldLevel)).ToList();

    public int CountItems(string name, int quality, bool matchWorldLevel) =>
        Matching(name, quality, matchWorldLevel).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount, int itemQuality, bool worldLevelBased)
    {
        foreach (var item in Matching(name, itemQuality, worldLevelBased))
        {
            var take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack == 0) { m_inventory.Remove(item); }
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public bool m_randomInitBuildRotation, m_groundPiece, m_allowAltGroundPlacement;
    public Requirement[] m_resources = [];

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
        public string Name => m_resItem.m_itemData.m_shared.m_name;
    }
}

/// <summary>The pieces a tool builds; the selected one is (index, 0).</summary>
public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
    public Vector2Int m_selectedPiece;
    public Vector2Int GetSelectedIndex() => m_selectedPiece;

    public Piece GetSelectedPiece() =>
        m_selectedPiece.x >= 0 && m_selectedPiece.x < m_pieces.Count ? m_pieces[m_selectedPiece.x].GetComponent<Piece>() : null;
}

public class Recipe : Object
{
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = [];
}

public struct RecipeDataPair
{
    public Recipe Recipe;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RecipeDataPair m_selectedRecipe;
    public Container m_currentContainer;
    public TMPro.TMP_Text m_containerName = new();
    public float m_autoCloseDistance = 4;
    public int m_activeGroup;

    public void Awake() => instance = this;

    void Update()
    {
        if (Player.m_localPlayer) { UpdateContainer(Player.m_localPlayer); }
    }

    public void Show(Container container, int activeGroup = 1)
    {
        if (container) { m_currentContainer = container; }
        m_activeGroup = activeGroup;
    }

    /// <summary>Closes the container once the player is too far from it, else shows its name.</summary>
    public void UpdateContainer(Player player)
    {
        if (!m_currentContainer) { return; }
        if (Vector3.Distance(player.transform.position, m_currentContainer.transform.position) > m_autoCloseDistance)
        {
            CloseContainer();
            return;
        }
        m_containerName.text = Localization.Localize(m_currentContainer.m_name);
    }

    public bool IsContainerOpen() => m_currentContainer;

    public void CloseContainer()
    {
        if (m_currentContainer) { m_currentContainer.m_inUse = false; }
        m_currentContainer = null;
    }

    public void SetActiveGroup(int index, bool playSound) => m_activeGroup = index;

    /// <summary>Shows the requirement as "have/need".</summary>
    public string SetupRequirement(Piece.Requirement req, Player player) =>
        $"{player.GetInventory().CountItems(req.Name, -1, true)}/{req.m_amount}";

    /// <summary>Crafts the selected recipe: one-ingredient recipes pay with the first ingredient at hand.</summary>
    public bool DoCrafting(Player player)
    {
        var recipe = m_selectedRecipe.Recipe;
        if (!recipe || !player.HaveRequirementItems(recipe, false, 1)) { return false; }
        player.ConsumeResources(recipe.m_requireOnlyOneIngredient
            ? recipe.m_resources.Where(r => player.GetInventory().CountItems(r.Name, -1, true) >= r.m_amount).Take(1).ToArray()
            : recipe.m_resources, 1);
        return true;
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "$piece_chest";
    public ZNetView m_nview;
    public Piece m_piece;
    public bool m_inUse;
    public Inventory m_inventory;

    public void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory();
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;

    /// <summary>Asks to open; a ward that denies the player refuses before asking.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        // Here access is answered at once with a local call. The game sends an open request over
        // the network and waits for the owner to call RPC_OpenResponse.
        if (!PrivateArea.CheckAccess(transform.position, true)) { return false; }
        RPC_OpenResponse(0, !m_inUse);
        return true;
    }

    public void RPC_OpenResponse(long uid, bool granted)
    {
        if (!granted) { return; }
        m_inUse = true;
        InventoryGui.instance.Show(this);
    }
}

/// <summary>A ward: denies access within its radius unless the local player is permitted.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10;
    public bool m_permitted;

    /// <summary>
    /// The flash argument is ignored here. The game's ward flashes when it refuses access.
    /// </summary>
    public static bool CheckAccess(Vector3 point, bool flash) =>
        !FindObjectsByType<PrivateArea>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Any(a => !a.m_permitted && Vector3.Distance(a.transform.position, point) < a.m_radius);
}

public class Vagon : MonoBehaviour
{
    public Container m_container;
    public GameObject m_attachedObject;

    public void Awake() => m_container = GetComponentInChildren<Container>();
    public void AttachTo(GameObject go) => m_attachedObject = go;
    public void Detach() => m_attachedObject = null;
    public bool IsAttached(Character character) => m_attachedObject && m_attachedObject == character.gameObject;
}

public class Ship : MonoBehaviour, IDoodadController
{
    public bool IsValid() => this;
    public Component GetControlledComponent() => this;
}

public class CraftingStation : MonoBehaviour
{
    public static List<CraftingStation> m_allStations = new();
    public string m_name = "$piece_workbench";
    public float m_rangeBuild = 20;
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_allStations.Add(this);
    }

    void OnDestroy() => m_allStations.Remove(this);
    public float GetStationBuildRange() => m_rangeBuild;
    public string GetHoverName() => Localization.Localize(m_name);

    /// <summary>Using a station makes it the player's current one and opens the inventory without a container.</summary>
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        ((Player)user).m_currentStation = this;
        // The station goes straight into m_currentStation here, without the game's checks on
        // whether the station can be used.
        InventoryGui.instance.Show(null);
        return true;
    }
}

public class StationExtension : MonoBehaviour
{
    public float m_maxStationDistance = 5;
    public CraftingStation m_craftingStation;

    /// <summary>Connects to the closest station within reach.</summary>
    public void Awake() => m_craftingStation = CraftingStation.m_allStations
        .Where(s => Vector3.Distance(s.transform.position, transform.position) < m_maxStationDistance)
        .OrderBy(s => Vector3.Distance(s.transform.position, transform.position)).FirstOrDefault();
}

public class Door : MonoBehaviour
{
    public ZNetView m_nview;
    public int m_state;

    void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>Opens away from the user: userDir points from the user to the door.</summary>
    public void Open(Vector3 userDir) => m_state = Vector3.Dot(transform.forward, userDir) < 0 ? -1 : 1;

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        Open(transform.position - character.transform.position);
        return true;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public void Awake() => instance = this;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_pieceSelectionVisible;
    public Sprite m_snapIcon = new();

    public void Awake() => instance = this;
    public static bool IsPieceSelectionVisible() => instance && instance.m_pieceSelectionVisible;
    public void SelectPiece(Vector2Int index) => Player.m_localPlayer.SetSelectedPiece(index);

    /// <summary>The snapping icon shows while alternative placement is active.</summary>
    public Sprite GetSnappingIconForPiece(Piece piece) =>
        piece && Player.m_localPlayer && Player.m_localPlayer.AlternativePlacementActive ? m_snapIcon : null;
}

/// <summary>The key hints under the HUD, "Place" first; hidden ones are listed apart.</summary>
public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public List<string> m_hints = new() { "Place" };
    public HashSet<string> m_hidden = new();

    public void Awake() => instance = this;
    void Update() => UpdateHints();
    /// <summary>
    /// Empty here; the game's key hints show and hide their hint groups in this method.
    /// </summary>
    public void UpdateHints() { }
}

public static class MessageHud
{
    public enum MessageType { TopLeft = 1, Center }
    public static string m_centerMessage;
}

public class TerrainOp : MonoBehaviour
{
    public Settings m_settings = new();
    public class Settings { public bool m_smooth = true; }
}

/// <summary>A piece's support comes from what its box touches: ground, rocks, trees, or pieces that support.</summary>
public class WearNTear : MonoBehaviour
{
    public bool m_supports = true;
    public bool m_haveSupport;
    readonly Collider[] m_tempColliders = new Collider[32];

    void Update() => UpdateSupport();

    public void UpdateSupport()
    {
        var count = Physics.OverlapBoxNonAlloc(transform.position, new Vector3(0.5f, 0.6f, 0.5f), m_tempColliders, transform.rotation, 0);
        m_haveSupport = false;
        for (var i = 0; i < count; i++)
        {
            var c = m_tempColliders[i];
            if (c.gameObject == gameObject || c.isTrigger) { continue; }
            var other = c.GetComponentInParent<WearNTear>();
            m_haveSupport |= !other || other.m_supports;
        }
    }
}

public class TreeBase : MonoBehaviour;

public class Heightmap : MonoBehaviour;

public class Location : MonoBehaviour
{
    static readonly List<Location> m_allLocations = new();
    public bool m_noBuild;
    public float m_noBuildRadiusOverride;
    public float m_exteriorRadius = 20;

    public void Awake() => m_allLocations.Add(this);
    void OnDestroy() => m_allLocations.Remove(this);

    public static bool IsInsideNoBuildLocation(Vector3 point) => m_allLocations.Any(l => l.m_noBuild &&
        Vector3.Distance(l.transform.position, point) < (l.m_noBuildRadiusOverride > 0 ? l.m_noBuildRadiusOverride : l.m_exteriorRadius));
}

public static class Utils
{
    /// <summary>The name before any "(Clone)" or other bracket.</summary>
    public static string GetPrefabName(string name) => name.Split('(')[0].Trim();
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);
}

/// <summary>Texts by key: "$key" is replaced by its text, then "$1", "$2"… by the given words.</summary>
public static class Localization
{
    static readonly Dictionary<string, string> m_words = new();

    public static void AddWord(string key, string text) => m_words[key] = text;

    public static string Localize(string text, params string[] words)
    {
        var s = Regex.Replace(text, @"\$([a-z]\w*)", m => m_words.TryGetValue(m.Groups[1].Value, out var w) ? w : m.Value);
        for (var i = 0; i < words.Length; i++) { s = s.Replace("$" + (i + 1), words[i]); }
        return s;
    }
}

public enum InputLayout { Default, Alternative1 }

/// <summary>Input that the host sets: Press and Release a button or key name before a frame runs.</summary>
public static class ZInput
{
    public static InputLayout InputLayout;
    public static bool m_gamepadActive;
    static readonly Dictionary<string, (bool Held, int Down, int Up, float PressedAt)> m_buttons = new();

    static (bool Held, int Down, int Up, float PressedAt) Get(string name) =>
        m_buttons.TryGetValue(name, out var b) ? b : (false, -1, -1, float.MinValue);

    public static void Press(string name) => m_buttons[name] = (true, Time.frameCount, -1, Time.time);
    /// <summary>A button reset while held is not reported released.</summary>
    public static void Release(string name)
    {
        if (Get(name).Held) { m_buttons[name] = Get(name) with { Held = false, Up = Time.frameCount }; }
    }

    public static bool IsGamepadActive() => m_gamepadActive;
    public static bool GetButton(string name) => Get(name).Held;
    public static bool GetButtonDown(string name) => Get(name).Down == Time.frameCount;
    public static bool GetButtonUp(string name) => Get(name).Up == Time.frameCount;
    public static float GetButtonPressedTimer(string name) => Get(name).Held ? Time.time - Get(name).PressedAt : 0;
    public static float GetButtonLastPressedTimer(string name) => Time.time - Get(name).PressedAt;
    public static void ResetButtonStatus(string name) => m_buttons[name] = Get(name) with { Held = false, Down = -1 };
    public static bool GetKey(KeyCode key, bool logWarning = true) => GetButton(key.ToString());
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => GetButtonDown(key.ToString());
}

namespace TMPro
{
    public class TMP_Text
    {
        public string text;
    }
}
