using UnityEngine;

namespace Active_Fishing
{
    // Fight flow: mash to fill the gauge, then a series of rounds in which the fish picks
    // a side; each won round reels the fish closer, each lost round adds tension, and
    // full tension breaks the line.
    // 싸움 흐름: 연타로 게이지를 채운 뒤, 물고기가 방향을 고르는 라운드를 반복함.
    // 이기면 물고기가 가까워지고, 지면 긴장도가 오르며, 긴장도가 가득 차면 줄이 끊긴다.
    internal static class FightSession
    {
        internal const float MashIntro = 0.6F;
        const float MoveTime = 1.2F;
        const float FinishReel = 0.4F;
        const float DragTime = 0.15F;
        const float DragPixels = 40F;
        internal const float StickThreshold = 0.5F;
        internal const float TensionWarn = 70F;
        /// <summary>
        /// How far HpRatio drops over the mash, down to 0.7.
        /// </summary>
        const float MashDamage = 0.3F;

        static float _holdNeed;
        static float _tensionAdd;
        static float _mashGain;
        static float _mashDecay;
        static float _startLine;
        static float _endLine;
        static float _good;
        static float _bad;
        static float _goodPixels;
        static float _hold;
        static bool _armed;
        static bool _stick;
        static bool _centerDone;
        static int _last;
        static int _beforeLast;
        static DragWindow _drag;

        internal static float Timer { get; private set; }
        internal static RoundPhase Phase { get; private set; }
        internal static bool FirstMove { get; private set; }
        internal static int Side { get; private set; }
        internal static float Mash { get; private set; }
        internal static float Tension { get; private set; }
        internal static float Progress { get; private set; }
        internal static float Window { get; private set; }
        internal static float Remaining { get; private set; }
        // rounds to win before the fish is landed / 물고기를 끌어올리기 위해 이겨야 하는 라운드 수
        internal static int Rounds { get; private set; }
        internal static int Done { get; private set; }
        internal static int Fails { get; private set; }
        internal static bool Jumped { get; private set; }
        internal static int MaxHp { get; private set; }
        /// <summary>
        /// The mash takes it from 1 to 0.7 and the rounds take it from 0.7 to 0, so Rounds 4 with
        /// Done 1 gives 0.525. Max(1, …) keeps the division valid while Rounds is 0 after Reset.
        /// </summary>
        internal static float HpRatio
        {
            get { return Mash < 100F ? 1F - MashDamage * Mash / 100F : 0.7F * (Rounds - Done) / Mathf.Max(1, Rounds); }
        }
        internal static float LineTarget
        {
            // Start 5, end 2.5, Rounds 4 and Done 2 give 3.75; a miss moves it back out.
            get { return _startLine - (_startLine - _endLine) * Done / Mathf.Max(1, Rounds); }
        }

        internal static void Reset()
        {
            Timer = Remaining = Tension = Mash = 0F;
            Rounds = Done = Fails = Side = 0;
            Jumped = false;
            ReleaseButtons();
        }

        internal static void Begin(float t, float q, float scale, int maxHp)
        {
            Reset();
            MaxHp = maxHp;
            // scale multiplies before the clamp, so at scale 2 an average of 0.5 is already full
            // skill; skill 0.5 gives 5 rounds.
            float skill = Mathf.Clamp01((0.5F * t + 0.5F * q) * scale);
            // 3 to 6 wins
            Rounds = Mathf.FloorToInt(3 + 3 * skill + 0.5F);
            // 1.4 to 2.2 s per judged input / 판정 한 번당 1.4~2.2초
            Window = Mathf.Lerp(2.2F, 1.4F, skill);
            // 0.5 to 0.9 s of holding block / 막기를 0.5~0.9초 누르기
            _holdNeed = Mathf.Lerp(0.5F, 0.9F, skill);
            // tension added per failed click / 한 번 실패할 때 오르는 긴장도
            _tensionAdd = Mathf.Lerp(30F, 45F, skill);
            // mash gain and decay for the intro / 서두 게이지 증가와 감소
            _mashGain = Mathf.Lerp(12F, 8F, skill);
            // Filling takes at least 9 presses at skill 0 (12 each) and 13 at skill 1 (8 each),
            // and more as decay eats in.
            _mashDecay = Mathf.Lerp(10F, 15F, skill);
            // Until a middle round is won, the last needed round is forced to the middle; 2 below
            // matches no side, so the first two picks are free.
            _centerDone = false;
            _last = _beforeLast = 2;
            Plugin.Log.LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[ActiveFishing] fight N={0} f={1:0.00}", Rounds, skill));
        }

