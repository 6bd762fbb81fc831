// The start: a console host that does the game's part and no more. It loads the plug-in as the
// loader does, spawns the local player, then plays one command a line from standard input at 60
// frames a second of game time, and after each prints what a player would see and hear.
using System;
using System.Globalization;
using System.Linq;
using Active_Fishing;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// One frame of game time, 1/60 s. Play steps the engine by it, and it also turns a mouse speed
    /// in pixels per second into pixels per frame.
    /// </summary>
    const float Frame = 1f / 60f;
    /// <summary>
    /// Ids of the two animator parameters that Report prints, looked up once.
    /// </summary>
    static readonly int Blocking = ZSyncAnimation.GetHash("blocking");
    static readonly int Sideway = ZSyncAnimation.GetHash("sideway_speed");
    static Player _player;
    /// <summary>
    /// These latch true if any frame since the last report had the player attacking or blocking.
    /// Report prints them and then clears them.
    /// </summary>
    static bool _attack, _block;
    /// <summary>
    /// How many HUD messages, one-shot sounds and effects have already been printed, so that each
    /// report shows only the new ones.
    /// </summary>
    static int _messages, _sounds, _effects;

    static void Main()
    {
        GameHost.StartWorld();
        // Both languages get the stone's name, so the lang command changes what the inventory line
        // prints.
        Localization.instance.AddWord("English", "item_stone", "Stone");
        Localization.instance.AddWord("Korean", "item_stone", "돌");
        var loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<Plugin>();
        _player = GameHost.SpawnPlayer();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Text after '#' is dropped and the rest is split on any whitespace. For example "hold
            // Attack 0.5  # reel" gives hold, Attack, 0.5, and a line holding only a comment is
            // skipped.
            string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            Console.WriteLine("> " + string.Join(" ", words));
            // The state is reported only after a command that ran.
            if (Run(words)) Report();
            else Console.WriteLine("  skipped: unknown command or bad number");
        }
        // The loader destroys the plug-in's object as the game exits.
        UnityEngine.Object.DestroyImmediate(loader);
    }

    static bool Run(string[] w)
    {
        float a = 0f, b = 0f;
        // one means exactly one argument and it parses as a number into a. two means exactly two
        // arguments with the second parsed into b. Because && stops early, a and b stay 0 when the
        // count is wrong.
        bool one = w.Length == 2 && Number(w[1], out a), two = w.Length == 3 && Number(w[2], out b);
        switch (w[0])
        {
            case "lang" when w.Length == 2: Localization.instance.SetLanguage(w[1]); break;
            // With a third word, the count is that number cut to an int, so "cast x 2.9" casts 2.
            // Without it, the count is 1.
            case "cast" when w.Length == 2 || two: GameHost.Cast(w[1], w.Length == 3 ? (int)b : 1); break;
            case "wait" when one: Play(a, 0f, 0f); break;
            // The button is down for one frame and up for the next, so the press both begins and
            // ends within this command.
            case "press" when w.Length == 2: Play(Frame, 0f, 0f, w[1]); Play(Frame, 0f, 0f); break;
            case "hold" when two: Play(b, 0f, 0f, w[1]); break;
            // drag and stick also need the first argument to be a number. "drag 300 0.5" holds
            // Attack for 30 frames, with the mouse moving 5 px each frame.
            case "drag" when two && Number(w[1], out a): Play(b, a, 0f, "Attack"); break;
            case "stick" when two && Number(w[1], out a): Play(b, 0f, a, "JoyAttack"); break;
            case "menu" when w.Length == 2 && (w[1] == "on" || w[1] == "off"): GameHost.MenuOpen = w[1] == "on"; break;
            case "fill" when w.Length == 1:
                // Adds one stone at a time until AddItem returns false.
                while (_player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_stone" } })) { }
                break;
            case "die" when w.Length == 1: _player.m_health = 0f; break;
            default: return false;
        }
        return true;
    }

    static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    // Frames with the buttons held, the mouse moving sideways at pxPerSecond and the stick at x.
    static void Play(float seconds, float pxPerSecond, float stickX, params string[] held)
    {
        // The duration becomes whole frames, rounded and never fewer than one: 0.5 s gives 30
        // frames, and 0 gives 1.
        for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f)); i > 0; i--)
        {
            // The same buttons and per-frame deltas are set again before every frame of the
            // command.
            ZInput.SetInput(held, new Vector2(pxPerSecond * Frame, 0f), stickX);
            Engine.Frame(Frame);
            // ORed in, so even a single frame of attack or block during the command shows in the
            // report.
            _attack |= _player.InAttack();
            _block |= _player.IsBlocking();
        }
    }

    static void Report()
    {
        Transform panel = Hud.instance.transform.Find("ActiveFishing/Panel");
        // A Transform converts to false when Find found nothing, so a missing or hidden panel
        // prints no panel lines.
        if (panel && panel.gameObject.activeInHierarchy)
        {
            // Empty labels are left out, and multi-line text is printed on one line.
            foreach (Text text in panel.GetComponentsInChildren<Text>().Where(t => t.text.Length > 0))
                Console.WriteLine($"  {text.gameObject.name}: {text.text.Replace("\n", " / ")}");
            Transform bar = panel.Find("Bar");
            if (bar.gameObject.activeInHierarchy)
            {
                // Positions are anchor fractions of the track, 0 at its left edge and 1 at its
                // right, as MinigameUI sets them.
                var zone = (RectTransform)bar.Find("Track/Zone");
                Console.WriteLine(FormattableString.Invariant(
                    $"  bar: bobber {((RectTransform)bar.Find("Track/Bobber")).anchorMin.x:0.00}, zone {zone.anchorMin.x:0.00} to {zone.anchorMax.x:0.00}"));
            }
            // Each pair is a label and a path under the panel. Fill gives an empty string for a
            // missing or hidden fill, so only bars on screen are listed.
            string fills = string.Concat(new[] { ("fish HP", "Hp/HpFill"), ("mash", "Fight/Mash/MashGauge/MashFill"),
                ("tension", "Fight/Tension/TensionFill"), ("time", "Fight/Prompt/TimeBar") }.Select(f => Fill(panel, f.Item1, f.Item2)));
            if (fills.Length > 0) Console.WriteLine("  bars:" + fills);
        }
        // Only messages added since the last report are printed, and then the count moves to the
        // end.
        foreach (string message in MessageHud.instance.m_shown.Skip(_messages)) Console.WriteLine("  hud " + message);
        _messages = MessageHud.instance.m_shown.Count;
        AudioSource source = Hud.instance.GetComponentInChildren<AudioSource>();
        if (source && source.Played.Count > _sounds)
            Console.WriteLine("  sounds: " + string.Join(", ", source.Played.Skip(_sounds).Select(p => FormattableString.Invariant($"{p.clip.name} at {p.volume:0.00}"))));
        // With no AudioSource, the count goes back to 0.
        _sounds = source ? source.Played.Count : 0;
        foreach (string effect in EffectList.s_created.Skip(_effects)) Console.WriteLine("  effect: " + effect);
        _effects = EffectList.s_created.Count;
        Animator animator = _player.GetComponentInChildren<Animator>();
        Console.WriteLine(FormattableString.Invariant(
            $"  player: stamina {_player.GetStamina():0.0}, fishing skill {_player.GetSkills().GetSkillLevel(Skills.SkillType.Fishing):0.0}, inventory [{string.Join(", ", _player.GetInventory().GetAllItems().Select(i => Localization.instance.Localize(i.m_shared.m_name) + " x" + i.m_stack))}]"));
        Console.WriteLine(FormattableString.Invariant(
            $"  reached the character: attack {(_attack ? "yes" : "no")}, block {(_block ? "yes" : "no")}; look {Yaw(_player.GetLookYaw()):0}°, body {Yaw(_player.transform.rotation):0}°; animator blocking {animator.GetBool(Blocking)}, sideway_speed {animator.GetFloat(Sideway):0.00}"));
        // Cleared so that the next report covers only its own command.
        _attack = _block = false;
    }

    // What part of its bar a fill covers: its anchors' span (a fixed-size fill counts whole), times its scale.
    static string Fill(Transform panel, string label, string path)
    {
        // For example, anchors 0.20 to 0.70 at scale 1 give 0.50. A fixed-size fill with both
        // anchors at 0 and scale 0.30 gives 0.30.
        var rect = (RectTransform)panel.Find(path);
        return rect && rect.gameObject.activeInHierarchy
            ? FormattableString.Invariant($" {label} {(rect.anchorMax.x == rect.anchorMin.x ? 1f : rect.anchorMax.x - rect.anchorMin.x) * rect.localScale.x:0.00}") : "";
    }

    /// <summary>
    /// Wraps an angle into -180 to 180. A yaw of 270 becomes Repeat(450, 360) - 180 = -90.
    /// </summary>
    static float Yaw(Quaternion q) => Mathf.Repeat(q.eulerAngles.y + 180f, 360f) - 180f;
}
