/*
 * Sorts Valheim's craftable items into a fixed set of categories and writes a text report listing
 * each item's category. Awake binds a config string of Prefab:Category overrides and applies the
 * assembly's Harmony patches. On each Game.Start, the postfix clears all cached state and then
 * rewrites the report. Classify memoizes one result per item, while the overrides and the
 * food-ingredient set are rebuilt lazily after each reset, so config edits and newly loaded
 * prefabs are picked up on the next world load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace WorkbenchSearchFilters {
    [BepInPlugin(Guid, "WorkbenchSearchFilters", "1.0.0")]
    public class WorkbenchSearchFiltersPlugin : BaseUnityPlugin {
        internal const string Guid = "WorkbenchSearchFilters.ixrizo";   // names the config file
        internal static ConfigEntry<string> CategoryOverrides;
        internal static ManualLogSource Log;

        private void Awake() {
            Log = Logger;
            // An empty value splits into a single empty pair, which has one part and is skipped
            // without a warning, so the default means no overrides.
            CategoryOverrides = Config.Bind("General", "CategoryOverrides", "", "Comma-separated Prefab:Category pairs that move an item to another category");
            // Uses the plugin Guid as the Harmony id and applies every HarmonyPatch class in this
            // assembly, including GameStartPatch.
            new Harmony(Guid).PatchAll(typeof(WorkbenchSearchFiltersPlugin).Assembly);
        }
    }

    /// <summary>Rewrites the report on every world load, once ObjectDB and ZNetScene are awake</summary>
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class GameStartPatch {
        /// <summary>
        /// The reset must come first, or the report would reuse classifications and overrides
        /// cached during the previous world.
        /// </summary>
        private static void Postfix() { Categories.ResetCache(); Categories.WriteReport(); }
    }

    /// <summary>
    /// All stands for every category rather than a real one: ClassifyUncached never returns it, and
    /// GetOverrides refuses it as a target.
    /// </summary>
    internal enum Category { All, Weapons, Armor, Tools, Consumables, Materials, Misc }

    internal static class Categories {
        /// <summary>
        /// Holds every enum value in declaration order; WriteReport drops All when it lists the
        /// valid override targets.
        /// </summary>
        internal static readonly Category[] All = new[] { Category.All, Category.Weapons, Category.Armor,
            Category.Tools, Category.Consumables, Category.Materials, Category.Misc };

        /// <summary>Lists the category of every craftable item; rewritten on every world load</summary>
        internal static readonly string ReportPath = Path.Combine(Paths.ConfigPath, "WorkbenchSearchFilters.ixrizo.Categories.txt");

        /// <summary>
        /// Filled by Classify and emptied by ResetCache, so each item is classified at most once
        /// per world load.
        /// </summary>
        private static readonly Dictionary<ItemDrop, Category> s_cache = new Dictionary<ItemDrop, Category>();
        private static Dictionary<string, Category> s_overrides;
        private static HashSet<string> s_foodIngredients;

        /// <summary>
        /// For example, Category.Weapons gives "$wsf_cat_weapons".
        /// </summary>
        internal static string Token(Category category) { return "$wsf_cat_" + category.ToString().ToLowerInvariant(); }

        /// <summary>The prefabs whose icons represent each category</summary>
        internal static string[] IconPrefabs(Category category) {
            switch (category) {
                case Category.Weapons:     return new[] { "SwordIron", "SwordBronze", "AxeBronze" };
                case Category.Armor:       return new[] { "ArmorBronzeChest", "HelmetBronze", "ShieldWood" };
                case Category.Tools:       return new[] { "Hammer", "PickaxeIron", "Hoe" };
                case Category.Consumables: return new[] { "MeadHealthMinor", "CookedMeat" };
                case Category.Materials:   return new[] { "Bronze", "Iron", "Wood" };
                case Category.Misc:        return new[] { "Coins", "Wishbone" };
                // Category.All lands here and gets no icons.
                default:                   return new string[0];
            }
        }

        /// <summary>
        /// Nulling the two lazy fields makes GetOverrides and GetFoodIngredients rebuild them on
        /// their next call.
        /// </summary>
        internal static void ResetCache() { s_cache.Clear(); s_overrides = null; s_foodIngredients = null; }

        internal static Category Classify(ItemDrop item) {
            Category category;
            if (!s_cache.TryGetValue(item, out category)) { category = ClassifyUncached(item); s_cache[item] = category; }
            return category;
        }

        private static Category ClassifyUncached(ItemDrop item) {
            Category category;
            // Overrides are checked before every rule below, so they win even over the consumable
            // checks. The lookup ignores case.
            if (GetOverrides().TryGetValue(item.name, out category)) { return category; }

            ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
            ItemDrop.ItemData.ItemType type = shared.m_itemType;

            // The consumable tests run before the type switch, so a one-handed weapon whose attack
            // consumes the item, or one with m_food above zero, still ends up in Consumables.
            if (type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable) { return Category.Consumables; }
            if (shared.m_attack != null && shared.m_attack.m_consumeItem) { return Category.Consumables; }   // arrows, bolts, poison bombs...
            if (type == ItemDrop.ItemData.ItemType.Consumable || shared.m_isDrink || shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f) { return Category.Consumables; }
            if (GetFoodIngredients().Contains(item.name)) { return Category.Consumables; }                 // fed to cooking stations and fermenters

            switch (type) {
                // weapons: anything used as a pickaxe or fishing rod goes into Tools, harmless non-bows into Misc, the rest into Weapons
                case ItemDrop.ItemData.ItemType.OneHandedWeapon: case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon: case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    // A two-handed item that uses the Pickaxes skill goes to Tools even if it
                    // deals damage.
                    if (shared.m_skillType == Skills.SkillType.Pickaxes || shared.m_skillType == Skills.SkillType.Fishing) { return Category.Tools; }
                    // Bows skip the damage test, so a bow with zero total damage is still a
                    // weapon, but a one-handed item with zero damage goes to Misc.
                    if (type != ItemDrop.ItemData.ItemType.Bow && shared.m_damages.GetTotalDamage() <= 0f) { return Category.Misc; }
                    return Category.Weapons;
                case ItemDrop.ItemData.ItemType.Shield: case ItemDrop.ItemData.ItemType.Helmet: case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs: case ItemDrop.ItemData.ItemType.Hands: case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility: case ItemDrop.ItemData.ItemType.Trinket: return Category.Armor;
                case ItemDrop.ItemData.ItemType.Torch: case ItemDrop.ItemData.ItemType.Tool: return Category.Tools;
                case ItemDrop.ItemData.ItemType.Material: return Category.Materials;
                // Any item type not listed above lands in Misc.
                default: return Category.Misc;
            }
        }

        private static Dictionary<string, Category> GetOverrides() {
            if (s_overrides != null) { return s_overrides; }
            s_overrides = new Dictionary<string, Category>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in WorkbenchSearchFiltersPlugin.CategoryOverrides.Value.Split(',')) {
                // "SwordIron:Tools" splits into two parts. "A:B:C" has three parts and is skipped
                // with no warning, like an empty pair.
                string[] parts = pair.Split(':');
                if (parts.Length != 2) { continue; }
                string prefab = parts[0].Trim();
                Category category;
                // Parsing ignores case, so "SwordIron: tools" maps SwordIron to Tools. If the same
                // prefab appears twice, the later pair wins. A blank prefab, an unknown category
                // or "All" only logs a warning.
                if (prefab.Length > 0 && Enum.TryParse(parts[1].Trim(), true, out category) && category != Category.All) { s_overrides[prefab] = category; }
                else { WorkbenchSearchFiltersPlugin.Log.LogWarning("Invalid category override: '" + pair.Trim() + "'"); }
            }
            return s_overrides;
        }

        private static HashSet<string> GetFoodIngredients() {
            if (s_foodIngredients != null) { return s_foodIngredients; }
            HashSet<string> ingredients = new HashSet<string>();
            if (ZNetScene.instance == null) { return ingredients; }   // retried on the next classification once the scene is loaded
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs) {
                if (prefab == null) { continue; }
                CookingStation station = prefab.GetComponent<CookingStation>();
                // Stores the prefab name of each input item, which is the same name
                // ClassifyUncached looks up. The set holds each name once, however many stations
                // use it.
                if (station != null) { foreach (CookingStation.ItemConversion conversion in station.m_conversion) { if (conversion != null && conversion.m_from != null) { ingredients.Add(conversion.m_from.name); } } }
                Fermenter fermenter = prefab.GetComponent<Fermenter>();
                if (fermenter != null) { foreach (Fermenter.ItemConversion conversion in fermenter.m_conversion) { if (conversion != null && conversion.m_from != null) { ingredients.Add(conversion.m_from.name); } } }
            }
            s_foodIngredients = ingredients;
            return ingredients;
        }

        /// <summary>Lists the category every craftable item falls into, so it can be moved with an override</summary>
        internal static void WriteReport() {
            // Before ObjectDB exists, nothing is written and the previous report file stays as it
            // is.
            if (ObjectDB.instance == null) { return; }
            try {
                // Only enabled recipes that produce an item are counted, and Distinct lists an
                // item made by several recipes just once. Rows are sorted by enum order and then
                // by localized name.
                var rows = ObjectDB.instance.m_recipes.Where(recipe => recipe != null && recipe.m_item != null && recipe.m_enabled)
                    .Select(recipe => recipe.m_item).Distinct()
                    .Select(item => new { Category = Classify(item), Prefab = item.name, Name = Localization.instance.Localize(item.m_itemData.m_shared.m_name), Type = item.m_itemData.m_shared.m_itemType })
                    .OrderBy(row => row.Category).ThenBy(row => row.Name).ToList();
                StringBuilder text = new StringBuilder();
                text.AppendLine("# Category of every craftable item, as shown by WorkbenchSearchFilters.");
                text.AppendLine("# Regenerated every time you enter a world. To move an item, add 'Prefab:Category' to");
                text.AppendLine("# CategoryOverrides in WorkbenchSearchFilters.ixrizo.cfg (categories: " + string.Join(", ", All.Where(c => c != Category.All)) + ").");
                // Starting from null makes the first row always print a header. Since rows are
                // grouped by category, each header appears once.
                Category? current = null;
                foreach (var row in rows) {
                    if (current != row.Category) {
                        current = row.Category;
                        text.AppendLine();
                        text.AppendLine("[" + row.Category + "]");
                    }
                    // PadRight only pads, so names longer than 32 characters push the later
                    // columns to the right instead of being cut.
                    text.AppendLine(row.Prefab.PadRight(32) + " " + row.Name.PadRight(32) + " (" + row.Type + ")");
                }
                // Replaces the whole file every time. Any exception raised while classifying,
                // localizing or writing is caught below and logged, so Game.Start still finishes.
                File.WriteAllText(ReportPath, text.ToString(), Encoding.UTF8);
            } catch (Exception ex) { WorkbenchSearchFiltersPlugin.Log.LogWarning("Could not write " + ReportPath + ": " + ex.Message); }
        }
    }
}
