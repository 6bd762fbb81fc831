using HarmonyLib;
using UnityEngine;

namespace Active_Fishing
{
    // Drives the local player's pose during the fight: the blocking stance, a short
    // sideways step through "sideway_speed" when the pull side changes, and a spine
    // lean toward the pull side.
    // 싸움 중 플레이어 자세를 제어함: 막기 자세, 당기는 방향이 바뀔 때 "sideway_speed"로 짧게 옆걸음,
    // 그리고 당기는 방향으로 척추를 기울임.
    internal static class FightPose
    {
        static readonly int Sideway = ZSyncAnimation.GetHash("sideway_speed");
        static readonly int Blocking = ZSyncAnimation.GetHash("blocking");

        const float TurnAngle = 35F;
        const float LeanAngle = 15F;
        const float FishAngleMax = 60F;
        const float BlendTime = 0.15F;
        const float StepTime = 0.4F;
        const float StepSpeed = 1.5F;

        static Player _owner;
        static ZSyncAnimation _anim;
        static Transform _spine;
        static Quaternion _clean;
        static Quaternion _written;
        static DragWindow _drag;
        static bool _active;
        static bool _leaned;
        static bool _waitRelease;
        static int _side;
        static int _holdSide;
        static int _dragSide;
        static float _blend;
        static float _holdTime;
        static float _stepTime;

        // holds a side for a time; with waitRelease, pulls are ignored until both buttons are up
        // 일정 시간 방향을 유지함; waitRelease면 두 버튼을 모두 뗄 때까지 당기기를 무시함
        internal static void Hold(int side, float time, bool waitRelease = false)
        {
            _holdSide = side;
            _holdTime = time;
            _waitRelease = waitRelease;
            // Clearing _dragSide makes the pull side be read afresh once the hold ends.
            _dragSide = 0;
        }

        /// <summary>
        /// Lean runs in every state so the lean can ease back and the spine be restored after the
        /// fight.
        /// </summary>
        internal static void LateTick()
        {
            FishState state = FishingSession.State;
            if (state == FishState.Mash || state == FishState.Fight || state == FishState.Finish) Drive(state, Time.deltaTime);
            else Release();
            Lean();
        }

        internal static void Release()
        {
            // The early return clears the blocking flag once per fight; _blend is left for Lean to
            // ease back.
            if (!_active) return;
            _active = false;
            _holdTime = _stepTime = 0F;
            _side = _dragSide = 0;
            _waitRelease = false;
            _drag = new DragWindow();
            if (_anim) _anim.SetBool(Blocking, false);
        }

        // replaces "sideway_speed" with the step direction while a step is running
        // 옆걸음 중에는 "sideway_speed"를 옆걸음 방향 값으로 바꿈
        internal static void Step(ZSyncAnimation anim, int hash, ref float value)
        {
            // Only the owner's animator and the sideway hash change, and only while a step runs.
            if (_active && _side != 0 && _stepTime > 0F && hash == Sideway && anim == _anim) value = _side * StepSpeed;
        }

        // yaw toward the fish, clamped to 60 degrees either way, plus the blended turn of up to 35 degrees
        // 물고기 쪽 각도를 좌우 60도로 제한하고, 최대 35도의 회전을 더함
        internal static bool TryTurn(Character character, out float yaw)
        {
            yaw = 0F;
            if (!_active || character != _owner || !FishingSession.Fish) return false;
            Vector3 to = FishingSession.Fish.transform.position - _owner.transform.position;
            to.y = 0F;
            float angle = Vector3.SignedAngle(_owner.GetLookYaw() * Vector3.forward, to, Vector3.up);
            // A fish 80° off the look direction with _blend 1 gives 60 + 35 = 95.
            yaw = Mathf.Clamp(angle, -FishAngleMax, FishAngleMax) + _blend * TurnAngle;
            return true;
        }

        static void Drive(FishState state, float dt)
        {
            if (!_active) Attach(FishingSession.Owner);
            if (_waitRelease && !FightSession.AttackHeld() && !FightSession.BlockHeld()) _waitRelease = false;
            bool stance = false;
            int side = 0;
            if (_holdTime > 0F)
            {
                _holdTime -= dt;
                stance = true;
                side = _holdSide;
            }
            else if (state == FishState.Finish) stance = true;
            else if (state == FishState.Fight) stance = ReadPull(dt, out side);

            // A step starts only on a change to a nonzero side; going back to 0 lets it run out.
            if (side != _side && side != 0) _stepTime = StepTime;
            else _stepTime -= dt;
            _side = side;
            // Moves one unit per BlendTime, so a swing from -1 to 1 takes 0.3 s.
            _blend = Mathf.MoveTowards(_blend, side, dt / BlendTime);
            if (_anim) _anim.SetBool(Blocking, stance);
        }

        static void Attach(Player owner)
        {
            // Lookups are redone only when the owner changes; clearing _leaned keeps the old
            // rotation from being written onto the new spine.
            if (owner != _owner)
            {
                _owner = owner;
                _anim = owner.GetZAnim();
                Animator animator = owner.GetComponentInChildren<Animator>();
                _spine = animator ? Utils.GetBoneTransform(animator, HumanBodyBones.Spine) : null;
                _leaned = false;
                _blend = 0F;
            }
            _active = true;
        }

        // while attack is held, the last stick or mouse drag direction is the pull side;
        // holding block gives the stance without a side
        // 공격을 누르는 동안 마지막 조이스틱이나 마우스 끌기 방향이 당기는 방향; 막기를 누르면 방향 없이 자세만 취함
        static bool ReadPull(float dt, out int side)
        {
            side = 0;
            bool waiting = _waitRelease || Hud.InRadial();
            if (waiting || FightSession.BlockHeld() || !FightSession.AttackHeld())
            {
                _dragSide = 0;
                _drag = new DragWindow();
                return FightSession.BlockHeld() && !waiting;
            }
            float stick = ZInput.GetJoyRightStickX();
            // The side persists after the stick or mouse stops, until attack is released or block
            // is held.
            if (Mathf.Abs(stick) >= FightSession.StickThreshold) _dragSide = stick > 0F ? 1 : -1;
            else
            {
                int sampled;
                float time;
                float pixels;
                if (_drag.Add(dt, ZInput.GetMouseDelta(), out sampled, out time, out pixels) && sampled != 0)
                    _dragSide = sampled;
            }
            side = _dragSide;
            return side != 0;
        }

        static void Lean()
        {
            if (!_spine) return;
            // Uses unscaled time, so the lean also eases back while game time is slowed.
            if (!_active) _blend = Mathf.MoveTowards(_blend, 0F, Time.unscaledDeltaTime / BlendTime);
            // Restores only if the spine still holds the written rotation, so the lean never
            // stacks frame over frame and a newer animator pose is kept.
            if (_leaned && _spine.localRotation == _written) _spine.localRotation = _clean;
            _leaned = _blend != 0F && _owner;
            if (!_leaned) return;
            _clean = _spine.localRotation;
            // Rotates about the character's forward axis by 15° at full blend, opposite in sign to
            // _blend.
            _spine.rotation = Quaternion.AngleAxis(-LeanAngle * _blend, _owner.transform.forward) * _spine.rotation;
            _written = _spine.localRotation;
        }
    }
}
