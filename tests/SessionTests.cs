/*
 * Follows a whole session from hook to landed fish, and checks that only the local player's rod
 * starts one. It also checks the bar's reeling, stamina drain, skill gain, zone jumps on hits and
 * the fish's pull on the zone.
 */
using UnityEngine;
using Xunit;

namespace Active_Fishing.Tests;

public class SessionTests : Game
{
    [Fact]
    public void A_tier_one_fish_is_hooked_fought_and_landed()
    {
        Hook();
        Assert.Contains("start Fish1 Q1 T1", Log.ToString());
        Assert.Equal("Bass", Text("NameText"));
        // This extra drop is expected to land in the inventory after the fish itself and to get
        // its own pickup message.
        Fish.m_extraDrops.Add(new ItemDrop.ItemData { m_shared = { m_name = "$fish_fish3" } });

        FillGauge();
        Assert.Equal(0, FishingSession.Misses);
        Assert.Equal(100f, FishingSession.Gauge);
        Assert.Equal(FishState.Mash, FishingSession.State);

        Mash();
        Assert.Equal(100f, FightSession.Mash);
        while (FishingSession.State == FishState.Fight)
            WinRound();
        Assert.Equal(0, FightSession.Fails);
        float skill = Player.GetSkills().GetSkillLevel(Skills.SkillType.Fishing);
        RunUntil(() => FightSession.Jumped);
        Assert.True(Fish.GetComponent<Rigidbody>().linearVelocity.y > 0f);
        RunUntil(() => FishingSession.State == FishState.Result);

        Assert.Equal("Caught!\nYou caught Bass", Text("ResultText"));
        Assert.Equal(new[] { "$fish_fish1", "$fish_fish3" }, Player.GetInventory().GetAllItems().ConvertAll(i => i.m_shared.m_name));
        Assert.Contains("TopLeft: + Trout", MessageHud.instance.m_shown);
        Assert.True(Player.GetSkills().GetSkillLevel(Skills.SkillType.Fishing) > skill);
        RunUntil(() => FishingSession.State == FishState.Idle);
        Assert.False(Float);
    }

    [Fact]
    public void Only_a_float_whose_rod_owner_is_the_local_player_starts_a_session()
    {
        Float = GameHost.Cast("Fish1");
        // A user id other than the local player's must not start a session, even after a second.
        Float.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_rodOwner, Player.GetZDOID().UserID + 1);
        Run(1f);
        Assert.Equal(FishState.Idle, FishingSession.State);

        Float.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_rodOwner, Player.GetZDOID().UserID);
        Run(1f);
        Assert.Equal(FishState.Active, FishingSession.State);
    }

    [Fact]
    public void The_bar_reels_drains_and_trains_while_hits_jump_the_zone_and_the_fish_pulls_it()
    {
        Hook();
        float line = FishingSession.LineLength;
        float zone = FishingSession.ZoneX;
        RectTransform bar = (RectTransform)Hud.instance.transform.Find("ActiveFishing/Panel/Bar");
        // The bar is expected to be back at this spot once the fish's pull is over.
        Vector2 rest = bar.anchoredPosition;
        Run(1f);
        Assert.Equal(line, FishingSession.LineLength);
        RunUntil(() => FishingSession.PullDir != 0);
        RunUntil(() => FishingSession.PullDir == 0);
        // One full pull must move the zone by 0.05 to 0.15.
        Assert.InRange(Mathf.Abs(FishingSession.ZoneX - zone), 0.05f, 0.15f);
        Assert.Equal(rest, bar.anchoredPosition);
        Assert.True(Player.GetStamina() < 100f);
        Assert.True(Player.GetSkills().GetSkillLevel(Skills.SkillType.Fishing) > 0f);

        zone = FishingSession.ZoneX;
        // A press with the bobber at least 0.04 inside both zone edges is a hit, worth 25 on the
        // gauge.
        RunUntil(() => FishingSession.BobberX > zone + 0.04f && FishingSession.BobberX < zone + FishingSession.ZoneW - 0.04f);
        Press("Attack");
        Run(0.2f);
        Assert.Equal(25f, FishingSession.Gauge);
        Assert.True(Mathf.Abs(FishingSession.ZoneX - zone) > 0.05f);
        // A fuller gauge lowers the floor the reel pulls the line to.
        Assert.True(FishingSession.LineLength < line);
    }
}
