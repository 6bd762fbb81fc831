/*
 * Runs the fishing minigame as a static state machine that physics-step and per-frame callers
 * share. OnFloatFixedUpdate starts a session when a float hooks a fish, then passes each physics
 * step to FixedTick for reeling, stamina drain and skill gain. Update moves the states frame by
 * frame: Intro, then the Active timing game (clicks with the bobber inside the moving zone fill
 * the gauge), then Mash, Fight and Finish, where FightSession.Update takes the frames. Releasing
 * the reel latches the current state into Paused. Every outcome passes through Result, after which
 * End clears the session fields and briefly locks attack input.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

namespace Active_Fishing
{
    // The minigame, kept out of the patch classes.
    internal static class FishingSession
    {
        /// <summary>
        /// Update counts _timer up to this before switching from Intro to Active.
        /// </summary>
        private const float IntroTime = 0.6f;
        /// <summary>
        /// After a counted click, Play ignores further clicks for this long, and those ignored
        /// clicks are not counted as misses.
        /// </summary>
        private const float ClickCooldown = 0.15f;
        /// <summary>
        /// How long ToResult keeps the Result state before Update calls End; a success uses
        /// SuccessResultTime instead.
        /// </summary>
        private const float ResultTime = 1.0f;
        private const float SuccessResultTime = 1.5f;
        /// <summary>
        /// After End, BlocksInput keeps attack blocked for at least this long, and further until
        /// both attack buttons are released.
        /// </summary>
        private const float AttackLockTime = 0.5f;
        /// <summary>
        /// ApplyReel uses min(_startLine, this) as the lowest possible floor, so a cast shorter
        /// than 6 is never reeled below its own start length.
        /// </summary>
        private const float FightMinLine = 6f;               // shortest line the active reel pulls to
        /// <summary>
        /// Applied on both sides in BobberInZone: a zone at 0.40 with width 0.09 accepts the bobber
        /// from 0.38 to 0.51.
        /// </summary>
        private const float HitMargin = 0.02f;               // edge generosity, matters at width 0.09
        /// <summary>
        /// UpdatePull picks the direction once _pullIn falls to this value, so the warning shows
        /// this long before the slide starts.
        /// </summary>
        internal const float PullWarnTime = 0.25f;           // fish picks a direction: zone index flickers
        internal const float PullMoveTime = 0.35f;           // then the zone slides over 0.35 s
        private const float JumpMoveTime = 0.18f;            // hit: short slide to the new position
        /// <summary>
        /// ApplyReel stops shortening once the line is no longer more than this above the
        /// rod-to-float distance.
        /// </summary>
        private const float LineSlack = 0.2f;                // slack the line may keep beyond the float distance
        /// <summary>
        /// Used for any prefab missing from Tiers, unless an override entry names it.
        /// </summary>
        private const int DefaultTier = 4;
        /// <summary>
        /// Indexed by tier - 1 for tiers 1..7. Tier 4 at quality 3 gives 300 * (1 + 0.15 * 2) = 390
        /// HP.
        /// </summary>
        private static readonly int[] TierHp = { 100, 150, 220, 300, 400, 520, 660 };
        private const float HpPerStar = 0.15f;               // +15% HP per star
        /// <summary>
        /// Maps prefab names to tiers 1..7 for GetTier.
        /// </summary>
        private static readonly Dictionary<string, int> Tiers = new Dictionary<string, int>
        {
            { "Fish1", 1 },
            { "Fish2", 2 }, { "Fish5", 2 },
            { "Fish6", 3 },
            { "Fish4_cave", 4 }, { "Fish3", 4 }, { "Fish8", 4 },
            { "Fish7", 5 },
            { "Fish9", 6 }, { "Fish12", 6 },
            { "Fish11", 7 }, { "Fish10", 7 }
        };

        /// <summary>
        /// Float of the running session; null whenever Clear has run.
        /// </summary>
        private static FishingFloat _float;
        /// <summary>
        /// While idle, OnFloatFixedUpdate ignores this float, so a session that Fail ended is not
        /// restarted on the same float.
        /// </summary>
        private static FishingFloat _failedFloat;             // interrupt marker only
        private static ZNetView _nview;
        private static Fish _fish;
        private static Player _owner;
        private static Transform _rodTop;
        /// <summary>
        /// Fetched in Start; if it disappears, DropDeadSession interrupts the session.
        /// </summary>
        private static MinigameUI _ui;

        internal static FishState State { get; private set; }      // Idle while vanilla runs
        internal static float Gauge { get; private set; }          // 0..100
        /// <summary>
        /// Counted only in Active; reaching Plugin.MaxMisses releases the fish.
        /// </summary>
        internal static int Misses { get; private set; }
        internal static float BobberX { get; private set; }        // 0..1, triangle sweep, for the UI
        internal static float ZoneX { get; private set; }          // current target window, for the UI
        internal static float ZoneW { get; private set; }
        internal static int PullDir { get; private set; }          // -1/0/+1, for the UI
        internal static Player Owner { get { return _owner; } }
        internal static Fish Fish { get { return _fish; } }
        internal static FishingFloat Float { get { return _float; } }
        internal static Transform RodTop { get { return _rodTop; } }

        /// <summary>
        /// Line length when the fish was hooked; it is the base for the reel floor and for the
        /// skill top-up in Land.
        /// </summary>
        private static float _startLine;
        /// <summary>
        /// Counts up during Intro and down during Result.
        /// </summary>
        private static float _timer;
        /// <summary>
        /// Half-sweeps elapsed: the fraction sets the bobber position and a change in the integer
        /// part starts a new leg.
        /// </summary>
        private static float _legs;
        private static float _cooldown;
        /// <summary>
        /// Grows at twice the tick time, so GainSkill raises the skill about every 0.5 s of ticks.
        /// </summary>
        private static float _xpTimer;
        /// <summary>
        /// Full triangle period at speed 1; LegTime halves it and divides by _speed.
        /// </summary>
        private static float _period;
        private static float _pullInterval;
        private static float _pullStep;
        /// <summary>
        /// Gauge points added per hit, 25 at difficulty 0 down to 12.5 at difficulty 1.
        /// </summary>
        private static float _hitGain;
        /// <summary>
        /// Pulls share _pullFrom/_pullTo and _widthFrom/_widthTo with jumps, since SlideZone reads
        /// the same four fields.
        /// </summary>
        private static float _pullIn;                              // seconds until the next pull incident
        private static float _pullTime;
        private static float _pullFrom;
        private static float _pullTo;
        private static float _widthFrom;
        private static float _widthTo;
        /// <summary>
        /// NextWidth lerps from _widthStart to _widthEnd as the gauge fills, so the zone narrows
        /// with progress.
        /// </summary>
        private static float _widthStart;
        private static float _widthEnd;
        private static float _jumpTime;
        private static float _speed;
        private static float _speedMin;
        private static float _speedMax;
        /// <summary>
        /// While set, Play runs UpdateJump instead of UpdatePull, so the pull clock pauses during a
        /// jump.
        /// </summary>
        private static bool _jumping;
        private static int _maxHp;
        private static float _tier01;
        private static float _quality01;
        /// <summary>
        /// State latched when the reel is released; Update restores it on the next reel input and
        /// LocksLook reads it while Paused.
        /// </summary>
        private static FishState _resume;
        private static int _quality;
        /// <summary>
        /// Counts skill raises from GainSkill so that Land can add only the missing part.
        /// </summary>
        private static int _xpGiven;
        /// <summary>
        /// Allows one hit per pass through the zone; Play clears it each frame the bobber is
        /// outside.
        /// </summary>
        private static bool _zoneUsed;
        private static bool _locked;
        private static float _lockUntil;

        /// <summary>
        /// Reads the float's line length through Vanilla, the same reference ApplyReel writes to.
        /// </summary>
        internal static float LineLength { get { return Vanilla.LineLength(_float); } }
        internal static float Legs { get { return _legs; } }
        /// <summary>
        /// Example: period 1.8 at speed 1 gives 0.9 s per leg, and speed 1.25 gives 0.72 s.
        /// </summary>
        internal static float LegTime { get { return _period * 0.5f / _speed; } }   // one sweep, for the UI
        internal static float PullIn { get { return _pullIn; } }                   // seconds until next warning
        internal static float PullTime { get { return _pullTime; } }               // progress into current move, 0..PullMoveTime
        internal static float PullFrom { get { return _pullFrom; } }               // zone start during the move
        internal static float PullTo { get { return _pullTo; } }                   // zone start after the move
        internal static bool BobberInZone
        {
            // Zone bounds are widened by HitMargin at both edges.
            get { return BobberX >= ZoneX - HitMargin && BobberX <= ZoneX + ZoneW + HitMargin; }
        }

        /// <summary>
        /// Called on each float physics step: while idle it may start a session, and otherwise it
        /// ticks only for the session's own float while that float still holds the same fish.
        /// </summary>
        internal static void OnFloatFixedUpdate(FishingFloat ff, ZNetView nview)
        {
            // Runs first so that a session whose UI or owner is gone is interrupted before any
            // start or tick.
            DropDeadSession();

            if (State == FishState.Idle)
            {
                // Skips the float Fail marked, and skips while the local player is dead.
                if (ff == _failedFloat || Player.m_localPlayer.IsDead())
                    return;

                Fish hooked = ff.GetCatch();
                if (hooked != null)
                    Start(ff, nview, hooked);
            }
            else if (ff == _float && _fish && ff.GetCatch() == _fish)
            {
                // The physics step length keeps reel speed and stamina drain tied to physics time,
                // not frame time.
                FixedTick(Time.fixedDeltaTime);
            }
        }

        // One physics step per session step, so reel, drain and grind agree.
        private static void FixedTick(float dt)
        {
            // Intro, Paused and Result match no case, so there is no reeling, drain or skill gain
            // while paused.
            switch (State)
            {
                case FishState.Active:
                    // Only Active shortens the line here; Active drains at 0.4 and Mash at 0.5 of
                    // the per-second stamina cost.
                    ApplyReel(dt);
                    DrainStamina(0.4f * dt);
                    GainSkill(dt);
                    break;
                case FishState.Mash:
                    DrainStamina(0.5f * dt);
                    GainSkill(dt);
                    FishControl.Tick(State, dt);
                    break;
                case FishState.Fight:
                    GainSkill(dt);
                    FishControl.Tick(State, dt);
                    break;
                case FishState.Finish:
                    FishControl.Tick(State, dt);
                    break;
            }
        }

        // Reel hold: catch pose, character reset and tilt follow the rod. Paused keeps the latched mode.
        internal static bool LocksLook()
        {
            DropDeadSession();
            FishState s = State == FishState.Paused ? _resume : State;
            return s == FishState.Mash || s == FishState.Fight || s == FishState.Finish;
        }

        /// <summary>
        /// Sets the state directly, without StartMash's setup or any UI or audio call.
        /// </summary>
        internal static void Advance(FishState next) { State = next; }

        // While the catch is hauled in, keep a trace of stamina so the hold is not dropped.
        internal static void KeepFinishStamina(FishingFloat ff)
        {
            if (State == FishState.Finish && ff == _float && _owner && !_owner.HaveStamina())
                _owner.AddStamina(0.01f);
        }

        // Attack input is blocked during a session and for a short lock after it,
        // until the attack buttons are released.
        internal static bool BlocksInput()
        {
            DropDeadSession();
            if (State != FishState.Idle)
                return true;
            // Clears the lock only when the lock time has passed and neither attack button is
            // held; otherwise the lock stays.
            if (_locked && Time.time >= _lockUntil
                    && !ZInput.GetButton("Attack") && !ZInput.GetButton("JoyAttack"))
                _locked = false;
            return _locked;
        }

        /// <summary>
        /// Ends the session after an exception: it logs the first exception only, since
        /// _errorLogged is never cleared, and marks the float so it is not hooked again. Unlike
        /// End, it leaves attack input unlocked.
        /// </summary>
        internal static void Fail(Exception e, FishingFloat ff)
        {
            if (!_errorLogged)
            {
                _errorLogged = true;
                Plugin.Log.LogError("[ActiveFishing][FAIL] " + e);
            }
            FishingFloat owning = ff ? ff : _float;
            if (owning)
                _failedFloat = owning;
            // A session already in Result has logged its outcome, so no second end line is
            // written.
            if (State != FishState.Idle && State != FishState.Result)
                LogEnd("Interrupted");
            Clear();
            _locked = false;
        }

        /// <summary>
        /// Interrupts a running session when the UI is gone, the owner is gone, or the owner is no
        /// longer the local player.
        /// </summary>
        private static void DropDeadSession()
        {
            if (State != FishState.Idle
                    && (!_ui || !_owner || _owner != Player.m_localPlayer))
                Interrupt();
        }

        private static bool _errorLogged;

        /// <summary>
        /// Derives all tuning from tier and quality. At tier 4 and quality 3 (difficulty 0.5, pull
        /// 0.5) this gives widths 0.225 to 0.125, speed 0.8..1.25, period 1.8, hit gain 18.75, pull
        /// interval 3.15, pull step 0.185 and 390 HP.
        /// </summary>
        private static void Start(FishingFloat ff, ZNetView nview, Fish fish)
        {
            _float = ff;
            _nview = nview;
            _fish = fish;
            _owner = Player.m_localPlayer;
            _rodTop = Utils.FindChild(_owner.transform, "_RodTop");
            _startLine = Vanilla.LineLength(ff);

            ItemDrop drop = fish.GetComponent<ItemDrop>();
            // Without an ItemDrop the quality counts as 1; any value is clamped to 1..5.
            _quality = Mathf.Clamp(drop ? drop.m_itemData.m_quality : 1, 1, 5);

            string key = Utils.GetPrefabName(fish.gameObject);
            int tier = GetTier(key);
            // Example: tier 4 and quality 3 give tier01 = 0.5 and quality01 = 0.5, so difficulty =
            // 0.5 at scale 1.
            float tier01 = (tier - 1) / 6f;                         // 1 common .. 7 mythical
            float quality01 = (_quality - 1) / 4f;
            // Tier weighs 70% in difficulty and quality 60% in pull; the scale applies before
            // clamping, so scale 2 at the example gives 1.
            float difficulty = Mathf.Clamp01((0.7f * tier01 + 0.3f * quality01) * Plugin.DifficultyScale.Value);
            float pull = Mathf.Clamp01((0.4f * tier01 + 0.6f * quality01) * Plugin.DifficultyScale.Value);

            _tier01 = tier01;
            _quality01 = quality01;
            _widthStart = Mathf.Lerp(0.28f, 0.17f, difficulty);
            _widthEnd = Mathf.Lerp(0.16f, 0.09f, difficulty);
            _speedMin = Mathf.Lerp(0.7f, 0.9f, difficulty);
            _speedMax = Mathf.Lerp(1.15f, 1.35f, difficulty);
            // GetTier only returns 1..7, so tier - 1 stays inside TierHp.
            _maxHp = Mathf.RoundToInt(TierHp[tier - 1] * (1f + HpPerStar * (_quality - 1)));
            _period = Mathf.Lerp(2.3f, 1.3f, difficulty);         // triangle period 2.3 .. 1.3 s
            _hitGain = Mathf.Lerp(25f, 12.5f, difficulty);
            _pullInterval = Mathf.Lerp(4.5f, 1.8f, pull);
            _pullStep = Mathf.Lerp(0.12f, 0.25f, pull);

            Gauge = 0f;
            Misses = 0;
            BobberX = 0f;
            // The gauge is 0 here, so the first width is _widthStart within ±8%.
            ZoneW = NextWidth();
            _speed = UnityEngine.Random.Range(_speedMin, _speedMax);
            ZoneX = UnityEngine.Random.value * (1f - ZoneW);      // can spawn under a lingering bobber
            PullDir = 0;
            _jumping = false;
            _pullTime = 0f;
            _xpTimer = 0f;
            _cooldown = 0f;
            _legs = 0f;
            _timer = 0f;
            _xpGiven = 0;
            _zoneUsed = false;
            // The first pull comes one randomized interval after the hook.
            _pullIn = NextPull();

            FightSession.Reset();
            _ui = MinigameUI.Get();
            string name = L.GameName(fish.GetHoverName());
            // Quality 3 adds two stars after the name.
            if (_quality > 1)
                name += " " + new string('★', _quality - 1);
            _ui.Begin(name);
            _ui.Hooked();
            ClearVanillaMessage();

            // The state is set last; until then Update still sees Idle and returns early.
            State = FishState.Intro;
            FishingAudio.Play("hooked", 0f);
            Plugin.Log.LogInfo(string.Format(CultureInfo.InvariantCulture, "[ActiveFishing] start {0} Q{1} T{2} d={3:0.00} hp={4}", key, _quality, tier, difficulty, _maxHp));
        }

        /// <summary>
        /// Per-frame driver. Checks run in order: owner, Result countdown, float and net view,
        /// hooked fish, Intro, Finish, then reel input and pause, and finally the Active, Mash or
        /// Fight step.
        /// </summary>
        internal static void Update(float dt)
        {
            if (State == FishState.Idle)
                return;

            if (!_owner || _owner != Player.m_localPlayer || _owner.IsDead())
            {
                Interrupt();
                return;
            }

            // Comes before the float checks, because Land and LineBreak destroy the net view
            // before Result starts.
            if (State == FishState.Result)
            {
                _timer -= dt;
                if (_timer <= 0f)
                    End();
                return;
            }

            if (!_float || !_nview || !_nview.IsValid())
            {
                // A vanished float with the rod still out counts as a broken line; with the rod
                // put away, the session ends without a message.
                if (_rodTop && _rodTop.gameObject.activeInHierarchy)
                    ShowEscaped(0.4f, "linebroke");
                else
                    Interrupt();
                return;
            }

            if (!_fish || _float.GetCatch() != _fish)
            {
                // In Finish with the fish object destroyed, the session ends without a message;
                // any other loss of the catch shows an escape.
                if (State == FishState.Finish && !_fish)
                    Interrupt();
                else
                    ShowEscaped(0f);
                return;
            }

            if (State == FishState.Intro)
            {
                _timer += dt;
                if (_timer >= IntroTime)
                    State = FishState.Active;
                return;
            }

            // Finish runs without checking reel input, so it can never pause.
            if (State == FishState.Finish)
            {
                FightSession.Update(dt, _ui);
                return;
            }

            bool reeling = Vanilla.TakeInput(_owner);
            if (State == FishState.Paused)
            {
                if (reeling)
                    State = _resume;
                return;
            }
            // Releasing the reel latches the state and releases fight buttons; the next frame with
            // reel input resumes exactly that state.
            if (!reeling)
            {
                _resume = State;
                State = FishState.Paused;
                FightSession.ReleaseButtons();
                return;
            }

            // Mash and Fight both go to FightSession.Update.
            if (State == FishState.Active)
                Play(dt);
            else
                FightSession.Update(dt, _ui);
        }

        /// <summary>
        /// Starts when the gauge fills and hands the fight to FightSession with the tuning fixed in
        /// Start.
        /// </summary>
        private static void StartMash()
        {
            State = FishState.Mash;
            PullDir = 0;
            FightSession.Begin(_tier01, _quality01, Plugin.DifficultyScale.Value, _maxHp);
            FishControl.Begin(_owner, _fish);
            _ui.Full();
            FishingAudio.Play("fight", 0f);
        }

        /// <summary>
        /// Moves the bobber and the zone before reading the click, so the hit test uses this
        /// frame's positions.
        /// </summary>
        private static void Play(float dt)
        {
            MoveBobber(dt);
            if (_jumping)
                UpdateJump(dt);
            else
                UpdatePull(dt);

            _cooldown -= dt;
            bool inZone = BobberInZone;
            if (!inZone)
                _zoneUsed = false;

            bool click = ZInput.GetButtonDown("Attack") || ZInput.GetButtonDown("JoyAttack");
            // Clicks while the radial menu is open are dropped without starting the cooldown.
            if (!click || Hud.InRadial())
                return;
            // A click during cooldown, or a second click in the same zone pass, is ignored rather
            // than counted as a miss.
            if (_cooldown > 0f || (inZone && _zoneUsed))
                return;
            _cooldown = ClickCooldown;

            if (inZone)
            {
                _zoneUsed = true;
                // At hit gain 18.75, five hits reach 93.75 and the sixth caps the gauge at 100,
                // starting Mash.
                Gauge = Mathf.Min(100f, Gauge + _hitGain);
                if (Gauge >= 99.99f)
                {
                    StartMash();
                    return;
                }
                JumpZone();
                _ui.Hit();
                FishingAudio.Play("hit", 0f);
            }
            else
            {
                Misses++;
                Gauge = Mathf.Max(0f, Gauge - Plugin.MissPenalty.Value);
                // At the miss limit the fish is released, and the zone does not jump.
                if (Misses >= Plugin.MaxMisses.Value)
                {
                    Release();
                    return;
                }
                JumpZone();
                _ui.Miss();
                FishingAudio.Play("miss", 0f);
            }
        }

        /// <summary>
        /// Advances the bobber along a triangle wave; because LegTime depends on _speed, a new
        /// speed also changes the length of the next leg.
        /// </summary>
        private static void MoveBobber(float dt)
        {
            int prev = (int)_legs;
            _legs += dt / LegTime;
            // New speed each sweep: value changes stay uncorrelated between legs.
            if ((int)_legs != prev)
                _speed = _speedMin + Mathf.Repeat(
                    _speed - _speedMin + (_speedMax - _speedMin) * UnityEngine.Random.Range(0.25f, 0.75f),
                    _speedMax - _speedMin);
            BobberX = Mathf.PingPong(_legs, 1f);                  // triangle; leg parity = sweep direction
        }

        /// <summary>
        /// Example: gauge 50 with widths 0.225 to 0.125 gives 0.175, times a random factor of
        /// 0.92..1.08.
        /// </summary>
        private static float NextWidth() { return Mathf.Lerp(_widthStart, _widthEnd, Gauge * 0.01f) * UnityEngine.Random.Range(0.92f, 1.08f); }

        // Hit jump: short move to a fresh spot, ZoneIndex + 0.3..0.7 modulo, so it never repeats the old one and always moves.
        private static void JumpZone()
        {
            // A hit or miss cancels any pending or running pull and restarts the pull clock.
            if (PullDir != 0)
            {
                PullDir = 0;
                _pullIn = NextPull();
                _pullTime = 0f;
            }
            // Normalizes the zone's position within its free range and shifts it by 0.3..0.7 with
            // wrap. ZoneX 0.2 with width 0.2 gives 0.25 + 0.5 = 0.75; with a new width of 0.18,
            // the zone lands at 0.615.
            float index = Mathf.Repeat(ZoneX / (1f - ZoneW) + UnityEngine.Random.Range(0.3f, 0.7f), 1f);
            _widthFrom = ZoneW;
            _widthTo = NextWidth();
            _pullFrom = ZoneX;
            _pullTo = index * (1f - _widthTo);
            _jumpTime = 0f;
            _jumping = true;
        }

        private static void UpdateJump(float dt)
        {
            _jumpTime += dt;
            SlideZone(_jumpTime / JumpMoveTime);
            if (_jumpTime >= JumpMoveTime)
                _jumping = false;
        }

        /// <summary>
        /// SmoothStep clamps progress, so calls past the end hold the zone at its target.
        /// </summary>
        private static void SlideZone(float progress)
        {
            float eased = Mathf.SmoothStep(0f, 1f, progress);
            ZoneX = Mathf.Lerp(_pullFrom, _pullTo, eased);
            ZoneW = Mathf.Lerp(_widthFrom, _widthTo, eased);
        }

        /// <summary>
        /// Pull interval randomized by ±20%.
        /// </summary>
        private static float NextPull() { return _pullInterval * UnityEngine.Random.Range(0.8f, 1.2f); }

        // Idle horizontal pull-out-the-line: pick a direction, then the zone slides over PullMoveTime and resumes the clock.
        private static void UpdatePull(float dt)
        {
            _pullIn -= dt;
            if (PullDir == 0)
            {
                // Before the warning window nothing changes; inside it, the direction and target
                // are fixed once.
                if (_pullIn > PullWarnTime)
                    return;
                int dir = UnityEngine.Random.value < 0.5f ? -1 : 1;
                float width = NextWidth();
                float max = 1f - width;
                // A step that would leave the range flips direction; the clamp covers a step too
                // large for either side.
                if (ZoneX + dir * _pullStep < 0f || ZoneX + dir * _pullStep > max)
                    dir = -dir;
                _pullFrom = ZoneX;
                _pullTo = Mathf.Clamp(ZoneX + dir * _pullStep, 0f, max);
                _widthFrom = ZoneW;
                _widthTo = width;
                _pullTime = 0f;
                PullDir = dir;
            }
            if (_pullIn > 0f)
                return;
            // At the first step of the slide _pullTime is still 0, so the sound plays once per
            // pull.
            if (_pullTime == 0f)
                FishingAudio.Play("pull", 0f);
            _pullTime += dt;
            SlideZone(_pullTime / PullMoveTime);
            // The slide ends at PullMoveTime, but PullDir stays set until 0.55 s, holding the zone
            // at its target.
            if (_pullTime < 0.55f)
                return;
            PullDir = 0;
            // _pullIn is negative or zero here; for example, an interval roll of 3.15 minus 0.55
            // leaves 2.6 s to the next warning.
            _pullIn = NextPull() - _pullTime;                     // next incident counted from arrival
        }

        // Vanilla CatchFish: lerp(m_pullLineSpeed, max, skillFactor).
        private static float PullSpeed(float skill) { return Mathf.Lerp(_float.m_pullLineSpeed, _float.m_pullLineSpeedMaxSkill, skill); }

        // Active reel shortens the line toward a floor that drops as the gauge fills.
        // The slack cap keeps the line from being pulled in past the float.
        private static void ApplyReel(float dt)
        {
            float skill = _owner.GetSkillFactor(Skills.SkillType.Fishing);
            if (_rodTop)
            {
                // The floor drops from the start length to 60% of it as the gauge fills, but never
                // below min(start, 6). Start 20 at gauge 50 gives 16, and 12 at a full gauge.
                float minLine = Mathf.Max(Mathf.Min(_startLine, FightMinLine), _startLine * (1f - 0.4f * Gauge * 0.01f));
                float dist = Vector3.Distance(_rodTop.position, _float.transform.position);
                ref float length = ref Vanilla.LineLength(_float);
                // Shortens only while above the floor and more than LineSlack above the distance
                // to the float.
                if (length > minLine && length > dist - LineSlack)
                    length = Mathf.Max(minLine, length - PullSpeed(skill) * dt);
            }
        }

        /// <summary>
        /// factor is seconds times a rate; the fish's stamina cost scales with quality, and skill
        /// lerps the total toward the float's max-skill multiplier.
        /// </summary>
        internal static void DrainStamina(float factor)
        {
            float use = _float.m_pullStaminaUse + _fish.m_staminaUse * _quality;
            use = Mathf.Lerp(use, use * _float.m_pullStaminaUseMaxSkillMultiplier,
                _owner.GetSkillFactor(Skills.SkillType.Fishing));
            _owner.UseStamina(use * factor);
        }

        private static void GainSkill(float dt)
        {
            _xpTimer += dt * 2f;
            if (_xpTimer > 1f)
            {
                // The timer resets to 0, so any overshoot past 1 is dropped.
                _xpTimer = 0f;
                _xpGiven++;
                _owner.RaiseSkill(Skills.SkillType.Fishing, 1f);
            }
        }

        /// <summary>
        /// Room exists with an empty slot or without an ItemDrop; otherwise free space is summed
        /// over stacks with the same name, quality and world level and must cover the catch's
        /// stack.
        /// </summary>
        private static bool HasRoomFor(Fish fish)
        {
            ItemDrop drop = fish.GetComponent<ItemDrop>();
            Inventory inv = _owner.GetInventory();
            if (!drop || inv.HaveEmptySlot())
                return true;
            ItemDrop.ItemData d = drop.m_itemData;
            int space = 0;
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                if (item.m_shared.m_name == d.m_shared.m_name && item.m_quality == d.m_quality
                        && item.m_worldLevel == d.m_worldLevel && item.m_stack < item.m_shared.m_maxStackSize)
                    space += item.m_shared.m_maxStackSize - item.m_stack;
            }
            return space >= d.m_stack;
        }

        internal static bool HasRoom() { return HasRoomFor(_fish); }

        internal static void Land()
        {
            bool room = HasRoomFor(_fish);
            // A top-up count of floor(2 * start line / pull speed): a 20 line at speed 4 gives 10,
            // so after 6 raises 4 more are added, and none when there is no room.
            int count = Mathf.FloorToInt(2f * _startLine / PullSpeed(_owner.GetSkillFactor(Skills.SkillType.Fishing)));
            if (room && count > _xpGiven)                             // tops up to what a vanilla catch would give
                _owner.RaiseSkill(Skills.SkillType.Fishing, count - _xpGiven);
            string token = _fish.GetHoverName();
            string fishName = L.GameName(token);
            // The catch text is kept before the center message is cleared, so the extra drops can
            // still be read from it.
            string caught = FishingFloat.Catch(_fish, _owner);    // vanilla message
            ClearVanillaMessage();
            ShowExtraDrops(caught, token);
            Vanilla.SetCatch(_float, null);
            _fish.OnHooked(null);
            _nview.Destroy();
            // Without room, the outcome is shown as an escape with its own text, after the float's
            // net view is destroyed.
            if (!room)
            {
                ShowEscaped(0f, "noroom");
                return;
            }
            _ui.Caught(L.Caught(fishName));
            FishingAudio.Play("catch", 0.15f);
            ToResult("Success");
        }

        // Extra drops arrive in the vanilla catch message after '&'. That
        // message is cleared, so they are listed on their own.
        private static void ShowExtraDrops(string catchText, string fishToken)
        {
            // Everything after the catch prefix and fish token is split on '&', trimmed and
            // localized; a text no longer than the prefix means no extras.
            int fishStart = ("$msg_fishing_catched " + fishToken).Length;
            if (catchText.Length <= fishStart)
                return;
            string[] drops = catchText.Substring(fishStart).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < drops.Length; i++)
                drops[i] = L.GameName(drops[i].Trim());
            _owner.Message(MessageHud.MessageType.TopLeft, "+ " + string.Join(", ", drops));
        }

        private static void ClearVanillaMessage()
        {
            _owner.Message(MessageHud.MessageType.Center, "");
        }

        /// <summary>
        /// Unhooks the fish and counts it as lost, but keeps the float.
        /// </summary>
        private static void Release()
        {
            Vanilla.SetCatch(_float, null);
            _fish.OnHooked(null);
            Game.instance.IncrementPlayerStat(PlayerStatType.FishingLost);
            ShowEscaped(0f);
        }

        // Line snaps: vanilla break effect, the fish is lost.
        internal static void LineBreak()
        {
            _float.m_lineBreakEffect.Create(_float.transform.position, Quaternion.identity);
            _fish.OnHooked(null);
            Game.instance.IncrementPlayerStat(PlayerStatType.FishingLost);
            _nview.Destroy();
            ShowEscaped(0.4f, "linebroke");
        }

        /// <summary>
        /// The sound delay lets a line-break effect play first.
        /// </summary>
        private static void ShowEscaped(float soundDelay, string text = "escaped")
        {
            ClearVanillaMessage();
            _ui.Escaped(text);
            FishingAudio.Play("escape", soundDelay);
            ToResult("Escaped");
        }

        /// <summary>
        /// A success holds the Result state longer than an escape.
        /// </summary>
        private static void ToResult(string outcome)
        {
            State = FishState.Result;
            _timer = outcome == "Success" ? SuccessResultTime : ResultTime;
            PullDir = 0;
            LogEnd(outcome);
        }

        /// <summary>
        /// Logs the end unless Result already did, then ends with the attack lock.
        /// </summary>
        private static void Interrupt()
        {
            if (State != FishState.Result)
                LogEnd("Interrupted");
            End();
        }

        private static void End()
        {
            Clear();
            _locked = true;
            _lockUntil = Time.time + AttackLockTime;
        }

        /// <summary>
        /// Gauge, Misses and _ui are not reset here; Start sets them for the next session.
        /// </summary>
        private static void Clear()
        {
            State = FishState.Idle;
            PullDir = 0;
            FishControl.End();
            FightPose.Release();
            _float = null;
            _nview = null;
            _fish = null;
            _owner = null;
            _rodTop = null;
        }

        private static void LogEnd(string outcome)
        {
            Plugin.Log.LogInfo(string.Format(CultureInfo.InvariantCulture, "[ActiveFishing] end {0} gauge={1:0} misses={2} rounds={3}/{4} fails={5} tension={6:0}",
                outcome, Gauge, Misses, FightSession.Done, FightSession.Rounds, FightSession.Fails,
                FightSession.Tension));
        }

        /// <summary>
        /// Last override string that was warned about; a new warning appears only when the setting
        /// text changes.
        /// </summary>
        private static string _warnedOverride;

        // Tier from the built-in table, replaced by a config override entry.
        // Bad override entries warn once, never silently.
        private static int GetTier(string prefab)
        {
            string custom = Plugin.FishTierOverride.Value ?? "";
            // Without a matching override the table value is used, or DefaultTier for unknown
            // prefabs.
            int tier = Tiers.TryGetValue(prefab, out int known) ? known : DefaultTier;
            bool bad = false;
            // Later entries win, so "Fish1:3,Fish1:5" gives 5; a bad entry such as "Fish1:9" is
            // skipped while valid entries still apply.
            foreach (string entry in custom.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split(':');
                int t;
                if (kv.Length != 2 || kv[0].Trim().Length == 0 || !int.TryParse(kv[1].Trim(), out t)
                        || t < 1 || t > 7)
                {
                    bad = true;
                    continue;
                }
                if (kv[0].Trim() == prefab)
                    tier = t;
            }
            if (bad && custom != _warnedOverride)
            {
                _warnedOverride = custom;
                Plugin.Log.LogWarning("[ActiveFishing] FishTierOverride has invalid entries (expected Name:1-7), ignored");
            }
            return tier;
        }
    }
}
