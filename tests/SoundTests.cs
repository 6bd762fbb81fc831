/*
 * Checks the minigame's sound player: one 2D source at the configured volume, repeat gaps, a
 * delayed slot, and muting of clips that are missing or not 16-bit mono PCM.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Active_Fishing.Tests;

public class SoundTests : Game
{
    public SoundTests() : base("[Audio]\nSfxVolume = 0.5\n")
    {
    }

    private static AudioSource Source => Hud.instance.GetComponentInChildren<AudioSource>();

    [Fact]
    public void A_hook_is_heard_through_one_2D_source_at_the_volume_setting()
    {
        Hook();
        Assert.Equal(0f, Source.spatialBlend);
        Assert.Equal(("af_hooked", 0.5f), (Source.Played[0].clip.name, Source.Played[0].volume));
    }

    [Fact]
    public void A_repeat_inside_its_gap_is_dropped_and_the_delayed_slot_plays_its_last_clip_once()
    {
        MinigameUI.Get();
        Run(1f);
        FishingAudio.Play("pull");
        // The second pull falls inside its gap and is dropped. Jump then replaces catch in the
        // delayed slot and plays once.
        FishingAudio.Play("pull");
        FishingAudio.Play("catch", 0.15f);
        FishingAudio.Play("jump", 0.15f);
        Run(0.1f);
        Assert.Equal(new[] { "af_pull" }, Source.Played.Select(p => p.clip.name));
        Run(1f);
        FishingAudio.Play("pull");
        Assert.Equal(new[] { "af_pull", "af_jump", "af_pull" }, Source.Played.Select(p => p.clip.name));
    }

    [Fact]
    public void A_clip_that_is_missing_or_not_16_bit_mono_PCM_is_muted_with_one_warning()
    {
        MinigameUI.Get();
        FishingAudio.Play("splash");
        FishingAudio.Play("splash");
        Assert.Empty(Source.Played);
        Assert.Single(Log.ToString().Split('\n'), l => l.Contains("sfx splash missing or invalid (not embedded), muted"));

        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        // A 44-byte WAV with format 1, two channels, 22050 Hz and 16 bits (byte rate 88200 = 22050
        // × 2 × 2). It is stereo, so it must be rejected.
        w.Write("RIFF".ToCharArray()); w.Write(36 + 4); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
        w.Write((short)1); w.Write((short)2); w.Write(22050); w.Write(88200); w.Write((short)4); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(4); w.Write(0);
        object[] args = { wav.ToArray(), null, 0 };
        MethodInfo parse = typeof(FishingAudio).GetMethod("ParseWav", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal("need PCM 16-bit mono", parse.Invoke(null, args));
    }
}
