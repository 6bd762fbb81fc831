/*
 * Supplies the mod's UI text in Korean or English and display names for game tokens. Get reads
 * Table column 0 when the game language is Korean and column 1 otherwise. GameName caches English
 * names of $-tokens for the other languages, and Caught picks the Korean object particle for the
 * landed message.
 */
using System.Collections.Generic;

namespace Active_Fishing;

/// Minimal ko/en localization. Mod text follows the game's own language selection
/// (Localization.instance.GetSelectedLanguage()).
static class L
{
    /// <summary>
    /// Read on every call, so a language change in the game applies to mod text at once.
    /// </summary>
    static bool Korean => global::Localization.instance.GetSelectedLanguage() == "Korean";

    /// <summary>
    /// key must exist in Table, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    internal static string Get(string key) => Table[key][Korean ? 0 : 1];

    /// Localized text of a $token (fish names etc.) — follows the game language.
    internal static string GameName(string token)
    {
        string t = global::Localization.instance.Localize(token);
        string lang = global::Localization.instance.GetSelectedLanguage();
        if (lang == "Korean" || lang == "English" || !token.StartsWith("$"))
            return t;                      // 한·영은 게임 자체 번역 그대로
        // Any other language gets the English name of a $token, looked up once and then served
        // from EnglishNames.
        if (!EnglishNames.TryGetValue(token, out string en))
        {
            try { en = global::Localization.instance.TranslateSingleId(token, "English"); }
            catch (System.Exception e) { Plugin.Log.LogWarning($"[ActiveFishing] no English name for {token}: {e.Message}"); }
            // A throw or an empty result leaves en null or empty, so the localized text t is
            // cached instead and the token is never looked up again.
            EnglishNames[token] = en = string.IsNullOrEmpty(en) ? t : en.Trim();
        }
        return en;
    }

    /// 한글 받침 유무에 따른 조사.
    internal static string Caught(string fishName)
    {
        char last = fishName.Length > 0 ? fishName[fishName.Length - 1] : ' ';
        // Hangul syllables from U+AC00 to U+D7A3 come in runs of 28 finals, so an offset divisible
        // by 28 means no final consonant. A name ending in 어 gets 를, while a Latin letter or the
        // space used for an empty name gets 을.
        bool noBatchim = last >= 0xAC00 && last <= 0xD7A3 && (last - 0xAC00) % 28 == 0;
        return string.Format(Get("landed"), fishName, noBatchim ? "를" : "을");
    }

    static readonly Dictionary<string, string[]> Table = new()
    {
        ["hint"] = new[] { "찌가 { } 안에 있을 때 공격 키!", "Press Attack when the bobber is inside { }!" },
        ["gauge"] = new[] { "{0}%  ·  실패 {1}/{2}", "{0}%  ·  Misses {1}/{2}" },
        ["hit"] = new[] { "성공!", "Hit!" }, ["miss"] = new[] { "실패!", "Miss!" },
        ["caught"] = new[] { "잡았다!", "Caught!" }, ["escaped"] = new[] { "놓쳤다!", "It got away!" }, ["hooked"] = new[] { "낚였다!", "Hooked!" },
        ["full"] = new[] { "100%!", "100%!" },
        ["mash"] = new[] { "연타!", "Mash!" },
        ["mash_hint"] = new[] { "왼쪽 버튼 연타!", "Mash Attack!" },
        ["fight"] = new[] { "물고기가 날뜁니다!", "The fish fights back!" },
        ["drag_right"] = new[] { "왼쪽 버튼을 누른 채 오른쪽으로 드래그!", "Hold Attack and drag right!" },
        ["drag_left"] = new[] { "왼쪽 버튼을 누른 채 왼쪽으로 드래그!", "Hold Attack and drag left!" },
        ["reel"] = new[] { "오른쪽 버튼을 꾹 눌러 당기세요!", "Hold Block to reel in!" },
        ["drag_right_pad"] = new[] { "RT를 누른 채 오른쪽 스틱 →", "Hold RT, right stick →" },
        ["drag_left_pad"] = new[] { "RT를 누른 채 오른쪽 스틱 ←", "Hold RT, right stick ←" },
        ["reel_pad"] = new[] { "LT를 꾹!", "Hold LT!" },
        ["late"] = new[] { "늦었다!", "Too slow!" },
        ["tension"] = new[] { "장력", "Tension" },
        ["hp"] = new[] { "물고기 체력  {0} / {1}", "Fish HP  {0} / {1}" },
        ["dist"] = new[] { "남은 거리\n{0:0.0}m", "{0:0.0}m\nto go" },
        ["linebroke"] = new[] { "줄이 끊어졌다!", "The line snapped!" },
        ["landed"] = new[] { "{0}{1} 잡았습니다", "You caught {0}" },
        ["noroom"] = new[] { "인벤토리에 자리가 없습니다", "No room in your inventory" },
    };

    static readonly Dictionary<string, string> EnglishNames = new();
}
