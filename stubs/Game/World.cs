// Stand-in for the game's world and services, which cannot run here: network views and their
// data on this machine alone, the stats, the HUD and its messages, the language tables, flat
// water over level ground, the camera and the audio mixer.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Audio;

// Everything here is this machine's own, so a view with data is always its owner.
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;

    public void Destroy()
    {
        m_zdo = null;
        Object.Destroy(gameObject);
    }
}

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public long GetLong(int hash, long defaultValue = 0L) => m_values.TryGetValue(hash, out object v) && v is long l ? l : defaultValue;
}

public struct ZDOID
{
    public ZDOID(long userID) => UserID = userID;

    public long UserID { get; }
}

public static class ZDOVars
{
    public static readonly int s_rodOwner = Animator.StringToHash("rodOwner");
    public static readonly int s_escape = Animator.StringToHash("escape");
}

public enum PlayerStatType { FishingLost }

public class Game : MonoBehaviour
{
    public static Game instance;
    public readonly Dictionary<PlayerStatType, float> m_playerStats = new Dictionary<PlayerStatType, float>();

    private void Awake() => instance = this;

    public void IncrementPlayerStat(PlayerStatType stat, float amount = 1f)
        => m_playerStats[stat] = (m_playerStats.TryGetValue(stat, out float v) ? v : 0f) + amount;
}

// The stand-in has no radial menu.
public class Hud : MonoBehaviour
{
    public static Hud instance;

    private void Awake() => instance = this;

    public static bool InRadial() => false;
}

// Keeps each message shown, oldest first.
public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_shown = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => m_shown.Add(type + ": " + text);
}

// Words by language. A $key without a word in the selected language stays as it is.
public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;

    public void AddWord(string language, string key, string text)
    {
        if (!m_words.ContainsKey(language)) m_words[language] = new Dictionary<string, string>();
        m_words[language][key] = text;
    }

    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => Translate(m.Groups[1].Value, m_language) ?? m.Value);

    public string TranslateSingleId(string id, string language) => Translate(id.TrimStart('$'), language);

    private string Translate(string key, string language)
        => m_words.TryGetValue(language, out Dictionary<string, string> words) && words.TryGetValue(key, out string text) ? text : null;
}

public static class Utils
{
    public static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            Transform found = child.gameObject.name == name ? child : FindChild(child, name);
            if (found) return found;
        }
        return null;
    }

    // A spawned copy is named after its prefab with "(Clone)" after it.
    public static string GetPrefabName(GameObject go)
    {
        int clone = go.name.IndexOf('(');
        return (clone < 0 ? go.name : go.name.Substring(0, clone)).Trim();
    }

    public static Transform GetBoneTransform(Animator animator, HumanBodyBones bone) => FindChild(animator.transform, bone.ToString());
}

public enum LiquidType { Water }

public static class Floating
{
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.Water) => ZoneSystem.instance.m_waterLevel;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 0f;
    public float m_groundLevel = -6f;

    private void Awake() => instance = this;

    public bool GetSolidHeight(Vector3 p, out float height, int solidHeightMargin = 1000)
    {
        height = m_groundLevel;
        return true;
    }
}

// There is no camera to shake.
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
    }
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;
    public AudioMixerGroup m_guiMixer = new AudioMixerGroup();

    private void Awake() => instance = this;
}
