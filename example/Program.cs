// Example host: does what Valheim and BepInEx do for the plugin, with the stand-ins in stubs/, then prints the report.
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using WorkbenchSearchFilters;
using ItemType = ItemDrop.ItemData.ItemType;

internal static class Program {
    private static void Main(string[] args) {
        // args[0] is the folder for the plugin's config. The stub BaseUnityPlugin constructor
        // reads Paths.ConfigPath, so it must be set before the plugin is added.
        Paths.ConfigPath = args[0];
        new GameObject("BepInEx_Manager").AddComponent<WorkbenchSearchFiltersPlugin>();

        ObjectDB db = new GameObject("_GameMain").AddComponent<ObjectDB>();
        foreach (var (prefab, type) in new[] { ("SwordIron", ItemType.OneHandedWeapon), ("ArrowFlint", ItemType.Ammo), ("HelmetBronze", ItemType.Helmet),
            ("Wishbone", ItemType.Utility), ("Hammer", ItemType.Tool), ("Bronze", ItemType.Material), ("MeadBaseHealthMinor", ItemType.Material) }) {
            ItemDrop item = new GameObject(prefab).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
            item.m_itemData.m_shared.m_itemType = type;
            // Every item gets 10 slash damage, because a one-handed weapon with zero total damage
            // is sorted to Misc, as the tests show.
            item.m_itemData.m_shared.m_damages.m_slash = 10f;
            db.m_recipes.Add(new Recipe { m_item = item });
        }
        GameObject fermenter = new GameObject("fermenter");
        // Being a fermenter input makes the mead base a consumable even though its type is
        // Material.
        fermenter.AddComponent<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion { m_from = db.m_recipes[6].m_item });   // mead base
        new GameObject("_NetScene").AddComponent<ZNetScene>().m_prefabs.Add(fermenter);

        // Start runs only after the ObjectDB and scene are filled, since the report written there
        // lists the recipes registered by then.
        new GameObject("_GameMain").AddComponent<Game>().Start();
        Console.Write(File.ReadAllText(Categories.ReportPath));
    }
}