        /// <summary>
        /// Clears armed state, progress and the partial mouse sample so input from one phase cannot
        /// count toward the next.
        /// </summary>
        internal static void ReleaseButtons()
        {
            _armed = _stick = false;
            Progress = _hold = 0F;
            _goodPixels = _bad = _good = 0F;
            _drag = new DragWindow();
        }

        internal static void Update(float dt, MinigameUI ui)
        {
            Timer += dt;
            FishState state = FishingSession.State;
            if (state == FishState.Mash) UpdateMash(dt, ui);
            else if (state == FishState.Fight) UpdateRound(dt, ui);
            else UpdateFinish(dt, ui);
        }

        // each attack press raises the gauge, which decays over time; a full gauge starts the rounds
        // 공격을 누를 때마다 게이지가 차고 시간이 지나면 줄어듦; 게이지가 가득 차면 라운드 시작
        static void UpdateMash(float dt, MinigameUI ui)
        {
            float start = FishingSession.LineLength;
            Remaining = Mathf.Max(0F, start - EndLine(start));
            if (Timer < MashIntro) return;
            Mash = Mathf.Max(0F, Mash - _mashDecay * dt);
            if (!Hud.InRadial() && AttackDown())
            {
                Mash = Mathf.Min(100F, Mash + _mashGain);
                ui.Fight.MashClick();
                FightPose.Hold(0, 0.25F, false);
                FishingAudio.Play("mash");
            }
            if (Mash < 100F) return;
            // Fixed when the gauge fills; LineTarget interpolates between them.
            _startLine = start;
            _endLine = EndLine(start);
            FishingSession.Advance(FishState.Fight);
            StartMove(true, ui);
        }

        /// <summary>
        /// Start 3 gives 1.8, and start 10 gives 2.5.
        /// </summary>
        static float EndLine(float start) { return Mathf.Min(2.5F, start * 0.6F); }

        static void StartMove(bool first, MinigameUI ui)
        {
            Phase = RoundPhase.Move;
            Timer = 0F;
            FirstMove = first;
            ReleaseButtons();
            Side = PickSide();
            FishingAudio.Play(Side < 0 ? "fishleft" : Side > 0 ? "fishright" : "thrash");
            ui.Fight.MoveStart();
        }

        // random, but never the same side three times in a row; the last round is the
        // middle one if no middle round has been won yet
        // 무작위이되 같은 방향이 3번 연속 나오지 않음; 중앙 라운드를 아직 이기지 못했다면 마지막 라운드는 중앙
        static int PickSide()
        {
            int side = 0;
            // Done can fall after a miss, so the forced middle round can come back until one
            // middle round is won.
            if (Done != Rounds - 1 || _centerDone)
            {
                bool tooMany;
                do
                {
                    float roll = Random.value;
                    // Left 37.5 %, middle 25 %, right 37.5 %.
                    side = roll < 0.375F ? -1 : roll < 0.625F ? 0 : 1;
                    tooMany = side == _last && _last == _beforeLast;
                } while (tooMany);
            }
            _beforeLast = _last;
            _last = side;
            return side;
        }

        static void UpdateRound(float dt, MinigameUI ui)
        {
            Remaining = Mathf.Max(0F, FishingSession.LineLength - _endLine);
            if (Phase == RoundPhase.Move)
            {
                if (Timer < MoveTime) return;
                Phase = RoundPhase.Act;
                Timer = 0F;
                ReleaseButtons();
                ui.Fight.ActStart();
                return;
            }
            int result = 0;
            // Opening the radial drops the armed input, but Timer keeps running, so the round can
            // still fail as late.
            if (Hud.InRadial()) ReleaseButtons();
            else result = Side == 0 ? JudgeHold(dt) : JudgeDrag(dt, -Side);
            if (result > 0) Success(ui);
            else if (result < 0) Fail("miss", ui);
            else if (Timer >= Window) Fail("late", ui);
        }

        static bool AttackDown() { return ZInput.GetButtonDown("Attack") || ZInput.GetButtonDown("JoyAttack"); }
        internal static bool AttackHeld() { return ZInput.GetButton("Attack") || ZInput.GetButton("JoyAttack"); }
        static bool BlockDown() { return ZInput.GetButtonDown("Block") || ZInput.GetButtonDown("JoyBlock"); }
        internal static bool BlockHeld() { return ZInput.GetButton("Block") || ZInput.GetButton("JoyBlock"); }

