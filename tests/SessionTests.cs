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

        FillGauge();
        Assert.Equal(0, FishingSession.Misses);
        Assert.Equal(100f, FishingSession.Gauge);
        Assert.Equal(FishState.Mash, FishingSession.State);

        Mash();
        Assert.Equal(100f, FightSession.Mash);
        while (FishingSession.State == FishState.Fight)
            WinRound();
        Assert.Equal(0, FightSession.Fails);
        RunUntil(() => FishingSession.State == FishState.Result);

        Assert.Equal("Caught!\nYou caught Bass", Text("ResultText"));
        ItemDrop.ItemData item = Assert.Single(Player.GetInventory().GetAllItems());
        Assert.Equal("$fish_fish1", item.m_shared.m_name);
        RunUntil(() => FishingSession.State == FishState.Idle);
        Assert.False(Float);
    }
}
