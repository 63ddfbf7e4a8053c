// Stand-in for Valheim (assembly_valheim): only the members that the plugin and its hosts call. The game replaces it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour {
    public ItemData m_itemData = new ItemData();

    public class ItemData {
        public SharedData m_shared = new SharedData();

        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, Hands,
            TwoHandedWeapon, Torch, Shoulder, Utility, Tool, Attach_Atgeir, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket }

        public class SharedData {
            public string m_name = "";
            public ItemType m_itemType;
            public bool m_isDrink;
            public float m_food, m_foodStamina, m_foodEitr;
            public Skills.SkillType m_skillType;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
        }
    }
}

public class Attack {
    public bool m_consumeItem;
}

public class HitData {
    public struct DamageTypes {
        public float m_blunt, m_slash, m_pierce;

        /// <summary>
        /// Only three damage types are summed here, while the game's DamageTypes has more, such as
        /// fire and frost, and counts them too.
        /// </summary>
        public float GetTotalDamage() { return m_blunt + m_slash + m_pierce; }
    }
}

public class Skills {
    public enum SkillType { None, Pickaxes, Fishing }
}

public class Recipe {
    public ItemDrop m_item;
    public bool m_enabled = true;
}

public class ObjectDB : MonoBehaviour {
    public static ObjectDB instance;
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() { instance = this; }
}

public class ZNetScene : MonoBehaviour {
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }
}

public class CookingStation : MonoBehaviour {
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion { public ItemDrop m_from; }
}

public class Fermenter : MonoBehaviour {
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion { public ItemDrop m_from; }
}

public class Localization {
    public static Localization instance = new Localization();

    public string Localize(string text) { return text; }   // the game looks up the player's language
}

public class Game : MonoBehaviour {
    /// <summary>
    /// The body is empty in this stub, while the game's Game.Start sets up the world. Here only a
    /// patch on it does any work.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]   // so that a Harmony patch is not inlined away
    public void Start() { }
}
