// Stand-in for the game's fishing, which cannot run here: the float that rides on its hooked fish
// and hands the catch to the inventory, a fish that swims to its waypoint and falls back into the
// water after a jump, items and a slot inventory. The game's own reeling and fish behaviour,
// which the plug-in replaces, are not rebuilt.
using System.Collections.Generic;
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    public float m_pullLineSpeed = 1f;
    public float m_pullLineSpeedMaxSkill = 4f;
    public float m_pullStaminaUse = 10f;
    public float m_pullStaminaUseMaxSkillMultiplier = 0.2f;
    public EffectList m_lineBreakEffect = new EffectList { m_name = "line break" };
    private float m_lineLength;
    private Fish m_catch;

    internal void Hook(Fish fish, float lineLength)
    {
        m_lineLength = lineLength;
        SetCatch(fish);
        fish.OnHooked(this);
    }

    public Fish GetCatch() => m_catch;

    private void SetCatch(Fish fish) => m_catch = fish;

    private void FixedUpdate()
    {
        if (!m_catch) return;
        Vector3 at = m_catch.transform.position;
        transform.position = new Vector3(at.x, Floating.GetLiquidLevel(at), at.z);
    }

    // The fish goes into the owner's inventory when it has room, each extra drop after it.
    public static string Catch(Fish fish, Player owner)
    {
        ItemDrop.ItemData item = fish.GetComponent<ItemDrop>().m_itemData;
        string msg = "$msg_fishing_catched " + item.m_shared.m_name;
        if (owner.GetInventory().AddItem(item)) Object.Destroy(fish.gameObject);
        foreach (ItemDrop.ItemData extra in fish.m_extraDrops)
        {
            owner.GetInventory().AddItem(extra);
            msg += "&" + extra.m_shared.m_name;
        }
        return msg;
    }
}

public class Fish : MonoBehaviour
{
    private const float Gravity = 9.81f;

    public float m_staminaUse = 1f;
    public float m_minDepth = 1f;
    public float m_speed = 3f;
    public float m_jumpSpeed = 6f;
    public readonly List<ItemDrop.ItemData> m_extraDrops = new List<ItemDrop.ItemData>();
#pragma warning disable CS0169, CS0649 // the plug-in reads and writes these through reflection
    private Vector3 m_waypoint;
    private bool m_haveWaypoint;
    private FishingFloat m_waypointFF;
    private float m_escapeTime;
    private float m_nextEscape;
    private float m_blockChange;
#pragma warning restore CS0169, CS0649
    private FishingFloat m_fishingFloat;
    private Rigidbody m_body;

    private void Awake() => m_body = GetComponent<Rigidbody>();

    public string GetHoverName() => GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
    public void OnHooked(FishingFloat ff) => m_fishingFloat = ff;
    public bool IsOutOfWater() => transform.position.y > Floating.GetLiquidLevel(transform.position);

    private void Jump() => m_body.linearVelocity = new Vector3(0f, m_jumpSpeed, 0f);

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        Vector3 v = m_body.linearVelocity;
        if (v.y != 0f)
        {
            v.y -= Gravity * dt;
            transform.position += v * dt;
            // Back under the surface, the fall ends.
            m_body.linearVelocity = v.y < 0f && !IsOutOfWater() ? Vector3.zero : v;
        }
        else if (m_haveWaypoint)
            transform.position = Vector3.MoveTowards(transform.position, m_waypoint, m_speed * dt);
    }
}

public class ItemDrop : MonoBehaviour
{
    public bool m_autoPickup = true;
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
        }
    }
}

// Items stack by name, quality and world level up to their stack size; each stack takes a slot.
public class Inventory
{
    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public Inventory(int slots) => m_slots = slots;

    public bool HaveEmptySlot() => m_items.Count < m_slots;
    public List<ItemDrop.ItemData> GetAllItems() => m_items;

    public bool AddItem(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData stack = m_items.Find(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality
            && i.m_worldLevel == item.m_worldLevel && i.m_stack + item.m_stack <= i.m_shared.m_maxStackSize);
        if (stack != null) stack.m_stack += item.m_stack;
        else if (HaveEmptySlot()) m_items.Add(item);
        else return false;
        return true;
    }
}

// An effect is only named: the host lists the ones created.
public class EffectList
{
    public static readonly List<string> s_created = new List<string>();
    public string m_name;

    public void Create(Vector3 basePos, Quaternion baseRot) => s_created.Add(m_name);
}
