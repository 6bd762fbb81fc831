/*
 * Harmony hooks that let the fishing session take over vanilla fishing and the player's controls,
 * with `Vanilla` holding private game members resolved once into field refs and delegates. On each
 * float FixedUpdate, a prefix lets the session keep finish stamina and a postfix hands the float
 * to `FishingSession`, but only when the local player owns both the network object and the rod.
 * The input, mouse-look, animator and rotation hooks ask the session or `FightPose` whether to
 * change what vanilla code is about to use. Every hook except the finalizer wraps its body and
 * sends exceptions to `FishingSession.Fail`.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Active_Fishing;

// Cached vanilla members, resolved once and called directly per tick.
internal static class Vanilla
{
    /// <summary>
    /// A FieldRef returns the field by reference, so assigning through it writes the instance's
    /// private field, as `SetControls` and `TurnBody` do.
    /// </summary>
    internal static readonly AccessTools.FieldRef<FishingFloat, float> LineLength =
        AccessTools.FieldRefAccess<FishingFloat, float>("m_lineLength");

    internal static readonly AccessTools.FieldRef<Character, bool> Blocking =
        AccessTools.FieldRefAccess<Character, bool>("m_blocking");

    internal static readonly AccessTools.FieldRef<Character, Quaternion> LookYaw =
        AccessTools.FieldRefAccess<Character, Quaternion>("m_lookYaw");

    /// <summary>
    /// Open-instance delegate: the first argument becomes the object the private method runs on, so
    /// calls skip per-call reflection.
    /// </summary>
    internal static readonly Action<FishingFloat, Fish> SetCatch =
        (Action<FishingFloat, Fish>)Delegate.CreateDelegate(typeof(Action<FishingFloat, Fish>),
            AccessTools.Method(typeof(FishingFloat), "SetCatch"));

    internal static readonly Func<Player, bool> TakeInput =
        (Func<Player, bool>)Delegate.CreateDelegate(typeof(Func<Player, bool>),
            AccessTools.Method(typeof(Player), "TakeInput"));

    internal static readonly AccessTools.FieldRef<Fish, Vector3> FishWaypoint =
        AccessTools.FieldRefAccess<Fish, Vector3>("m_waypoint");

    internal static readonly AccessTools.FieldRef<Fish, bool> FishHaveWaypoint =
        AccessTools.FieldRefAccess<Fish, bool>("m_haveWaypoint");

    internal static readonly AccessTools.FieldRef<Fish, FishingFloat> FishWaypointFloat =
        AccessTools.FieldRefAccess<Fish, FishingFloat>("m_waypointFF");

    internal static readonly AccessTools.FieldRef<Fish, float> FishEscapeTime =
        AccessTools.FieldRefAccess<Fish, float>("m_escapeTime");

    internal static readonly AccessTools.FieldRef<Fish, float> FishNextEscape =
        AccessTools.FieldRefAccess<Fish, float>("m_nextEscape");

    internal static readonly AccessTools.FieldRef<Fish, float> FishBlockChange =
        AccessTools.FieldRefAccess<Fish, float>("m_blockChange");

    internal static readonly Action<Fish> FishJump =
        (Action<Fish>)Delegate.CreateDelegate(typeof(Action<Fish>),
            AccessTools.Method(typeof(Fish), "Jump"));
}

[HarmonyPatch]
internal static class FishingPatches
{
    [HarmonyPatch(typeof(FishingFloat), "FixedUpdate")]
    [HarmonyPostfix]
    static void FloatFixedUpdate(FishingFloat __instance)
    {
        try
        {
            Player p = Player.m_localPlayer;
            if (!p) return;
            ZNetView view = __instance.GetComponent<ZNetView>();
            // A missing or invalid network view, or one this client does not own, means another
            // peer simulates this float.
            if (!view || !view.IsValid() || !view.IsOwner()) return;
            // The rod owner's user ID is stored in the float's ZDO, so floats cast by other
            // players are skipped even when this client owns their object.
            if (view.GetZDO().GetLong(ZDOVars.s_rodOwner, 0L) != p.GetZDOID().UserID) return;
            FishingSession.OnFloatFixedUpdate(__instance, view);
        }
        catch (Exception ex) { FishingSession.Fail(ex, __instance); }
    }

    // Runs before the float's own FixedUpdate so the session can keep the catch going.
    [HarmonyPatch(typeof(FishingFloat), "FixedUpdate")]
    [HarmonyPrefix]
    static void FloatKeepStamina(FishingFloat __instance)
    {
        try
        {
            // Errors pass the float to `Fail`, unlike the player hooks, which pass null.
            FishingSession.KeepFinishStamina(__instance);
        }
        catch (Exception ex) { FishingSession.Fail(ex, __instance); }
    }

    // Suppress attack and block input while our fight owns the player.
    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    [HarmonyPrefix]
    static void SetControls(Player __instance,
        ref bool attack, ref bool attackHold, ref bool secondaryAttack,
        ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
    {
        try
        {
            if (__instance != Player.m_localPlayer || !FishingSession.BlocksInput()) return;
            // The chained assignment clears all six attack and block flags in one statement.
            attack = attackHold = secondaryAttack = secondaryAttackHold = block = blockHold = false;
            // Clearing `m_blocking` directly also ends a block that was already raised, not just
            // this frame's block input.
            Vanilla.Blocking(__instance) = false;
        }
        catch (Exception ex) { FishingSession.Fail(ex, null); }
    }

    // Hold the camera still while the session locks the look: zeroing the mouse input
    // freezes the look for that frame.
    [HarmonyPatch(typeof(Player), nameof(Player.SetMouseLook))]
    [HarmonyPrefix]
    static void SetMouseLook(Player __instance, ref Vector2 mouseLook)
    {
        try
        {
            // Only the local player's look is zeroed, so other characters running `SetMouseLook`
            // are left alone.
            if (__instance == Player.m_localPlayer && FishingSession.LocksLook()) mouseLook = Vector2.zero;
        }
        catch (Exception ex) { FishingSession.Fail(ex, null); }
    }


    // Let the fight pose adjust animator floats before they are applied.
    [HarmonyPatch(typeof(ZSyncAnimation), nameof(ZSyncAnimation.SetFloat),
        new[] { typeof(int), typeof(float) })]
    [HarmonyPrefix]
    static void SetFloat(ZSyncAnimation __instance, int hash, ref float value)
    {
        try
        {
            // `hash` identifies the animator parameter, and `value` is passed by ref so `Step` can
            // replace it before `ZSyncAnimation` applies it.
            FightPose.Step(__instance, hash, ref value);
        }
        catch (Exception ex) { FishingSession.Fail(ex, null); }
    }

    // Turn the body's facing off-axis for the fight by offsetting m_lookYaw for the
    // duration of the rotation update.
    [HarmonyPatch(typeof(Character), "UpdateRotation")]
    [HarmonyPrefix]
    static void TurnBody(Character __instance, out Quaternion? __state)
    {
        // A null state tells the finalizer no offset was applied, so it must not touch the yaw.
        __state = null;
        try
        {
            float offset;
            if (!FightPose.TryTurn(__instance, out offset)) return;
            ref Quaternion look = ref Vanilla.LookYaw(__instance);
            // Saves the real yaw first. The offset is then applied in degrees about the up axis,
            // so an offset of 30 turns the facing 30 degrees from the look direction.
            __state = look;
            look = look * Quaternion.Euler(0f, offset, 0f);
        }
        catch (Exception ex) { FishingSession.Fail(ex, null); }
    }

    // Put the override back after the original ran.
    [HarmonyPatch(typeof(Character), "UpdateRotation")]
    [HarmonyFinalizer]
    static void RestoreLook(Character __instance, Quaternion? __state)
    {
        // Harmony runs finalizers even when the original throws, so a yaw that `TurnBody` offset
        // is restored in every case.
        if (__state.HasValue) Vanilla.LookYaw(__instance) = __state.Value;
    }
}
