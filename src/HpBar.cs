using UnityEngine;
using UnityEngine.UI;

namespace Active_Fishing
{
    // The fish's HP under the fight: a creamy trail behind a red bar, with a
    // flash and a shake on a hit. Its place comes from the panel prefab; an
    // asset that fails the check is replaced by a bar built in code.
    internal class HpBar
    {
        private const float TrailDelay = 0.35f;              // hesitates before catching up
        private const float HitTime = 0.25f;                 // length of the hit's shake and flash

        private readonly GameObject _root;
        private readonly RectTransform _rect;
        private readonly Image _fill;
        private readonly Image _trail;
        private readonly Image _flash;
        private readonly Text _text;
        private readonly Vector2 _home;

        private float _shown;                                // bar value, 0..1
        private float _trailShown;
        private float _wait;                                 // counts down, restarts on a hit
        private float _hit;                                 // counts down, drives the shake
        private int _shownHp;

        internal HpBar(Transform panel)
        {
            Transform hp = panel.Find("Hp");
            if (!Valid(hp))
            {
                Plugin.Log.LogWarning("[ActiveFishing] fish HP bar missing or invalid in the UI, using fallback");
                if (hp)
                {
                    // Destroy is deferred, so the old bar is detached first to stop
                    // panel.Find("Hp") finding it.
                    hp.SetParent(null, false);
                    Object.Destroy(hp.gameObject);
                }
                hp = Fallback(panel);
            }
            _root = hp.gameObject;
            _rect = (RectTransform)hp;
            // Rest position the shake offsets from.
            _home = _rect.anchoredPosition;
            _fill = Find(hp, "HpFill");
            _trail = Find(hp, "HpTrail");
            _flash = Find(hp, "HpFlash");
            _text = MinigameUI.AddText(hp.Find("HpText"), 18, FontStyle.Bold);
            // The bar never takes clicks meant for the minigame.
            foreach (Graphic g in _root.GetComponentsInChildren<Graphic>(true))
                g.raycastTarget = false;
            Begin();
        }

        private static Image Find(Transform root, string path)
        {
            Transform t = root.Find(path);
            return t ? t.GetComponent<Image>() : null;
        }

        private static bool Valid(Transform hp)
        {
            if (!(hp is RectTransform))
                return false;
            // The asset needs a filled HpFill image with a sprite and an HpText
            // rect that carries no graphic of its own.
            Image fill = Find(hp, "HpFill");
            Transform text = hp.Find("HpText");
            // SetFill needs a filled sprite, and AddText needs an empty rect for its own Text.
            return fill && fill.sprite && fill.type == Image.Type.Filled
                && text is RectTransform && !text.GetComponent<Graphic>();
        }

        // Bar built in code when the asset's bar is unusable.
        private static Transform Fallback(Transform panel)
        {
            Vector2 top = new Vector2(0.5f, 1f);
            RectTransform r = MinigameUI.Node("Hp", panel, top, top, new Vector2(0.5f, 0.5f),
                new Vector2(0f, 24f), new Vector2(560f, 22f));
            // Put before ResultText so the result draws over the bar.
            r.SetSiblingIndex(panel.Find("ResultText").GetSiblingIndex());   // anchored siblings draw in list order
            MinigameUI.Paint(r, new Color(0f, 0f, 0f, 0.65f));
            MinigameUI.Paint(MinigameUI.Stretch("HpTrail", r, Vector2.zero), new Color(1f, 0.85f, 0.55f));
            MinigameUI.Paint(MinigameUI.Stretch("HpFill", r, Vector2.zero), new Color(0.78f, 0.12f, 0.1f));
            MinigameUI.Stretch("HpText", r, Vector2.zero);
            return r;
        }

        // Full each fight, regardless of where HP stopped last time.
        internal void Begin()
        {
            _trailShown = _shown = 1f;
            _wait = _hit = 0f;
            // -1 forces the text to be written on the first Draw.
            _shownHp = -1;
            _rect.anchoredPosition = _home;
            // Hidden until Show is called.
            _root.SetActive(false);
        }

        internal void Show(bool visible) { _root.SetActive(visible); }

        internal void Draw(float dt)
        {
            float target = Mathf.Clamp01(FightSession.HpRatio);
            // Only a drop counts as a hit. A rise in HP neither shakes nor delays the trail.
            if (target < _shown - 0.001f)
            {
                _hit = HitTime;
                _wait = TrailDelay;
            }
            _shown = target;

            _wait -= dt;
            if (_trailShown < _shown)
                _trailShown = _shown;                        // the trail never sits below the bar
            else if (_wait <= 0f)
                _trailShown = Mathf.MoveTowards(_trailShown, _shown, 0.6f * dt);
            _hit = Mathf.Max(0f, _hit - dt);

            // Straight to the next value, no easing on the main bar.
            SetFill(_fill, _shown);
            SetFill(_trail, _trailShown);

            // Red flash and a brief sideways shake on the drop.
            float amt = _hit / HitTime;
            if (_flash)
            {
                Color c = _flash.color;
                // Alpha starts at 0.8 and fades quadratically to 0 over HitTime.
                c.a = 0.8f * amt * amt;
                _flash.color = c;
            }
            // The shake amplitude decays from 4 px to 0 with the hit timer.
            _rect.anchoredPosition = _home + new Vector2(Mathf.Sin(_hit * 90f) * 4f * amt, 0f);

            // Ceiling over floor, to the point shown.
            int hp = Mathf.CeilToInt(FightSession.MaxHp * target - 0.001f);
            if (hp == _shownHp)
                return;
            _shownHp = hp;
            _text.text = string.Format(L.Get("hp"), hp, FightSession.MaxHp);
        }

        // The asset fills by a filled image, the fallback by stretching its bar.
        private static void SetFill(Image image, float value)
        {
            if (!image)
                return;
            // An image without a sprite cannot fill, so its right anchor is moved instead.
            if (image.type == Image.Type.Filled && image.sprite)
                image.fillAmount = value;
            else
                image.rectTransform.anchorMax = new Vector2(value, 1f);
        }
    }
}
