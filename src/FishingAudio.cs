using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Active_Fishing;

// One-shot SFX embedded in the DLL. Every clip shares one AudioSource and plays
// through the game's GUI mixer, so it's full volume regardless of distance.
internal static class FishingAudio
{
    /// <summary>
    /// A null entry marks a muted id; Load returns it as is, so a broken clip is never reloaded or
    /// logged again.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

    private static readonly Dictionary<string, float> LastPlayed = new Dictionary<string, float>();

    // Minimum seconds between plays. The shake and the tension scream retrigger every frame
    // their condition holds, which was a machine-gun spew.
    private static readonly Dictionary<string, float> Gaps = new Dictionary<string, float>
    {
        ["pull"] = 1f,
        ["mash"] = 0.06f,
        ["thrash"] = 0.3f,
        ["fishleft"] = 0.3f,
        ["fishright"] = 0.3f,
        ["tension"] = 1.5f,
    };

    private static AudioSource _source;
    private static string _pending;
    private static float _pendingAt;

    internal static void Attach(GameObject host)
    {
        _source = host.AddComponent<AudioSource>();
        _source.spatialBlend = 0f; // 2D: audible no matter where the player stands
        _source.playOnAwake = false;
        _source.loop = false;
        _source.priority = 64;
        _pending = null;
    }

    // delay > 0 defers the clip; a later call in the meantime swaps what plays, so a taut
    // line can't be asked for twice at once.
    internal static void Play(string id, float delay = 0f)
    {
        if (delay > 0f)
        {
            // There is one pending slot, so a second delayed call replaces both the id and the
            // time of the first.
            _pending = id;
            _pendingAt = Time.time + delay;
            return;
        }
        try
        {
            float vol = Plugin.SfxVolume.Value;
            // The Unity null check also catches a source that was destroyed along with its host.
            if (vol <= 0f || !_source) return;
            float minGap;
            // Ids without an entry in Gaps get a 0.1 s gap.
            if (!Gaps.TryGetValue(id, out minGap)) minGap = 0.1f;
            float last;
            if (LastPlayed.TryGetValue(id, out last) && Time.time - last < minGap) return;
            AudioClip clip = Load(id);
            if (!clip) return; // muted; already announced once
            // The timestamp is set only once a clip exists, so a muted id never records one.
            LastPlayed[id] = Time.time;
            if (AudioMan.instance) _source.outputAudioMixerGroup = AudioMan.instance.m_guiMixer;
            _source.PlayOneShot(clip, vol);
        }
        catch (Exception ex)
        {
            // Any exception, including one from the reflective SetData call in Load, mutes this
            // id.
            Mute(id, ex.Message);
        }
    }

    // called every Update while a fight runs
    internal static void Tick()
    {
        // Clearing the slot before Play means a deferred clip fires at most once. Play still
        // applies the gap, so the clip can be dropped.
        if (_pending == null || Time.time < _pendingAt) return;
        string id = _pending;
        _pending = null;
        Play(id);
    }

    private static void Mute(string id, string reason)
    {
        AudioClip none;
        // The object cast tests for a real null entry instead of Unity's ==, which also treats
        // destroyed clips as null.
        if (Clips.TryGetValue(id, out none) && (object)none == null) return; // already muted for this one
        Clips[id] = null;
        Plugin.Log.LogWarning($"[ActiveFishing] sfx {id} missing or invalid ({reason}), muted");
    }

    private static AudioClip Load(string id)
    {
        AudioClip clip;
        if (Clips.TryGetValue(id, out clip)) return clip;

        byte[] wav;
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"sfx.{id}.wav"))
        {
            if (stream == null) { Mute(id, "not embedded"); return null; }
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            wav = ms.ToArray();
        }

        string bad = ParseWav(wav, out float[] samples, out int fileRate);
        if (bad != null) { Mute(id, bad); return null; }

        clip = AudioClip.Create("af_" + id, samples.Length, 1, fileRate, false);
        // The overload is matched by exact parameter types. If none matches, Invoke on null throws
        // and Play mutes the id.
        typeof(AudioClip).GetMethod("SetData", new Type[] { typeof(float[]), typeof(int) })
            .Invoke(clip, new object[] { samples, 0 });
        // Only Clips references the clip, so this flag stops asset unloading from freeing it.
        clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Clips[id] = clip;
        return clip;
    }

    // Reads a PCM 16-bit mono WAV; returns null on success, else why it was rejected.
    private static string ParseWav(byte[] b, out float[] samples, out int rate)
    {
        samples = null;
        rate = 0;
        if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return "not a WAV file";

        int pos = 12;
        while (pos + 8 <= b.Length)
        {
            string chunk = Tag(b, pos);
            int size = BitConverter.ToInt32(b, pos + 4);
            int body = pos + 8;
            // The size is read signed; a negative or past-the-end size stops parsing before any
            // out-of-range read.
            if (size < 0 || size > b.Length - body) return "truncated chunk";
            if (chunk == "fmt ")
            {
                // In the fmt chunk, the format is at +0 (1 = PCM), the channels at +2 and the bits
                // per sample at +14.
                if (size < 16 || BitConverter.ToInt16(b, body) != 1 || BitConverter.ToInt16(b, body + 2) != 1
                    || BitConverter.ToInt16(b, body + 14) != 16)
                    return "need PCM 16-bit mono";
                rate = BitConverter.ToInt32(b, body + 4);
            }
            else if (chunk == "data")
            {
                // fmt must come before data, or rate is still 0.
                if (rate <= 0 || size < 2) return "no fmt chunk or empty data";
                // There are two bytes per sample and an odd trailing byte is dropped: 1001 bytes
                // give 500 samples.
                samples = new float[size / 2];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = BitConverter.ToInt16(b, body + i * 2) / 32768f;
                return null;
            }
            // RIFF pads chunk bodies to an even length, so a size of 7 advances 8 bytes.
            pos = body + size + (size & 1);
        }
        return "no data chunk";
    }

    private static string Tag(byte[] b, int offset) => System.Text.Encoding.ASCII.GetString(b, offset, 4);
}
