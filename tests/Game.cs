using System;
using System.IO;
using Active_Fishing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The session state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Active_Fishing.Tests;

// A fresh world per test, driven as the game drives it: the loader creates the plug-in from its
// config file, the player spawns, and each frame the host sets the input and runs the engine.
public abstract class Game : IDisposable
{
    protected const float Frame = 1f / 60f;
    protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg");

    protected readonly StringWriter Log = new StringWriter();
    protected readonly GameObject Loader;
    protected readonly Player Player;
    protected FishingFloat Float;
    protected Fish Fish;
    private readonly GameObject _world;
    private readonly TextWriter _console = Console.Out;

    protected Game(string config = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, config);
        UnityEngine.Random.InitState(7);
        GameHost.MenuOpen = false;
        Localization.instance.SetLanguage("English");
        Console.SetOut(Log);
        _world = GameHost.StartWorld();
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
        Player = GameHost.SpawnPlayer();
        // Lets an earlier test's session end and its attack lock lift.
        Run(0.6f);
    }

    public void Dispose()
    {
        foreach (UnityEngine.Object o in new UnityEngine.Object[] { Loader, Float ? Float.gameObject : null, Fish ? Fish.gameObject : null, Player.gameObject, _world })
            UnityEngine.Object.DestroyImmediate(o);
        Console.SetOut(_console);
    }

    protected void Run(float seconds, params string[] held) => Move(seconds, 0f, 0f, held);

    // Frames with the buttons held, the mouse moving sideways at pxPerSecond and the stick at x.
    protected void Move(float seconds, float pxPerSecond, float stickX, params string[] held)
    {
        for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f)); i > 0; i--)
        {
            ZInput.SetInput(held, new Vector2(pxPerSecond * Frame, 0f), stickX);
            Engine.Frame(Frame);
        }
    }

    protected void Press(string button)
    {
        Run(Frame, button);
        Run(Frame);
    }

    protected void RunUntil(Func<bool> done, float limit = 20f)
    {
        for (float t = 0f; !done(); t += Frame)
        {
            Assert.True(t < limit, "timed out in " + FishingSession.State);
            Run(Frame);
        }
    }

    protected void Hook(string prefab = "Fish1", int quality = 1)
    {
        Float = GameHost.Cast(prefab, quality);
        Fish = Float.GetCatch();
        RunUntil(() => FishingSession.State == FishState.Active);
    }

    // Attack each time the bobber is well inside the zone, until the gauge is full.
    protected void FillGauge()
    {
        while (FishingSession.State == FishState.Active)
        {
            if (FishingSession.BobberX > FishingSession.ZoneX + 0.04f && FishingSession.BobberX < FishingSession.ZoneX + FishingSession.ZoneW - 0.04f)
                Press("Attack");
            else
                Run(Frame);
        }
    }

    protected void Mash()
    {
        while (FishingSession.State == FishState.Mash)
            Press("Attack");
    }

    protected void ToFight(string prefab = "Fish1", int quality = 1)
    {
        Hook(prefab, quality);
        FillGauge();
        Mash();
        Assert.Equal(FishState.Fight, FishingSession.State);
    }

    protected void WaitForAct() => RunUntil(() => FightSession.Phase == RoundPhase.Act || FishingSession.State != FishState.Fight);

    // A middle round is won by holding Block, a side round by dragging away from the fish.
    protected void WinRound()
    {
        WaitForAct();
        if (FightSession.Side == 0)
            Run(1f, "Block");
        else
            Move(0.3f, -FightSession.Side * 600f, 0f, "Attack");
        Run(Frame);
    }

    // Waits for a round in which the fish goes to a side, winning middle rounds on the way.
    protected int SideRound()
    {
        for (WaitForAct(); FightSession.Side == 0; WaitForAct())
            WinRound();
        return -FightSession.Side;
    }

    protected string Text(string path)
    {
        Transform t = Hud.instance.transform.Find("ActiveFishing/Panel/" + path);
        return t && t.gameObject.activeInHierarchy ? t.GetComponent<Text>().text : null;
    }
}
