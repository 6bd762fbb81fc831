/*
 * Tests the fight rules: tier overrides from the config, difficulty and star scaling, and how
 * sideways drags win or lose rounds. It also checks that the stick takes precedence over the
 * mouse, where the last round falls, and how DragWindow turns mouse samples into a side.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Active_Fishing.Tests;

public class TierTests : Game
{
    /// <summary>
    /// Fish1 is listed twice, and the test expects the later tier 5. Fish10 should keep its table
    /// tier 7, and the bad entries should give one warning across two hooks.
    /// </summary>
    public TierTests() : base("[General]\nFishTierOverride = Fish1:3, Fish1:5, Fish2, Fish3:9\n")
    {
    }

    [Fact]
    public void The_last_matching_override_wins_over_the_table_and_bad_entries_warn_once()
    {
        Hook("Fish1");
        Assert.Contains("start Fish1 Q1 T5", Log.ToString());
        Object.Destroy(Float.gameObject);
        RunUntil(() => FishingSession.State == FishState.Idle);
        Run(1f);

        Hook("Fish10");
        Assert.Contains("start Fish10 Q1 T7", Log.ToString());
        Assert.Single(Log.ToString().Split('\n'), l => l.Contains("FishTierOverride has invalid entries"));
    }
}

public class FightRuleTests : Game
{
    [Fact]
    public void Difficulty_scales_the_zone_hits_and_fight_while_stars_add_HP()
    {
        Plugin.DifficultyScale.Value = 0.5f;
        Hook("Fish10", 5);
        Assert.Contains("start Fish10 Q5 T7 d=0.50 hp=1056", Log.ToString());
        Assert.InRange(FishingSession.ZoneW, 0.225f * 0.92f, 0.225f * 1.08f);
        FillGauge();
        Assert.Contains("fight N=5 f=0.50", Log.ToString());
        Assert.Equal(0, FishingSession.Misses);
    }

    [Fact]
    public void A_drag_needs_speed_time_and_travel_toward_the_side_and_a_wrong_one_takes_a_win_back()
    {
        ToFight();
        int need = SideRound();
        int done = FightSession.Done;
        // A slow drag, one fast burst and a still pause must not win the round, but the next fast
        // burst must.
        Move(0.5f, need * 100f, 0f, "Attack");
        Move(0.1f, need * 600f, 0f, "Attack");
        Move(0.3f, 0f, 0f, "Attack");
        Assert.Equal(done, FightSession.Done);
        Move(0.1f, need * 600f, 0f, "Attack");
        Assert.Equal(done + 1, FightSession.Done);

        Run(Frame);
        need = SideRound();
        // A drag the wrong way takes back the win just earned, counts one fail and raises tension.
        Move(0.3f, -need * 600f, 0f, "Attack");
        Assert.Equal(done, FightSession.Done);
        Assert.Equal(1, FightSession.Fails);
        Assert.True(FightSession.Tension > 0f);
    }

    [Fact]
    public void The_stick_counts_before_the_mouse()
    {
        ToFight();
        int need = SideRound();
        int done = FightSession.Done;
        // The stick points to the needed side while the mouse drags the other way, and the round
        // must still be won with no fail.
        Move(0.3f, -need * 600f, need, "JoyAttack");
        Assert.Equal(done + 1, FightSession.Done);
        Assert.Equal(0, FightSession.Fails);
    }

    [Fact]
    public void Until_a_middle_round_is_won_the_last_needed_round_is_in_the_middle()
    {
        ToFight();
        // Middle rounds (side 0) are left to run out while the others are won, so the final needed
        // round must be a middle one.
        while (FightSession.Done < FightSession.Rounds - 1)
        {
            WaitForAct();
            if (FightSession.Side == 0)
                RunUntil(() => FightSession.Phase == RoundPhase.Move);
            else
                WinRound();
        }
        WaitForAct();
        Assert.Equal(0, FightSession.Side);
    }

    [Fact]
    public void A_mouse_sample_counts_once_it_spans_50_ms_and_moves_sideways_more_than_up_or_down()
    {
        var drag = new DragWindow();
        // 0.03 s alone is short of 50 ms. The next sample makes 0.06 s, and the sum (8, 3) is
        // mostly sideways, giving side 1 and 8 pixels.
        Assert.False(drag.Add(0.03f, new Vector2(8f, 0f), out _, out _, out _));
        Assert.True(drag.Add(0.03f, new Vector2(0f, 3f), out int side, out _, out float pixels));
        Assert.Equal((1, 8f), (side, pixels));
        // This sample moves more up than sideways, so it yields side 0.
        drag.Add(0.05f, new Vector2(-8f, 9f), out side, out _, out _);
        Assert.Equal(0, side);
        drag.Add(0.05f, new Vector2(-5f, 0f), out side, out _, out _);
        Assert.Equal(0, side);
        drag.Add(0.05f, new Vector2(-6f, 0f), out side, out _, out _);
        Assert.Equal(-1, side);
    }
}