        // hold attack and drag with the stick or mouse toward the needed side; pressing
        // block, or dragging the other way for long enough, is a miss
        // 공격을 누른 채 조이스틱이나 마우스로 필요한 방향으로 끌 것; 막기를 누르거나 반대로 충분히 끌면 실패
        static int JudgeDrag(float dt, int need)
        {
            // Block is an instant miss, even before attack has been pressed.
            if (BlockDown()) return -1;
            if (AttackDown())
            {
                ReleaseButtons();
                _armed = true;
            }
            if (!_armed) return 0;
            if (!AttackHeld())
            {
                ReleaseButtons();
                return 0;
            }
            float stick = ZInput.GetJoyRightStickX() * need;
            // The stick takes priority, and the mouse sample only advances while the stick is
            // inside the dead zone.
            if (stick >= StickThreshold)
            {
                _good += dt;
                _stick = true;
            }
            else if (stick <= -StickThreshold)
            {
                _bad += dt;
            }
            else
            {
                int side;
                float time;
                float pixels;
                if (_drag.Add(dt, ZInput.GetMouseDelta(), out side, out time, out pixels))
                {
                    if (side == need)
                    {
                        _good += time;
                        _goodPixels += pixels;
                    }
                    else if (side == -need)
                    {
                        _bad += time;
                    }
                }
            }
            Progress = Mathf.Clamp01(_good / DragTime);
            // Needs 0.15 s toward the side plus either 40 px of mouse travel that way or any stick
            // time that way.
            if (_good >= DragTime && (_goodPixels >= DragPixels || _stick)) return 1;
            // A miss needs 0.15 s the wrong way and more of it than the right way.
            return _bad >= DragTime && _bad > _good ? -1 : 0;
        }

        static int JudgeHold(float dt)
        {
            if (AttackDown()) return -1;
            if (BlockDown())
            {
                ReleaseButtons();
                _armed = true;
            }
            if (!_armed) return 0;
            if (!BlockHeld())
            {
                ReleaseButtons();
                return 0;
            }
            _hold += dt;
            Progress = Mathf.Clamp01(_hold / _holdNeed);
            return _hold >= _holdNeed ? 1 : 0;
        }

        static void Success(MinigameUI ui)
        {
            Done++;
            if (Side == 0) _centerDone = true;
            bool next = Done < Rounds;
            if (next)
            {
                FishingSession.DrainStamina(0.6F);
                FightPose.Hold(-Side, 0.35F, true);
            }
            FishingAudio.Play(Side == 0 ? "reel" : "drag");
            ui.RoundResult(true, "hit");
            if (next) StartMove(false, ui);
            else
            {
                FishingSession.Advance(FishState.Finish);
                Timer = 0F;
                ReleaseButtons();
            }
        }

        static void Fail(string key, MinigameUI ui)
        {
            Fails++;
            // A miss also takes one win back, never below 0, so more than Rounds wins may be
            // needed.
            Done = Mathf.Max(0, Done - 1);
            // At 30 per miss, the fourth miss breaks the line (30, 60, 90, 100); at 45, the third
            // one does.
            Tension = Mathf.Min(100F, Tension + _tensionAdd);
            FishingSession.DrainStamina(0.3F);
            ui.RoundResult(false, key);
            if (Tension >= 100F)
            {
                FishingSession.LineBreak();
            }
            else
            {
                FishingAudio.Play("miss");
                if (Tension >= TensionWarn) FishingAudio.Play("tension");
                StartMove(false, ui);
            }
        }

        static void UpdateFinish(float dt, MinigameUI ui)
        {
            Remaining = Mathf.Max(0F, FishingSession.LineLength - _endLine);
            if (Jumped)
            {
                if (FishControl.JumpDone(dt)) FishingSession.Land();
                return;
            }
            if (Timer < FinishReel) return;
            if (!FishingSession.HasRoom() || !FishControl.CanJump())
            {
                FishingSession.Land();
                return;
            }
            // Set before Jump so the jump starts only once; later ticks wait for JumpDone and then
            // land.
            Jumped = true;
            FishControl.Jump();
            FishingAudio.Play("jump");
            ui.Fight.Jumped();
        }
    }
}
