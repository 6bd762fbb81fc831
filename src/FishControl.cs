/*
 * Steers the hooked fish and the fishing line during a fight. Begin caches the fish's components,
 * turns off auto pickup and fixes a horizontal axis from the owner to the fish; End restores auto
 * pickup. Tick runs each frame: it reels the line toward FightSession.LineTarget and, only on the
 * client owning the fish, suppresses its own wandering and escape and sets a waypoint by state.
 * Jump, CanJump and JumpDone handle a leap toward the owner.
 */
namespace Active_Fishing {
    internal static class FishControl {
        private const float SideAngle = 35f;
        private const float SwimDepth = 0.6f;
        private const float LineSpeed = 3f;
        private const float FinishLineSpeed = 6f;
        private const float BreakSlack = 3f;
        private const float JumpCatchMax = 0.7f;
        private static UnityEngine.Rigidbody _body;
        private static ZNetView _view;
        private static ItemDrop _drop;
        private static bool _autoPickup;
        private static bool _rose;
        /// <summary>
        /// Unit horizontal direction from owner to fish at Begin; Aim places its targets along it.
        /// </summary>
        private static UnityEngine.Vector3 _axis;
        private static UnityEngine.Vector3 _toOwner;
        private static float _jumpTime;
        /// <summary>
        /// Fractions of the side angle tried in turn; 35° gives 35, 21, 10.5 and 0.
        /// </summary>
        private static readonly float[] AngleSteps = new float[]{1f, 0.6f, 0.3f, 0f};
        internal static void Begin(Player owner, Fish fish) {
            _body = fish.GetComponent<UnityEngine.Rigidbody>();
            _view = fish.GetComponent<ZNetView>();
            _drop = fish.GetComponent<ItemDrop>();
            if (_drop) {
                _autoPickup = _drop.m_autoPickup;
                _drop.m_autoPickup = false;
            }
            UnityEngine.Vector3 away = Flat(fish.transform.position - owner.transform.position);
            // When the fish is about 0.1 m or less from the owner horizontally, the owner's facing
            // is used instead.
            if (away.sqrMagnitude > 0.01f) owner.SetLookDir(away, 0.35f);
            else away = Flat(owner.transform.forward);
            _axis = away.normalized;
        }
        internal static void End() {
            if (_drop) _drop.m_autoPickup = _autoPickup;
            _drop = null;
            _body = null;
            _view = null;
        }
        internal static void Tick(FishState state, float dt) {
            FishingFloat f = FishingSession.Float;
            UnityEngine.Transform rod = FishingSession.RodTop;
            if (state != FishState.Mash && rod) {
                ref float line = ref Vanilla.LineLength(f);
                float speed = state == FishState.Finish ? FinishLineSpeed : LineSpeed;
                line = UnityEngine.Mathf.MoveTowards(line, FightSession.LineTarget, speed * dt);
                // The line never gets shorter than the rod-to-float distance minus 3; at 10 m
                // apart it stays at least 7.
                line = UnityEngine.Mathf.Max(line, UnityEngine.Vector3.Distance(rod.position, f.transform.position) - BreakSlack);
            }
            if (!OwnsFish()) return;
            Fish fish = FishingSession.Fish;
            Vanilla.FishWaypointFloat(fish) = null;
            // Pushing these times forward every tick keeps the fish's own waypoint changes and
            // escape attempts from starting.
            Vanilla.FishBlockChange(fish) = UnityEngine.Time.time + 1f;
            Vanilla.FishNextEscape(fish) = UnityEngine.Time.time + 2f;
            ref float escape = ref Vanilla.FishEscapeTime(fish);
            if (state == FishState.Finish) {
                escape = 0f;
                _view.GetZDO().Set(ZDOVars.s_escape, 0f);
            } else if (escape < 0.3f) {
                escape = 3f;
                _view.GetZDO().Set(ZDOVars.s_escape, 3f);
            }
            if (state == FishState.Mash) Hold(fish);
            else if (state == FishState.Fight) Aim(fish, SideAngle * FightSession.Side);
            else if (FightSession.Jumped) Steer(fish, fish.transform.position + _toOwner * 2f);
            else Aim(fish, 0f);
        }
        internal static bool CanJump() => OwnsFish() && _body && !FishingSession.Fish.IsOutOfWater();
        internal static void Jump() {
            Fish fish = FishingSession.Fish;
            UnityEngine.Vector3 fishAt = fish.transform.position;
            UnityEngine.Vector3 ownerDir = Flat(FishingSession.Owner.transform.position - fishAt);
            // Uses the reverse of the Begin axis when the owner is directly above the fish.
            _toOwner = ownerDir.sqrMagnitude > 0.01f ? ownerDir.normalized : -_axis;
            fish.transform.rotation = _body.rotation = UnityEngine.Quaternion.LookRotation(_toOwner);
            Steer(fish, fishAt + _toOwner * 2f);
            Vanilla.FishJump(fish);
            _jumpTime = 0f;
            _rose = false;
        }
        internal static bool JumpDone(float dt) {
            _jumpTime += dt;
            if (!_body) return true;
            float vy = _body.linearVelocity.y;
            if (vy > 0.1f) _rose = true;
            // Done after 0.7 seconds at most, or once the body has risen and its vertical speed
            // drops to zero, i.e. at the apex.
            return _jumpTime >= JumpCatchMax || _rose && vy <= 0f;
        }
        private static bool OwnsFish() => _view && _view.IsValid() && _view.IsOwner();
        private static void Aim(Fish fish, float angle) {
            float distance = FightSession.LineTarget;
            // Under 2 m, the fish is pulled straight in.
            if (distance < 2f) angle = 0f;
            UnityEngine.Vector3 pivot = FishingSession.Owner.transform.position;
            foreach (float step in AngleSteps) {
                UnityEngine.Vector3 target = pivot + UnityEngine.Quaternion.Euler(0f, angle * step, 0f) * _axis * distance;
                if (Swimmable(fish, ref target)) {
                    Steer(fish, target);
                    return;
                }
                // A straight aim has one candidate only; if no candidate is swimmable, the fish
                // stops.
                if (angle == 0f) break;
            }
            Hold(fish);
        }
        private static bool Swimmable(Fish fish, ref UnityEngine.Vector3 point) {
            point.y = fish.transform.position.y;
            float water = Floating.GetLiquidLevel(point, 1f, LiquidType.Water);
            // Rejects points with no ground height or with water shallower than the fish's minimum
            // depth; accepted points sit 0.6 below the surface.
            if (!ZoneSystem.instance.GetSolidHeight(point, out float ground, 1000) || water - ground < fish.m_minDepth) return false;
            point.y = water - SwimDepth;
            return true;
        }
        private static void Hold(Fish fish) {
            Vanilla.FishHaveWaypoint(fish) = false;
        }
        private static void Steer(Fish fish, UnityEngine.Vector3 target) {
            UnityEngine.Vector3 at = fish.transform.position;
            // Within 0.3 m horizontally, the fish just stops.
            if (Flat(target - at).sqrMagnitude < 0.09f) {
                Hold(fish);
                return;
            }
            // The Vector2 conversion keeps only x and y, so just those two axes are compared.
            if (UnityEngine.Vector2.Distance(target, at) < 0.2f) target.y = at.y - 0.25f;
            Vanilla.FishWaypoint(fish) = target;
            Vanilla.FishHaveWaypoint(fish) = true;
        }
        private static UnityEngine.Vector3 Flat(UnityEngine.Vector3 v) => new UnityEngine.Vector3(v.x, 0f, v.z);
    }
}
