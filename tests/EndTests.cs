/*
 * Covers each way a fishing session ends. Misses release the fish, full tension snaps the line,
 * and a full inventory reports the catch without adding it. A vanished float or a dead player
 * stops the session, and a held attack stays blocked after the end. Each test drives the session
 * through the shared helpers, then reads the session state, the result text, the log and the
 * lost-fish stat.
 */
using UnityEngine;
using Xunit;

namespace Active_Fishing.Tests;

public class EndTests : Game
{
    private float Lost => global::Game.instance.m_playerStats.TryGetValue(PlayerStatType.FishingLost, out float n) ? n : 0f;

    private void MissOnce()
    {
        // Waits until the bobber sits at least 0.1 outside the zone edge, so the press is a sure
        // miss. For example, ZoneX 0.4 and ZoneW 0.2 give a centre of 0.5, so BobberX must be
        // under 0.3 or over 0.7.
        RunUntil(() => !FishingSession.BobberInZone && Mathf.Abs(FishingSession.BobberX - FishingSession.ZoneX - FishingSession.ZoneW / 2f) > FishingSession.ZoneW / 2f + 0.1f);
        Press("Attack");
        Run(0.2f);
    }

    [Fact]
    public void Each_miss_costs_the_penalty_and_the_last_allowed_one_releases_the_fish()
    {
        Hook();
        float zone = FishingSession.ZoneX;
        // A hit well inside the zone first brings the gauge to 25. With the default penalty of 10
        // the misses then read 15 and 5, and the third miss ends the session.
        RunUntil(() => FishingSession.BobberX > zone + 0.04f && FishingSession.BobberX < zone + FishingSession.ZoneW - 0.04f);
        Press("Attack");
        Run(0.3f);
        MissOnce();
        Assert.Equal(15f, FishingSession.Gauge);
        Assert.Equal("Miss!", Text("FlashText"));
        MissOnce();
        Assert.Equal(5f, FishingSession.Gauge);
        MissOnce();

        Assert.Equal(FishState.Result, FishingSession.State);
        Assert.Equal("It got away!", Text("ResultText"));
        Assert.Null(Float.GetCatch());
        Assert.Equal(1f, Lost);
    }

    [Fact]
    public void Full_tension_snaps_the_line()
    {
        ToFight();
        int effects = EffectList.s_created.Count;
        RunUntil(() => FishingSession.State != FishState.Fight);

        Assert.Equal(100f, FightSession.Tension);
        Assert.Equal("The line snapped!", Text("ResultText"));
        // Only the effects created after the count taken before the fight are compared, and
        // exactly one is expected.
        Assert.Equal(new[] { "line break" }, EffectList.s_created.GetRange(effects, EffectList.s_created.Count - effects));
        Assert.Equal(1f, Lost);
        Run(Frame);
        Assert.False(Float);
    }

    [Fact]
    public void With_no_room_the_catch_is_reported_and_nothing_is_added()
    {
        while (Player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_stone" } }))
        {
        }
        int items = Player.GetInventory().GetAllItems().Count;
        ToFight();
        while (FishingSession.State == FishState.Fight)
            WinRound();
        RunUntil(() => FishingSession.State == FishState.Result);

        Assert.False(FightSession.Jumped);
        Assert.Equal("No room in your inventory", Text("ResultText"));
        Assert.Equal(items, Player.GetInventory().GetAllItems().Count);
        Assert.DoesNotContain(Player.GetInventory().GetAllItems(), i => i.m_shared.m_name == "$fish_fish1");
    }

    [Fact]
    public void A_float_gone_shows_the_snapped_line_with_the_rod_out_and_ends_quietly_without()
    {
        Hook();
        Object.Destroy(Float.gameObject);
        Run(2 * Frame);
        Assert.Equal(FishState.Result, FishingSession.State);
        Assert.Equal("The line snapped!", Text("ResultText"));
        RunUntil(() => FishingSession.State == FishState.Idle);

        // With the rod top hidden, the same lost float ends the session as interrupted, with no
        // result screen.
        Utils.FindChild(Player.transform, "_RodTop").gameObject.SetActive(false);
        Run(1f);
        Hook();
        Object.Destroy(Float.gameObject);
        Run(2 * Frame);
        Assert.Equal(FishState.Idle, FishingSession.State);
        Assert.Contains("end Interrupted", Log.ToString());
    }

    [Fact]
    public void A_dead_player_interrupts_the_session()
    {
        Hook();
        Player.m_health = 0f;
        Run(Frame);
        Assert.Equal(FishState.Idle, FishingSession.State);
        Assert.Contains("end Interrupted", Log.ToString());
        Assert.Null(Text("ResultText"));
    }

    [Fact]
    public void After_an_end_attack_stays_locked_until_it_is_released()
    {
        Hook();
        for (int i = 0; i < 3; i++)
            MissOnce();
        Run(2f, "Attack");
        Assert.Equal(FishState.Idle, FishingSession.State);
        Assert.False(Player.InAttack());
        // One frame without Attack releases the lock, so the next press attacks.
        Run(Frame);
        Run(Frame, "Attack");
        Assert.True(Player.InAttack());
    }
}
