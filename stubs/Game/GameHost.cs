// Stand-in for the game's own start-up, which cannot run here: the host helper that the start and
// the tests call to make the world, spawn the local player and cast a float with a hooked fish.
using UnityEngine;

public static class GameHost
{
    // A menu is open: the player can't take input.
    public static bool MenuOpen;

    // The fish of each prefab in English and in Korean.
    private static readonly string[,] FishNames =
    {
        { "Fish1", "Bass", "농어" }, { "Fish2", "Carp", "잉어" }, { "Fish3", "Trout", "송어" },
        { "Fish4_cave", "Cave trout", "동굴송어" }, { "Fish5", "Salmon", "연어" }, { "Fish6", "Sea bream", "참돔" },
        { "Fish7", "Cod", "대구" }, { "Fish8", "Rockfish", "우럭" }, { "Fish9", "Flounder", "광어" },
        { "Fish10", "Catfish", "메기" }, { "Fish11", "Eel", "장어" }, { "Fish12", "Tuna", "참치" },
    };

    // The game's singletons and the HUD, with flat water at 0 over ground at -6.
    public static GameObject StartWorld()
    {
        var world = new GameObject("_GameMain", typeof(Game), typeof(ZoneSystem), typeof(AudioMan), typeof(GameCamera));
        var hud = new GameObject("Hud", typeof(RectTransform), typeof(Hud), typeof(MessageHud));
        hud.transform.SetParent(world.transform, false);
        for (int i = 0; i < FishNames.GetLength(0); i++)
        {
            Localization.instance.AddWord("English", "fish_" + FishNames[i, 0].ToLowerInvariant(), FishNames[i, 1]);
            Localization.instance.AddWord("Korean", "fish_" + FishNames[i, 0].ToLowerInvariant(), FishNames[i, 2]);
        }
        return world;
    }

    // The local player at the origin facing +z, with the rod's tip and a spine bone.
    public static Player SpawnPlayer()
    {
        var go = new GameObject("Player");
        var visual = new GameObject("Visual", typeof(Animator));
        visual.transform.SetParent(go.transform, false);
        var spine = new GameObject("Spine");
        spine.transform.SetParent(visual.transform, false);
        spine.transform.localPosition = new Vector3(0f, 1.2f, 0f);
        var rod = new GameObject("_RodTop");
        rod.transform.SetParent(go.transform, false);
        rod.transform.localPosition = new Vector3(0.3f, 2f, 1.5f);
        go.AddComponent<ZSyncAnimation>();
        Player.m_localPlayer = go.AddComponent<Player>();
        return Player.m_localPlayer;
    }

    // A fish of the prefab and quality 12 m ahead, hooked on a float cast by the local player.
    public static FishingFloat Cast(string prefab, int quality = 1)
    {
        Player player = Player.m_localPlayer;
        var fishObject = new GameObject(prefab + "(Clone)", typeof(Rigidbody), typeof(ZNetView), typeof(ItemDrop));
        fishObject.transform.position = player.transform.position + new Vector3(0f, -1.5f, 12f);
        ItemDrop.ItemData item = fishObject.GetComponent<ItemDrop>().m_itemData;
        item.m_shared.m_name = "$fish_" + prefab.ToLowerInvariant();
        item.m_quality = quality;
        Fish fish = fishObject.AddComponent<Fish>();

        var floatObject = new GameObject("FishingFloat", typeof(ZNetView));
        floatObject.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_rodOwner, player.GetZDOID().UserID);
        FishingFloat ff = floatObject.AddComponent<FishingFloat>();
        Vector3 rod = Utils.FindChild(player.transform, "_RodTop").position;
        ff.Hook(fish, Vector3.Distance(rod, fish.transform.position) + 1f);
        return ff;
    }
}
