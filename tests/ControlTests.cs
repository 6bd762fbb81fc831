/*
 * Exercises how the fishing minigame shares the player's controls. An open menu pauses a fight
 * round, and closing it resumes the same round. Attack and block are held back once a fish is
 * hooked. During the fight the look stays fixed while the body turns toward the fish, and the fish
 * is moved off its own course.
 */
using UnityEngine;
using Xunit;

namespace Active_Fishing.Tests;

public class ControlTests : Game
{
    /// <summary>
    /// Only the heading is compared, so any pitch or roll in the look has no effect on the checks.
    /// </summary>
    private static float Yaw(Quaternion q) => q.eulerAngles.y;

    [Fact]
    public void A_menu_pauses_the_session_and_closing_it_resumes_the_same_round()
    {
        ToFight();
        WaitForAct();
        float timer = FightSession.Timer;
        int side = FightSession.Side;
        GameHost.MenuOpen = true;
        Run(3f);
        Assert.Equal(FishState.Paused, FishingSession.State);

        GameHost.MenuOpen = false;
        Run(Frame);
        Assert.Equal(FishState.Fight, FishingSession.State);
        Assert.Equal(RoundPhase.Act, FightSession.Phase);
        Assert.Equal(side, FightSession.Side);
        // The three seconds with the menu open must not count: the round timer may only have moved
        // by up to two frames.
        Assert.InRange(FightSession.Timer, timer, timer + 2 * Frame);
        Assert.Equal(0, FightSession.Fails);
    }

    [Fact]
    public void During_a_session_attack_and_block_stop_short_of_the_character_and_the_fight_holds_the_look()
    {
        Run(Frame, "Attack", "Block");
        Assert.True(Player.InAttack() && Player.IsBlocking());
        Move(0.1f, 600f, 0f);
        Assert.NotEqual(0f, Yaw(Player.GetLookYaw()));

        Hook();
        Run(0.2f, "Attack", "Block");
        Assert.False(Player.InAttack() || Player.IsBlocking());

        FillGauge();
        Mash();
        Quaternion look = Player.GetLookYaw();
        Move(0.5f, 600f, 0f);
        Assert.Equal(Yaw(look), Yaw(Player.GetLookYaw()));
    }

    [Fact]
    public void The_fight_poses_the_player_toward_the_fish_and_steers_the_fish()
    {
        ToFight();
        Vector3 fish = Fish.transform.position;
        Run(0.3f);
        Animator animator = Player.GetComponentInChildren<Animator>();
        Transform spine = Utils.FindChild(Player.transform, "Spine");
        Quaternion look = Player.GetLookYaw();
        Move(0.2f, 600f, 0f, "Attack");

        Assert.True(animator.GetBool(ZSyncAnimation.GetHash("blocking")));
        Assert.Equal(1.5f, animator.GetFloat(ZSyncAnimation.GetHash("sideway_speed")));
        Assert.Equal(Yaw(look), Yaw(Player.GetLookYaw()));
        // The wrap maps the body-to-look difference into -180..180. For example, body 10° and look
        // 300° give Repeat(-110, 360) = 250, minus 180 = 70, which is inside 25..95.
        Assert.InRange(Mathf.Repeat(Yaw(Player.transform.rotation) - Yaw(look) + 180f, 360f) - 180f, 25f, 95f);
        Assert.NotEqual(Quaternion.identity, spine.localRotation);

        Assert.True(Vector3.Distance(fish, Fish.transform.position) > 0.5f);
        Assert.Null(Vanilla.FishWaypointFloat(Fish));
        Assert.True(Vanilla.FishNextEscape(Fish) > Time.time && Vanilla.FishEscapeTime(Fish) >= 0.3f);
    }
}
