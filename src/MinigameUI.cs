/*
 * Builds the fishing minigame's panel once, on the first call to Get, and redraws it every frame
 * from the static FishingSession. Get creates a full-screen holder and adds this component, whose
 * Awake lays out the name, timing bar, labels, HP bar, fight stage and effects, then hides the
 * panel. Each Update advances the session and the audio, picks which parts to show from the
 * session's state, and copies its zone, bobber and gauge values into anchors and text. Calls such
 * as Begin, Hit, Caught and Escaped only set texts, flags and the flash timer, which later Updates
 * show and count down. LateUpdate then runs FightPose once the animator has posed the player.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Active_Fishing
{
    // The minigame's panel, built in code under the game's HUD, and the frame driver: each frame
    // runs the session and its sounds, then draws the state. The HUD takes the panel with it when
    // it goes, which ends a running session.
    internal class MinigameUI : MonoBehaviour
    {
        private const float FlashTime = 0.6f;                // how long hit, miss and banners stay
        private static readonly Vector2 Top = new Vector2(0.5f, 1f);
        private static readonly Vector2 Middle = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The one panel. Unity's null check is false for a destroyed object, so Get builds a new
        /// panel after the HUD is gone.
        /// </summary>
        private static MinigameUI _instance;

        private RectTransform _panel;
        private RectTransform _bar;
        private RectTransform _zone;
        private RectTransform _bobber;
        private Text _name;
        private Text _hint;
        private Text _gauge;
        private Text _flash;
        private Text _result;
        private HpBar _hp;
        private MinigameFx _fx;
        private float _flashTime;
        private bool _caught;

        internal FightUI Fight { get; private set; }

        internal static MinigameUI Get()
        {
            if (!_instance)
                _instance = Stretch("ActiveFishing", Hud.instance.transform, Vector2.zero).gameObject.AddComponent<MinigameUI>();
            return _instance;
        }

        private void Awake()
        {
            FishingAudio.Attach(gameObject);
            // Centred on the screen, 160 px below the middle, 760 by 300 px.
            _panel = Node("Panel", transform, Middle, Middle, Middle, new Vector2(0f, -160f), new Vector2(760f, 300f));
            _name = Label("NameText", _panel, Top, new Vector2(0f, -20f), 24);
            _bar = Node("Bar", _panel, Top, Top, Middle, new Vector2(0f, -80f), new Vector2(672f, 56f));
            Paint(_bar, new Color(0f, 0f, 0f, 0.6f));
            // Inset 16 px on the left and right and 8 px at the top and bottom. The zone and
            // bobber are anchored inside this track, so session values from 0 to 1 span its width.
            RectTransform track = Stretch("Track", _bar, new Vector2(16f, 8f));
            _zone = Stretch("Zone", track, Vector2.zero);
            Paint(_zone, new Color(0.3f, 0.9f, 0.4f, 0.5f));
            // Each bracket is anchored to one edge of the zone, so it moves with that edge as the
            // zone's anchors change.
            Paint(Node("BracketL", _zone, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), Middle, Vector2.zero, new Vector2(8f, 48f)), Color.white);
            Paint(Node("BracketR", _zone, new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), Middle, Vector2.zero, new Vector2(8f, 48f)), Color.white);
            _bobber = Node("Bobber", track, Middle, Middle, Middle, Vector2.zero, new Vector2(14f, 40f));
            Paint(_bobber, new Color(1f, 0.35f, 0.2f));
            Vector2 bottom = new Vector2(0.5f, 0f);
            _gauge = Label("GaugeText", _bar, bottom, new Vector2(0f, -20f), 20);
            _hint = Label("HintText", _bar, bottom, new Vector2(0f, -48f), 18);
            _flash = Label("FlashText", _panel, Top, new Vector2(0f, -190f), 30);
            // Created before the HP bar and the fight stage, which put themselves behind it.
            _result = Label("ResultText", _panel, Middle, Vector2.zero, 36);
            _hp = new HpBar(_panel);
            Fight = new FightUI(_panel);
            _fx = new MinigameFx(_panel, 1f);
            // Hidden until a session leaves Idle.
            _panel.gameObject.SetActive(false);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // The session advances before anything is drawn, so the panel shows this frame's
            // state.
            FishingSession.Update(dt);
            FishingAudio.Tick();
            FishState state = FishingSession.State;
            _panel.gameObject.SetActive(state != FishState.Idle);
            // A pause keeps the panel as it stood.
            if (state == FishState.Idle || state == FishState.Paused)
                return;
            // Intro and Active show the timing bar. Mash, Fight and Finish show the HP bar and the
            // fight stage. Result shows only the result text.
            bool timing = state == FishState.Intro || state == FishState.Active;
            bool fight = state == FishState.Mash || state == FishState.Fight || state == FishState.Finish;
            _bar.gameObject.SetActive(timing);
            _result.gameObject.SetActive(state == FishState.Result);
            _hp.Show(fight);
            Fight.Show(fight, state);
            if (timing)
            {
                // For example, ZoneX 0.3 and ZoneW 0.2 stretch the zone over 0.3 to 0.5 of the
                // track.
                _zone.anchorMin = new Vector2(FishingSession.ZoneX, 0f);
                _zone.anchorMax = new Vector2(FishingSession.ZoneX + FishingSession.ZoneW, 1f);
                _bobber.anchorMin = _bobber.anchorMax = new Vector2(FishingSession.BobberX, 0.5f);
                // The localized format gets the gauge rounded to a whole number, the misses so far
                // and the allowed maximum.
                _gauge.text = string.Format(L.Get("gauge"), Mathf.RoundToInt(FishingSession.Gauge), FishingSession.Misses, Plugin.MaxMisses.Value);
            }
            else if (fight)
            {
                _hp.Draw(dt);
                Fight.Draw(state, dt);
            }
            // Counts down in every drawn state, so a flash set by Flash lasts 0.6 s of unpaused
            // play.
            _flashTime -= dt;
            _flash.gameObject.SetActive(_flashTime > 0f);
            _fx.Draw(state, _caught, dt);
        }

        // After the animator has posed the player.
        private void LateUpdate()
        {
            FightPose.LateTick();
        }

        /// <summary>
        /// Resets what a previous session left behind: the result text, the caught flag, any
        /// running flash and the sub-parts.
        /// </summary>
        internal void Begin(string fishName)
        {
            _name.text = fishName;
            _hint.text = L.Get("hint");
            _result.text = "";
            _caught = false;
            _flashTime = 0f;
            _hp.Begin();
            Fight.Begin();
            _fx.Begin();
        }

        internal void Hooked() { Flash("hooked"); }
        internal void Hit() { Flash("hit"); }
        internal void Miss() { Flash("miss"); }

        internal void Full()
        {
            Flash("full");
            _fx.Full();
        }

        internal void RoundResult(bool won, string key)
        {
            Flash(key);
            if (won)
                Fight.Success();
            else
                Fight.Fail();
        }

        internal void Caught(string text)
        {
            // Two lines: the localized caught word, then the given text.
            _result.text = L.Get("caught") + "\n" + text;
            _caught = true;
            _fx.Caught();
        }

        internal void Escaped(string key)
        {
            _result.text = L.Get(key);
            _caught = false;
        }

        private void Flash(string key)
        {
            _flash.text = L.Get(key);
            _flashTime = FlashTime;
        }

        private static Text Label(string name, Transform parent, Vector2 anchor, Vector2 position, int size)
        {
            // The one anchor serves as both corners, so the label is a fixed 640 px wide and its
            // font size plus 12 px tall.
            return AddText(Node(name, parent, anchor, anchor, Middle, position, new Vector2(640f, size + 12f)), size, FontStyle.Bold);
        }

        internal static RectTransform Node(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 pivot, Vector2 position, Vector2 size)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // With false, the node keeps the local values set below instead of holding its world
            // position under the new parent.
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        // Fills its parent, less the inset on each side.
        internal static RectTransform Stretch(string name, Transform parent, Vector2 inset)
        {
            // Anchors span the whole parent and sizeDelta is minus twice the inset. An inset of
            // (16, 8) gives (-32, -16): 16 px off each side and 8 px off the top and bottom.
            return Node(name, parent, Vector2.zero, Vector2.one, Middle, Vector2.zero, inset * -2f);
        }

        internal static void Paint(RectTransform rect, Color color)
        {
            rect.gameObject.AddComponent<Image>().color = color;
        }

        internal static Text AddText(Transform node, int size, FontStyle style)
        {
            Text text = node.gameObject.AddComponent<Text>();
            text.fontSize = size;
            text.fontStyle = style;
            return text;
        }

        internal static void SetAlpha(Graphic graphic, float alpha)
        {
            // Color is a struct, so it is read, changed and written back. Only the alpha changes.
            Color c = graphic.color;
            c.a = alpha;
            graphic.color = c;
        }
    }
}
