/*
 * Checks how Categories sorts items and writes the world-load report, driving the plugin through
 * the classes in stubs. The static constructor loads the plugin once against a temporary config.
 * Each test's constructor restores the override value, clears ZNetScene.instance and empties the
 * Categories cache, because all three are static and would otherwise carry one test's state into
 * the next. Item builds an ItemDrop of a given type, and Scene registers a cooking station and a
 * fermenter with one input each. Report fills an ObjectDB and calls Game.Start, and the report
 * file is read once that call returns.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace WorkbenchSearchFilters.Tests {
    /// <summary>One class, so that the tests of the static caches never run in parallel</summary>
    public class CategoriesTests {
        /// <summary>
        /// Holds the CategoryOverrides value as first read from the temporary config, here
        /// "wishbone:misc", so that a test that changes it cannot leak its value into later tests.
        /// </summary>
        private static readonly string s_configured;

        static CategoriesTests() {   // loads the plugin once: each load patches again
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            // The stub ConfigFile takes the first line that starts with "CategoryOverrides =", so
            // this one line needs no section header. The file name is the plugin GUID plus ".cfg",
            // which is the path the stub BaseUnityPlugin builds.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "WorkbenchSearchFilters.ixrizo.cfg"), "CategoryOverrides = wishbone:misc\n");
            new GameObject("BepInEx_Manager").AddComponent<WorkbenchSearchFiltersPlugin>();
            s_configured = WorkbenchSearchFiltersPlugin.CategoryOverrides.Value;
        }

        public CategoriesTests() {
            WorkbenchSearchFiltersPlugin.CategoryOverrides.Value = s_configured;
            ZNetScene.instance = null;
            Categories.ResetCache();
        }

        private static ItemDrop Item(string prefab, ItemType type, Action<ItemDrop.ItemData.SharedData> setup = null) {
            ItemDrop item = new GameObject(prefab).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_itemType = type;
            setup?.Invoke(item.m_itemData.m_shared);
            return item;
        }

        private static Category Classify(string prefab, ItemType type, Action<ItemDrop.ItemData.SharedData> setup = null) { return Categories.Classify(Item(prefab, type, setup)); }

        private static void Scene() {
            GameObject station = new GameObject("piece_cookingstation"), fermenter = new GameObject("fermenter");
            station.AddComponent<CookingStation>().m_conversion.Add(new CookingStation.ItemConversion { m_from = Item("RawMeat", ItemType.Material) });
            fermenter.AddComponent<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion { m_from = Item("MeadBase", ItemType.Material) });
            // The null entry means every test that calls Scene also checks that an empty prefab
            // slot is passed over while conversion inputs are searched for.
            new GameObject("_NetScene").AddComponent<ZNetScene>().m_prefabs.AddRange(new[] { null, station, fermenter });
        }

        private static string Report(params ItemDrop[] items) {
            // A recipe is disabled only when its item is named Off, and the first test expects
            // that item to be missing from the report.
            new GameObject("_GameMain").AddComponent<ObjectDB>().m_recipes.AddRange(items.Select(item => new Recipe { m_item = item, m_enabled = item.name != "Off" }));
            new GameObject("_GameMain").AddComponent<Game>().Start();
            return File.ReadAllText(Categories.ReportPath);
        }

        [Fact]
        public void WorldLoadWritesEachCraftableItemUnderItsCategory() {
            Scene();
            string report = Report(Item("SwordIron", ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 5f), Item("MeadBase", ItemType.Material),
                Item("Wishbone", ItemType.Utility), Item("Bronze", ItemType.Material), Item("Off", ItemType.Material));
            // Keeps only the first word of each line, dropping empty lines and lines that start
            // with '#', so anything after a name on its line does not affect the comparison.
            string[] lines = report.Split('\n').Select(l => l.Split(' ')[0].Trim()).Where(l => l.Length > 0 && l[0] != '#').ToArray();
            // Armor and Tools get no header because no item falls in them. MeadBase is a
            // consumable only because Scene's fermenter takes it, and Wishbone is Misc only
            // because the lower-case config override beats its Utility type.
            Assert.Equal(new[] { "[Weapons]", "SwordIron", "[Consumables]", "MeadBase", "[Materials]", "Bronze", "[Misc]", "Wishbone" }, lines);
        }

        [Fact]
        public void TypesAndValuesChooseTheCategory() {
            // Ammo, a weapon that consumes itself on attack, a Consumable, a drink and an item
            // with only eitr food value must all count as consumables.
            foreach (Category category in new[] { Classify("Arrow", ItemType.Ammo), Classify("Bomb", ItemType.OneHandedWeapon, s => s.m_attack.m_consumeItem = true),
                Classify("Mead", ItemType.Consumable), Classify("Drink", ItemType.Material, s => s.m_isDrink = true), Classify("Bread", ItemType.Material, s => s.m_foodEitr = 1f) }) {
                Assert.Equal(Category.Consumables, category);
            }
            // The Pickaxes skill makes a two-handed weapon a tool.
            Assert.Equal(Category.Tools, Classify("Pickaxe", ItemType.TwoHandedWeapon, s => s.m_skillType = Skills.SkillType.Pickaxes));
            // A one-handed weapon whose total damage is zero is not counted as a weapon.
            Assert.Equal(Category.Misc, Classify("Club", ItemType.OneHandedWeapon));
            Assert.Equal(Category.Weapons, Classify("Bow", ItemType.Bow));
            Assert.Equal(Category.Armor, Classify("Helmet", ItemType.Helmet));
            Assert.Equal(Category.Tools, Classify("Torch", ItemType.Torch));
            Assert.Equal(Category.Materials, Classify("Bronze", ItemType.Material));
            Assert.Equal(Category.Misc, Classify("Thing", ItemType.None));
        }

        [Fact]
        public void OverridesWinAndInvalidPairsAreWarnedOf() {
            // Names and categories match in any case, so "helmet:TOOLS" applies to Helmet. "All"
            // and an unknown category each give a warning, while "junk", which has no colon, must
            // give none.
            WorkbenchSearchFiltersPlugin.CategoryOverrides.Value = "helmet:TOOLS, Bronze:All, Coins:Nonsense, junk";
            StringWriter console = new StringWriter();
            TextWriter original = Console.Out;
            // The stub logger writes warnings to Console, so catching Console.Out captures them.
            Console.SetOut(console);
            try { Assert.Equal(Category.Tools, Classify("Helmet", ItemType.Helmet)); } finally { Console.SetOut(original); }
            // Takes the text after the first ": " of each warning line. The "[Warning:Name]"
            // prefix has a colon but no following space, so it is not split.
            Assert.Equal(new[] { "'Bronze:All'", "'Coins:Nonsense'" }, console.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(": ")[1]));
        }

        [Fact]
        public void FoodIngredientsAskedForBeforeTheSceneAreFoundOnceItIsThere() {
            // A result worked out while ZNetScene.instance is null must not be kept, or RawMeat
            // would stay a material after the scene appears.
            Assert.Equal(Category.Materials, Classify("RawMeat", ItemType.Material));
            Scene();
            Assert.Equal(Category.Consumables, Classify("RawMeat", ItemType.Material));
        }

        [Fact]
        public void AChangedOverrideCountsAtTheNextWorldLoad() {
            ItemDrop helmet = Item("Helmet", ItemType.Helmet);
            Assert.Equal(Category.Armor, Categories.Classify(helmet));
            WorkbenchSearchFiltersPlugin.CategoryOverrides.Value = "Helmet:Misc";
            // Changing the override alone does not change an answer already given.
            Assert.Equal(Category.Armor, Categories.Classify(helmet));
            // A world load with no recipes still makes Game.Start reread the overrides, and after
            // that Helmet moves to Misc.
            Report();
            Assert.Equal(Category.Misc, Categories.Classify(helmet));
        }
    }
}
