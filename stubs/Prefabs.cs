// Game content stand-in: the prefabs that the stand-in game's registry (ZNetScene) holds. Prefabs are
// inactive objects, so they never wake; Object.Instantiate makes live copies of them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Prefabs
{
    public static List<GameObject> Create()
    {
        var all = new List<GameObject>();

        GameObject Add(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) { go.AddComponent(t); }
            all.Add(go);
            return go;
        }

        GameObject Item(string name, string title, params GameObject[] pieces)
        {
            var go = Add(name, typeof(ItemDrop));
            go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name = title;
            if (pieces.Length > 0)
            {
                go.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = go.AddComponent<PieceTable>();
                go.GetComponent<PieceTable>().m_pieces = pieces.ToList();
            }
            return go;
        }

        GameObject Built(string name, string title, int wood, params Type[] components)
        {
            var go = Add(name, components.Prepend(typeof(Piece)).Prepend(typeof(ZNetView)).ToArray());
            go.GetComponent<Piece>().m_name = title;
            // Every cost here is marked as not recovered, whereas the game's wooden pieces give
            // their materials back when they are removed.
            go.GetComponent<Piece>().m_resources = wood == 0 ? [] :
                [new Piece.Requirement { m_resItem = all[0].GetComponent<ItemDrop>(), m_amount = wood, m_recover = false }];
            return go;
        }

        Item("Wood", "$item_wood");
        var grate = Built("iron_grate", "$piece_irongate", 0, typeof(Door));
        new GameObject("New").transform.parent = grate.transform;
        new GameObject("Beam").transform.parent = grate.transform.Find("New");
        Item("Hammer", "$item_hammer", Built("Repair", "$piece_repair", 0),
            Built("wood_wall", "$piece_woodwall", 4, typeof(WearNTear), typeof(Collider)),
            Built("piece_workbench", "$piece_workbench", 10, typeof(CraftingStation)),
            Built("piece_chest_wood", "$piece_chest_wood", 10, typeof(Container)),
            Built("wood_door", "$piece_wooddoor", 4, typeof(Door)), grate,
            Built("Cart", "$tool_cart", 20, typeof(Vagon), typeof(Container)));
        var road = Built("paved_road_v2", "$piece_pavedroad", 0, typeof(TerrainOp));
        road.GetComponent<Piece>().m_groundPiece = road.GetComponent<Piece>().m_allowAltGroundPlacement = true;
        Item("Hoe", "$item_hoe", road);
        var ship = Built("Karve", "$ship_karve", 30, typeof(Ship));
        var storage = new GameObject("piece_chest");
        storage.transform.parent = ship.transform;
        storage.AddComponent<Container>();
        return all;
    }
}
