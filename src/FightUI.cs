/*
 * Drives the fishing fight overlay. The constructor binds the widgets of an authored "Fight" group
 * under the panel, or builds a plain substitute with the same paths when that group fails
 * Validate. Each frame, Draw reads FightSession and animates the fish lane, the distance readout,
 * the mash gauge or action prompt, the tension bar and the rod bend. The event methods such as
 * MashClick, Success and Fail only load countdown fields, which Draw decays by dt and turns into
 * punches, pulses and shakes. Begin resets those fields and hides the root; Show then sets
 * visibility and picks the mash or prompt group.
 */
using UnityEngine.UI;

namespace Active_Fishing {
    internal class FightUI {
        private const float ClickTime = 0.12f;
        private const float PulseTime = 0.15f;
        private const float PopTime = 0.15f;
        private const float KickTime = 0.3f;
        private const float ShakeTime = 0.25f;
        private const float Quick = 0.2f;
        private const float Splash = 0.4f;
        private const float MashHintTime = 1.4000001f;
        private const float FlowArc = UnityEngine.Mathf.PI;
        /// <summary>
        /// Static, so the missing-UI warning is logged once per process rather than once per
        /// instance.
        /// </summary>
        private static bool _warned;
        /// <summary>
        /// Set when the substitute layout was built; SetFill then scales rects on x instead of
        /// writing fillAmount.
        /// </summary>
        private readonly bool _isFallback;
        private readonly UnityEngine.GameObject _root;
        private readonly UnityEngine.GameObject _mash;
        private readonly UnityEngine.GameObject _prompt;
        private readonly UnityEngine.RectTransform _fishRect;
        private readonly UnityEngine.RectTransform _mashMouse;
        private readonly UnityEngine.RectTransform _tensionRect;
        private readonly UnityEngine.UI.Image _splash;
        private readonly UnityEngine.UI.Image _mashMouseL;
        private readonly UnityEngine.UI.Image _mashFill;
        private readonly UnityEngine.UI.Image _holdBg;
        private readonly UnityEngine.UI.Image _holdRing;
        private readonly UnityEngine.UI.Image _mouse;
        private readonly UnityEngine.UI.Image _mouseL;
        private readonly UnityEngine.UI.Image _mouseR;
        private readonly UnityEngine.UI.Image _arrowL;
        private readonly UnityEngine.UI.Image _arrowR;
        private readonly UnityEngine.UI.Image _arrowLBg;
        private readonly UnityEngine.UI.Image _arrowRBg;
        private readonly UnityEngine.UI.Image _timeBar;
        private readonly UnityEngine.UI.Image _tensionFill;
        private readonly UnityEngine.UI.Image _danger;
        private readonly UnityEngine.UI.Image[] _slots;
        private readonly UnityEngine.UI.Image[] _flowsL;
        private readonly UnityEngine.UI.Image[] _flowsR;
        private readonly UnityEngine.UI.Text _distance;
        private readonly UnityEngine.UI.Text _mashText;
        private readonly UnityEngine.UI.Text _promptText;
        private readonly UnityEngine.UI.Text _tensionLabel;
        /// <summary>
        /// Authored position of the tension bar, captured once so the shake offset is always
        /// applied relative to it and Begin can restore it.
        /// </summary>
        private readonly UnityEngine.Vector2 _tensionHome;
        private float _time;
        /// <summary>
        /// Fish position along the lane as a 0..1 anchor fraction.
        /// </summary>
        private float _fishX;
        /// <summary>
        /// Either +1 or -1; mirrors the icon toward its last movement and persists while the fish
        /// is still.
        /// </summary>
        private float _facing;
        private float _splashTime;
        private float _splashRepeat;
        /// <summary>
        /// Each countdown here is set by an event method to its constant and decayed to zero in
        /// Draw; dividing by that constant gives a strength that falls from 1 to 0.
        /// </summary>
        private float _iconPunch;
        private float _kick;
        private float _click;
        private float _pulse;
        private float _pop;
        private float _shake;
        private float _spring;
        private float _tension;
        /// <summary>
        /// Smoothed remaining distance; a negative value means it is not yet initialised, so the
        /// first Distance call snaps straight to the real value.
        /// </summary>
        private float _meters;
        private int _shownTenths;
        /// <summary>
        /// Localisation keys currently shown; SetText skips all work while the key is unchanged.
        /// </summary>
        private string _mashKey;
        private string _promptKey;
        /// <summary>
        /// Common anchor and pivot vectors, passed by ref to the fallback builders.
        /// </summary>
        private struct Anchors {
            public UnityEngine.Vector2 top;
            public UnityEngine.Vector2 center;
            public UnityEngine.Vector2 zero;
            public UnityEngine.Vector2 left;
        }
        /// <summary>
        /// Validate requires each of these paths to be a RectTransform carrying an Image.
        /// </summary>
        private static readonly string[] ImagePaths = new string[]{"Lane", "Lane/FishIcon", "Mash/MashMouse", "Mash/MashMouse/MashMouseL", "Mash/MashGauge", "Prompt/Mouse", "Prompt/Mouse/MouseL", "Prompt/Mouse/MouseR", "Tension"};
        /// <summary>
        /// Each must carry an Image with a sprite and Image.Type.Filled, because outside fallback
        /// mode SetFill drives their fillAmount.
        /// </summary>
        private static readonly string[] FilledPaths = new string[]{"Mash/MashGauge/MashFill", "Prompt/HoldRing", "Prompt/DragArrowL", "Prompt/DragArrowR", "Prompt/TimeBar", "Tension/TensionFill", "Tension/TensionDanger"};
        /// <summary>
        /// These must be rects with no Graphic component; the constructor calls MinigameUI.AddText
        /// on each.
        /// </summary>
        private static readonly string[] TextPaths = new string[]{"DistanceText", "Mash/MashText", "Prompt/PromptText", "Tension/TensionLabel"};
        /// <summary>
        /// Degrees of bend per rod segment at bend 1. Because each segment is nested under the
        /// previous one, the rotations add up to 56 degrees at the tip.
        /// </summary>
        private static readonly float[] SegmentBend = new float[]{8f, 12f, 16f, 20f};
        private readonly UnityEngine.Transform[] _segments = new UnityEngine.Transform[4];
        /// <summary>
        /// When the substitute is needed, the panel must contain ResultText, because Fallback uses
        /// its sibling index.
        /// </summary>
        internal FightUI(UnityEngine.Transform panel) {
            UnityEngine.Transform fight = panel.Find("Fight");
            string problem = fight ? Validate(fight) : "no Fight group";
            if (problem is not null) {
                if (!_warned) {
                    _warned = true;
                    Plugin.Log.LogWarning("[ActiveFishing] fight UI missing or invalid (" + problem + "), using fallback");
                }
                // Detach before the deferred Object.Destroy so the invalid group leaves the
                // hierarchy at once and does not sit beside the newly built Fight node.
                if (fight) {
                    fight.SetParent(null, false);
                    UnityEngine.Object.Destroy(fight.gameObject);
                }
                fight = Fallback(panel);
                _isFallback = true;
            }
            _root = fight.gameObject;
            _mash = fight.Find("Mash").gameObject;
            _prompt = fight.Find("Prompt").gameObject;
            _fishRect = (UnityEngine.RectTransform)fight.Find("Lane/FishIcon");
            _mashMouse = (UnityEngine.RectTransform)fight.Find("Mash/MashMouse");
            _tensionRect = (UnityEngine.RectTransform)fight.Find("Tension");
            _tensionHome = _tensionRect.anchoredPosition;
            // Splash, slots, the Bg images and the flow markers are neither checked by Validate
            // nor built by Fallback. Find yields null for absent ones, and Alpha, the splash check
            // and the flow loop all skip nulls.
            _splash = Find(fight, "Lane/FishSplash");
            _slots = new UnityEngine.UI.Image[]{Find(fight, "Lane/SlotL"), Find(fight, "Lane/SlotC"), Find(fight, "Lane/SlotR")};
            _mashMouseL = Find(fight, "Mash/MashMouse/MashMouseL");
            _mashFill = Find(fight, "Mash/MashGauge/MashFill");
            _holdBg = Find(fight, "Prompt/HoldRingBg");
            _holdRing = Find(fight, "Prompt/HoldRing");
            _mouse = Find(fight, "Prompt/Mouse");
            _mouseL = Find(fight, "Prompt/Mouse/MouseL");
            _mouseR = Find(fight, "Prompt/Mouse/MouseR");
            _arrowL = Find(fight, "Prompt/DragArrowL");
            _arrowR = Find(fight, "Prompt/DragArrowR");
            _arrowLBg = Find(fight, "Prompt/DragArrowLBg");
            _arrowRBg = Find(fight, "Prompt/DragArrowRBg");
            _flowsL = new UnityEngine.UI.Image[]{Find(fight, "Prompt/DragArrowL/Flow0"), Find(fight, "Prompt/DragArrowL/Flow1"), Find(fight, "Prompt/DragArrowL/Flow2")};
            _flowsR = new UnityEngine.UI.Image[]{Find(fight, "Prompt/DragArrowR/Flow0"), Find(fight, "Prompt/DragArrowR/Flow1"), Find(fight, "Prompt/DragArrowR/Flow2")};
            _timeBar = Find(fight, "Prompt/TimeBar");
            _tensionFill = Find(fight, "Tension/TensionFill");
            _danger = Find(fight, "Tension/TensionDanger");
            // Each segment is looked up under the previous one (Rod/Handle/Seg0, then
            // Rod/Handle/Seg0/Seg1 and so on), so the chain is nested. Missing segments stay null
            // and Rod skips them; Fallback builds no rod at all.
            string prefix = "Rod/Handle";
            for (int i = 0; i < _segments.Length; i++) {
                prefix = prefix + "/Seg" + i.ToString();
                _segments[i] = fight.Find(prefix);
            }
            // The distance rect is moved and resized in both the authored and the substitute
            // layout.
            UnityEngine.RectTransform text = (UnityEngine.RectTransform)fight.Find("DistanceText");
            text.anchoredPosition = new UnityEngine.Vector2(-332f, -24f);
            text.sizeDelta = new UnityEngine.Vector2(96f, 44f);
            _distance = MinigameUI.AddText(text, 17, UnityEngine.FontStyle.Normal);
            _mashText = MinigameUI.AddText(fight.Find("Mash/MashText"), 36, UnityEngine.FontStyle.Bold);
            _promptText = MinigameUI.AddText(fight.Find("Prompt/PromptText"), 24, UnityEngine.FontStyle.Bold);
            _tensionLabel = MinigameUI.AddText(fight.Find("Tension/TensionLabel"), 18, UnityEngine.FontStyle.Normal);
        }
        /// <summary>
        /// Returns null instead of throwing when the path is absent or has no Image; Unity's bool
        /// test also treats destroyed objects as missing.
        /// </summary>
        private static Image Find(UnityEngine.Transform root, string path) {
            UnityEngine.Transform found = root.Find(path);
            return found ? found.GetComponent<Image>() : null;
        }
        /// <summary>
        /// Returns a description of the first problem found, or null when the authored group is
        /// usable.
        /// </summary>
        private static string Validate(UnityEngine.Transform fight) {
            if (!(fight is UnityEngine.RectTransform && fight.Find("Mash") is UnityEngine.RectTransform) || !(fight.Find("Prompt") is UnityEngine.RectTransform)) return "missing Fight, Mash or Prompt rect";
            foreach (string path in ImagePaths) if (!(fight.Find(path) is UnityEngine.RectTransform) || !Find(fight, path)) return "missing image " + path;
            foreach (string path in FilledPaths) {
                Image image = Find(fight, path);
                if (!(image && image.sprite) || image.type != Image.Type.Filled) return path + " needs a sprite and Image.Type.Filled";
            }
            foreach (string path in TextPaths) {
                UnityEngine.Transform node = fight.Find(path);
                if (!(node is UnityEngine.RectTransform) || node.GetComponent<UnityEngine.UI.Graphic>()) return "missing empty rect " + path;
            }
            return null;
        }
        /// <summary>
        /// Builds a minimal hierarchy with the names and paths the constructor reads, using flat
        /// colour rects instead of sprites.
        /// </summary>
        private static UnityEngine.Transform Fallback(UnityEngine.Transform panel) {
            Anchors anchors;
            anchors.zero = UnityEngine.Vector2.zero;
            anchors.center = new UnityEngine.Vector2(0.5f, 0.5f);
            anchors.top = new UnityEngine.Vector2(0.5f, 1f);
            anchors.left = new UnityEngine.Vector2(0f, 0.5f);
            UnityEngine.Vector2 right = new UnityEngine.Vector2(1f, 0.5f);
            UnityEngine.Color yellow = UnityEngine.Color.yellow;
            UnityEngine.Color gold = new UnityEngine.Color(1f, 0.82f, 0.25f);
            UnityEngine.Color dim = new UnityEngine.Color(0f, 0f, 0f, 0.6f);
            UnityEngine.RectTransform root = MinigameUI.Node("Fight", panel, anchors.top, anchors.top, anchors.top, new UnityEngine.Vector2(0f, -34f), new UnityEngine.Vector2(760f, 260f));
            UnityEngine.Transform result = panel.Find("ResultText");
            // Taking ResultText's index pushes ResultText one sibling later, so it renders above
            // the fight widgets.
            root.SetSiblingIndex(result.GetSiblingIndex());
            UnityEngine.RectTransform lane = Paint(Node("Lane", root, 0f, -24f, 560f, 48f, ref anchors), new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0.6f));
            Paint(MinigameUI.Node("FishIcon", lane, anchors.center, anchors.center, anchors.center, anchors.zero, new UnityEngine.Vector2(56f, 32f)), UnityEngine.Color.cyan * 0.8f + UnityEngine.Color.black * 0.2f);
            Node("DistanceText", root, -330f, -24f, 110f, 28f, ref anchors);
            UnityEngine.RectTransform mash = MinigameUI.Node("Mash", root, anchors.top, anchors.top, anchors.top, new UnityEngine.Vector2(0f, -56f), new UnityEngine.Vector2(560f, 120f));
            UnityEngine.RectTransform mashMouse = Paint(Node("MashMouse", mash, 0f, -34f, 40f, 60f, ref anchors), UnityEngine.Color.white);
            // Half covers the top half of its parent over x from..from+0.5, one mouse button: from
            // 0 gives the left button, 0.5 the right.
            Half("MashMouseL", mashMouse, 0f, yellow, ref anchors);
            Fill("MashFill", Paint(Node("MashGauge", mash, 0f, -80f, 420f, 20f, ref anchors), dim), gold, ref anchors);
            Node("MashText", mash, 0f, -108f, 300f, 40f, ref anchors);
            UnityEngine.RectTransform prompt = MinigameUI.Node("Prompt", root, anchors.top, anchors.top, anchors.top, new UnityEngine.Vector2(0f, -56f), new UnityEngine.Vector2(560f, 120f));
            Paint(MinigameUI.Node("HoldRing", prompt, anchors.top, anchors.top, anchors.left, new UnityEngine.Vector2(-42f, -72f), new UnityEngine.Vector2(84f, 8f)), gold);
            UnityEngine.RectTransform mouse = Paint(Node("Mouse", prompt, 0f, -34f, 40f, 60f, ref anchors), UnityEngine.Color.white);
            Half("MouseL", mouse, 0f, yellow, ref anchors);
            Half("MouseR", mouse, 0.5f, yellow, ref anchors);
            Paint(MinigameUI.Node("DragArrowL", prompt, anchors.top, anchors.top, right, new UnityEngine.Vector2(-40f, -34f), new UnityEngine.Vector2(160f, 44f)), gold);
            Paint(MinigameUI.Node("DragArrowR", prompt, anchors.top, anchors.top, anchors.left, new UnityEngine.Vector2(40f, -34f), new UnityEngine.Vector2(160f, 44f)), gold);
            Node("PromptText", prompt, 0f, -88f, 480f, 30f, ref anchors);
            Paint(MinigameUI.Node("TimeBar", prompt, anchors.top, anchors.top, anchors.left, new UnityEngine.Vector2(-150f, -110f), new UnityEngine.Vector2(300f, 6f)), gold);
            UnityEngine.RectTransform tension = Paint(Node("Tension", root, 40f, -200f, 300f, 16f, ref anchors), dim);
            Fill("TensionFill", tension, new UnityEngine.Color(1f, 0.65f, 0.1f), ref anchors);
            Fill("TensionDanger", tension, UnityEngine.Color.red, ref anchors);
            MinigameUI.Node("TensionLabel", tension, anchors.left, anchors.left, right, new UnityEngine.Vector2(-10f, 0f), new UnityEngine.Vector2(90f, 24f));
            return root;
        }
        /// <summary>
        /// Call before each fight: clears every countdown, re-centres the fish and leaves the root
        /// hidden until Show.
        /// </summary>
        internal void Begin() {
            _time = _splashTime = _splashRepeat = 0f;
            _iconPunch = _kick = _click = _pulse = _pop = _shake = _spring = 0f;
            _tension = 0f;
            _fishX = 0.5f;
            _facing = 1f;
            _meters = -1f;
            // Forces the first Distance call to write the readout.
            _shownTenths = -1;
            // Keys and texts are cleared together, so a later SetText with an empty key correctly
            // changes nothing.
            _mashKey = _promptKey = "";
            _distance.text = _mashText.text = _promptText.text = "";
            _tensionLabel.text = L.Get("tension");
            _tensionRect.anchoredPosition = _tensionHome;
            _root.SetActive(false);
        }
        /// <summary>
        /// The mash group and the prompt group are never shown at the same time.
        /// </summary>
        internal void Show(bool visible, FishState state) {
            _root.SetActive(visible);
            _mash.SetActive(state == FishState.Mash);
            _prompt.SetActive(state != FishState.Mash);
        }
        /// <summary>
        /// Both the gauge mouse and the mash text pop and flash from these, fading out over 0.12
        /// and 0.15 seconds.
        /// </summary>
        internal void MashClick() {
            _click = ClickTime;
            _pulse = PulseTime;
        }
        internal void MoveStart() => _splashTime = Splash;
        internal void ActStart() => _pop = PopTime;
        /// <summary>
        /// The icon grows by up to 30% and the rod gains up to 0.3 extra bend, both fading out.
        /// </summary>
        internal void Success() {
            _iconPunch = Quick;
            _kick = KickTime;
        }
        /// <summary>
        /// Splash plus a 0.25 second horizontal shake of the tension bar.
        /// </summary>
        internal void Fail() {
            _splashTime = Splash;
            _shake = ShakeTime;
        }
        internal void Jumped() => _spring = Quick;
        /// <summary>
        /// Call once per frame. The countdowns are decayed first and clamped at zero, so every
        /// sub-drawer sees values between zero and their constant.
        /// </summary>
        internal void Draw(FishState state, float dt) {
            _time += dt;
            _iconPunch = UnityEngine.Mathf.Max(0f, _iconPunch - dt);
            _kick = UnityEngine.Mathf.Max(0f, _kick - dt);
            _click = UnityEngine.Mathf.Max(0f, _click - dt);
            _pulse = UnityEngine.Mathf.Max(0f, _pulse - dt);
            _pop = UnityEngine.Mathf.Max(0f, _pop - dt);
            _shake = UnityEngine.Mathf.Max(0f, _shake - dt);
            _spring = UnityEngine.Mathf.Max(0f, _spring - dt);
            Fish(state, dt);
            Distance(dt);
            if (state == FishState.Mash) Mash(); else Prompt(state);
            Tension(dt);
            Rod(state);
        }
        private void Fish(FishState state, float dt) {
            bool mash = state == FishState.Mash;
            bool stop = state == FishState.Fight && FightSession.Phase == RoundPhase.Move;
            bool active = state == FishState.Fight && FightSession.Phase == RoundPhase.Act;
            int side = FightSession.Side;
            // Maps Side -1, 0 and 1 to lane fractions 1/6, 1/2 and 5/6, the centres of three equal
            // slots; mashing always centres the fish.
            float target = mash ? 0.5f : (side * 2 + 3) / 6f;
            float before = _fishX;
            // 2.5 lane widths per second, so a move from the centre to a side slot (1/3) takes
            // about 0.13 seconds.
            _fishX = UnityEngine.Mathf.MoveTowards(_fishX, target, 2.5f * dt);
            if (_fishX != before) _facing = UnityEngine.Mathf.Sign(_fishX - before);
            float scale = 1f + 0.3f * _iconPunch / Quick;
            _fishRect.anchorMin = _fishRect.anchorMax = new UnityEngine.Vector2(_fishX, 0.5f);
            _fishRect.localScale = new UnityEngine.Vector3(_facing * scale, scale, 1f);
            // Fast, wide wobble while mashing (±12°) or in the move phase (±10°); otherwise a slow
            // ±4° sway.
            float tilt = mash ? UnityEngine.Mathf.Sin(_time * 30f) * 12f : stop ? UnityEngine.Mathf.Sin(_time * 30f) * 10f : UnityEngine.Mathf.Sin(_time * 8f) * 4f;
            _fishRect.localEulerAngles = new UnityEngine.Vector3(0f, 0f, tilt);
            // While mashing, the splash retriggers every 0.5 seconds; with a 0.4 second splash
            // this leaves a 0.1 second gap between bursts.
            if (mash && (_splashRepeat -= dt) <= 0f) {
                _splashRepeat = 0.5f;
                _splashTime = Splash;
            }
            _splashTime = UnityEngine.Mathf.Max(0f, _splashTime - dt);
            if (_splash) {
                // fade runs from 1 to 0 over the splash. Scale eases from 0.6 to 1.2 via 1-fade³
                // while alpha falls as fade²; halfway, fade 0.5 gives scale 1.125 and alpha 0.25.
                float p = 1f - _splashTime / Splash, fade = 1f - p;
                UnityEngine.RectTransform rect = _splash.rectTransform;
                rect.anchorMin = rect.anchorMax = new UnityEngine.Vector2(_fishX, 0.5f);
                rect.localScale = UnityEngine.Vector3.one * (0.6f + 0.6f * (1f - fade * fade * fade));
                Alpha(_splash, _splashTime > 0f ? fade * fade : 0f);
            }
            // Slot index side+1 lines up with Side -1..1. Only the fish's slot is lit, and only in
            // the act phase; the rest sit at 0.35.
            for (int i = 0; i < _slots.Length; i++) Alpha(_slots[i], active && i == side + 1 ? 1f : 0.35f);
        }
        private void Distance(float dt) {
            // After the first frame's snap, the readout eases toward Remaining at 4 units per
            // second.
            _meters = _meters < 0f ? FightSession.Remaining : UnityEngine.Mathf.MoveTowards(_meters, FightSession.Remaining, 4f * dt);
            int tenths = UnityEngine.Mathf.RoundToInt(_meters * 10f);
            // Text is rebuilt only when the rounded tenth changes: 12.34 and 12.31 both give 123,
            // shown as 12.3.
            if (tenths == _shownTenths) return;
            _shownTenths = tenths;
            _distance.text = string.Format(L.Get("dist"), tenths / 10f);
        }
        private void Mash() {
            // The hint key is used while FightSession.Timer is below 1.4; after that the normal
            // mash text shows.
            string key = FightSession.Timer < MashHintTime ? "mash_hint" : "mash";
            SetText(_mashText, ref _mashKey, key);
            SetFill(_mashFill, FightSession.Mash / 100f);
            // Both pop to 1.25 scale on a click and shrink back over ClickTime.
            _mashMouse.localScale = _mashText.rectTransform.localScale = UnityEngine.Vector3.one * (1f + 0.25f * _click / ClickTime);
            // The left button flashes fully on each click and otherwise throbs between 0 and 1;
            // Max keeps whichever is brighter.
            Alpha(_mashMouseL, UnityEngine.Mathf.Max(_pulse / PulseTime, 0.5f + 0.5f * UnityEngine.Mathf.Sin(_time * 12f)));
        }
        private void Prompt(FishState state) {
            bool live = state == FishState.Fight && FightSession.Phase == RoundPhase.Act;
            // Drag direction is opposite the fish's side. A fish at Side 1 asks for a drag left
            // (dir -1); a centred fish asks for a reel.
            int dir = -FightSession.Side;
            bool reel = live && dir == 0;
            bool drag = live && dir != 0;
            float progress = FightSession.Progress;
            // The whole prompt pops to 1.15 scale when an act phase starts.
            _prompt.transform.localScale = UnityEngine.Vector3.one * (1f + 0.15f * _pop / PopTime);
            float pulse = 0.6f + 0.4f * UnityEngine.Mathf.Sin(_time * 10f);
            Alpha(_mouse, live ? 1f : 0f);
            // The left mouse half signals dragging and the right half signals reeling.
            Alpha(_mouseL, drag ? pulse : 0f);
            Alpha(_mouseR, reel ? pulse : 0f);
            Arrow(_arrowL, _arrowLBg, _flowsL, drag && dir < 0, -1, progress);
            Arrow(_arrowR, _arrowRBg, _flowsR, drag && dir > 0, 1, progress);
            Alpha(_holdBg, reel ? 0.35f : 0f);
            Alpha(_holdRing, reel ? 1f : 0f);
            SetFill(_holdRing, reel ? progress : 0f);
            // Fraction of the window left. Timer 1.5 of Window 2 gives 0.25, which is at most 0.3,
            // so the bar also starts flashing.
            float time = live ? UnityEngine.Mathf.Clamp01(1f - FightSession.Timer / FightSession.Window) : 0f;
            SetFill(_timeBar, time);
            Alpha(_timeBar, !live ? 0f : time <= 0.3f ? 0.5f + 0.5f * UnityEngine.Mathf.Sin(_time * 20f) : 1f);
            // An empty key clears the prompt. Outside the act phase, only the "fight" cue can
            // appear, and only while FightSession.FirstMove holds.
            string key = "";
            if (live) {
                bool pad = ZInput.IsGamepadActive();
                if (dir > 0) key = pad ? "drag_right_pad" : "drag_right";
                else if (dir < 0) key = pad ? "drag_left_pad" : "drag_left";
                else key = pad ? "reel_pad" : "reel";
            } else if (state == FishState.Fight && FightSession.FirstMove) key = "fight";
            SetText(_promptText, ref _promptKey, key);
        }
        /// <summary>
        /// Shows or hides one drag arrow, with its fill following progress, and runs its flow
        /// markers along it.
        /// </summary>
        private void Arrow(UnityEngine.UI.Image arrow, UnityEngine.UI.Image back, UnityEngine.UI.Image[] flows, bool on, int dir, float progress) {
            Alpha(back, on ? 0.35f : 0f);
            Alpha(arrow, on ? 1f : 0f);
            SetFill(arrow, on ? progress : 0f);
            for (int i = 0; i < flows.Length; i++) {
                UnityEngine.UI.Image flow = flows[i];
                if (!flow) continue;
                // Three markers, offset by a third, each cycle twice a second. t from 0 to 1 runs
                // left to right for the right arrow and right to left for the left one, and
                // sin(πt) fades each marker at the ends, peaking at 0.9 midway.
                float t = UnityEngine.Mathf.Repeat(_time * 2f + i / 3f, 1f);
                UnityEngine.RectTransform rect = flow.rectTransform;
                rect.anchorMin = rect.anchorMax = new UnityEngine.Vector2(dir > 0 ? t : 1f - t, 0.5f);
                // Negative x scale mirrors the marker for the left arrow.
                rect.localScale = new UnityEngine.Vector3(dir, 1f, 1f);
                Alpha(flow, on ? 0.9f * UnityEngine.Mathf.Sin(FlowArc * t) : 0f);
            }
        }
        private void Tension(float dt) {
            // The shown tension chases the real value at one full bar per 0.2 seconds, smoothing
            // jumps.
            _tension = UnityEngine.Mathf.MoveTowards(_tension, FightSession.Tension / 100f, dt / 0.2f);
            SetFill(_tensionFill, _tension);
            // The danger layer shares the same fill but is visible, flashing, only at or above
            // TensionWarn.
            SetFill(_danger, _tension);
            Alpha(_danger, FightSession.Tension >= FightSession.TensionWarn ? 0.55f + 0.45f * UnityEngine.Mathf.Sin(_time * 12f) : 0f);
            // The shake is a sine at 80 rad/s with amplitude 6 scaled by the shake left, so it
            // decays to zero and the bar settles back at home.
            _tensionRect.anchoredPosition = _tensionHome + new UnityEngine.Vector2(UnityEngine.Mathf.Sin(_shake * 80f) * 6f * (_shake / ShakeTime), 0f);
        }
        private void Rod(FishState state) {
            float tension = FightSession.Tension;
            float bend;
            // A centred fish bends the rod as if toward side 1.
            float side = FightSession.Side == 0 ? 1f : FightSession.Side;
            if (state == FishState.Mash) {
                // Mashing bends the rod between 0.3 and 0.7 with the gauge, always toward the same
                // side.
                bend = 0.3f + 0.4f * FightSession.Mash / 100f;
                side = 1f;
            } else if (FightSession.Jumped) bend = _spring / Quick;
            else if (state == FishState.Finish) bend = 1f;
            else bend = 0.2f + 0.5f * tension / 100f + 0.3f * FightSession.Progress + 0.3f * _kick / KickTime;
            // In the fight branch, bend adds up tension, progress and the success kick. Tension
            // 50, progress 0.5 and no kick give 0.2+0.25+0.15 = 0.6, so Seg0 turns -side·4.8°.
            for (int i = 0; i < _segments.Length; i++) {
                if (!_segments[i]) continue;
                float angle = -side * bend * SegmentBend[i];
                // At tension 80 or more, the base segment trembles ±1.5°, which carries through
                // the nested segments.
                if (i == 0 && tension >= 80f) angle += UnityEngine.Mathf.Sin(_time * 45f) * 1.5f;
                _segments[i].localEulerAngles = new UnityEngine.Vector3(0f, 0f, angle);
            }
        }
        /// <summary>
        /// Avoids fetching the localised string every frame; an empty key gives blank text without
        /// calling L.Get.
        /// </summary>
        private static void SetText(UnityEngine.UI.Text text, ref string shownKey, string key) {
            if (key == shownKey) return;
            shownKey = key;
            text.text = key.Length == 0 ? "" : L.Get(key);
        }
        /// <summary>
        /// In fallback mode the fill node is scaled on x instead; Fill gives the bar fills a
        /// left-middle pivot, so they shrink toward their left edge.
        /// </summary>
        private void SetFill(UnityEngine.UI.Image image, float value) {
            if (_isFallback) image.rectTransform.localScale = new UnityEngine.Vector3(value, 1f, 1f);
            else image.fillAmount = value;
        }
        /// <summary>
        /// Tolerates null, so optional images absent from a layout are ignored.
        /// </summary>
        private static void Alpha(UnityEngine.UI.Image image, float alpha) {
            if (image) MinigameUI.SetAlpha(image, alpha);
        }
        private static UnityEngine.RectTransform Node(string name, UnityEngine.Transform parent, float x, float y, float w, float h, ref Anchors anchors) => MinigameUI.Node(name, parent, anchors.top, anchors.top, anchors.center, new UnityEngine.Vector2(x, y), new UnityEngine.Vector2(w, h));
        internal static UnityEngine.RectTransform Paint(UnityEngine.RectTransform rect, UnityEngine.Color color) {
            MinigameUI.Paint(rect, color);
            return rect;
        }
        /// <summary>
        /// Stretches a child over the parent and pivots it at the left middle, which lets the
        /// fallback SetFill shrink it toward the left.
        /// </summary>
        private static void Fill(string name, UnityEngine.Transform parent, UnityEngine.Color color, ref Anchors anchors) {
            UnityEngine.RectTransform rect = MinigameUI.Stretch(name, parent, anchors.zero);
            rect.pivot = anchors.left;
            MinigameUI.Paint(rect, color);
        }
        private static void Half(string name, UnityEngine.Transform parent, float from, UnityEngine.Color color, ref Anchors anchors) => Paint(MinigameUI.Node(name, parent, new UnityEngine.Vector2(from, 0.5f), new UnityEngine.Vector2(from + 0.5f, 1f), anchors.center, anchors.zero, anchors.zero), color);
    }
}
