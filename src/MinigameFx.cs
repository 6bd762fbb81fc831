/*
 * Animates the fishing minigame panel each frame from values read off FishingSession, keeping only
 * timers of its own. The constructor looks up child RectTransforms and Images by path under root
 * and registers every Image it finds. Begin zeroes the timers, and Full and Caught restart the
 * ring burst and the catch burst. Draw runs every frame: it first returns everything to neutral
 * through Clear, then animates one branch by state: bobber and pull while Active, rings for 0.65 s
 * in Mash, and the catch burst in Result when caught.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Active_Fishing;

/// 미니게임 UI의 모션. FishingSession이 전적으로 소유한 값을 읽기만 한다.
/// 여기서 잡아 두는 건 연출 전용 상태뿐이라, 한 줄을 고쳐도 게임 로직은 흔들리지 않는다.
class MinigameFx
{
    const float TrackPx = 672f;           // Bar 타원의 지름(672x56)
    const float PullDuration = FishingSession.PullMoveTime;
    const float ArriveTime = 0.3f;        // 스냅 정착 시간
    static readonly Color DirLeft = new Color(0.30f, 0.92f, 1.00f);   // 시안 = ←
    static readonly Color DirRight = new Color(1.00f, 0.70f, 0.24f);  // 앰버 = →
    static readonly float[] GhostAlpha = { 0.30f, 0.18f, 0.09f };

    readonly Transform _root;
    readonly float _scale;                     // 알파 배율(0..1) — 페이드 곱셈

    readonly RectTransform _panel, _bar, _bobber, _bracketL, _bracketR;
    readonly RectTransform _resultText, _rays, _zoneGhost;   // 없으면 null
    readonly Image _trailL, _trailR, _streak;                // 모션블러
    readonly Image _ghostBracketL, _ghostBracketR;           // 잔상 괄호
    readonly Image _impact, _splash, _ring, _ring2, _screenFlash;
    readonly Image[] _ghosts, _chevrons, _rayImages, _shards;

    /// <summary>
    /// _time advances only on Active frames and drives the chevron cycle. _arrive counts seconds
    /// since the zone reached its target, while _catchTime and _fullTime count seconds since Caught
    /// and Full.
    /// </summary>
    float _time;
    float _arrive, _catchTime, _fullTime;
    readonly System.Collections.Generic.List<Image> _all = new();
    /// <summary>
    /// Last nonzero pull direction, kept so the settle after arrival still knows which bracket
    /// leads on frames where PullDir reads 0.
    /// </summary>
    int _pullDir;
    bool _arrived;
    readonly Vector2 _barHome;                 // 당김 흔들림이 돌아올 바의 제자리

    internal MinigameFx(Transform root, float alphaScale)
    {
        _root = root;
        _scale = alphaScale;
        _panel = (RectTransform)root;
        _bar = Rect("Bar");
        _barHome = _bar.anchoredPosition;
        _bobber = Rect("Bar/Track/Bobber");
        _bracketL = Rect("Bar/Track/Zone/BracketL");
        _bracketR = Rect("Bar/Track/Zone/BracketR");
        _resultText = Rect("ResultText");
        _rays = Rect("CatchBack/Rays");
        _zoneGhost = Rect("Bar/Track/ZoneGhost");
        _trailL = Optional("Bar/Track/TrailL");
        _trailR = Optional("Bar/Track/TrailR");
        _streak = Optional("Bar/Track/ZoneStreak");
        _ghostBracketL = Optional("Bar/Track/ZoneGhost/GhostBracketL");
        _ghostBracketR = Optional("Bar/Track/ZoneGhost/GhostBracketR");
        _impact = Optional("Bar/Track/ZoneImpact");
        _splash = Optional("Bar/Track/Splash");
        _ring = Optional("CatchBack/Ring");
        _ring2 = Optional("CatchBack/Ring2");
        _screenFlash = Optional("CatchFront/ScreenFlash");
        _ghosts = Pool("Bar/Track/Ghost", 3);
        _chevrons = Pool("Bar/Track/PullChevron", 3);
        _rayImages = Pool("CatchBack/Rays/Ray", 12);
        _shards = Pool("CatchFront/Shard", 16);
    }

    internal void Begin() { _time = _arrive = _catchTime = 0f; _pullDir = 0; _arrived = false; Clear(); }
    internal void Full() => _fullTime = 0f;
    internal void Caught() { _catchTime = 0f; var gc = GameCamera.instance; if (gc) gc.AddShake(gc.transform.position, 10f, 1.3f, false); }

    /// 모든 연출을 중립(알파 0)으로. 끊어진 줄에서도 잔상이 남지 않는다.
    internal void Clear()
    {
        foreach (var image in _all) Alpha(image, 0f);
        _bobber.localScale = _bracketL.localScale = _bracketR.localScale = _resultText.localScale = Vector3.one;
        _bobber.localEulerAngles = Vector3.zero;
        _bracketL.anchoredPosition = _bracketR.anchoredPosition = Vector2.zero;
        _bar.anchoredPosition = _barHome;
    }

    internal void Draw(FishState state, bool caught, float dt)
    {
        // Clearing first means each effect sets only what it shows this frame. Nothing from an
        // earlier frame or state leaks through, and the bar nudge added in Pull cannot accumulate.
        Clear();
        if (state == FishState.Active)
        {
            _time += dt; Bobber(); Pull(dt);
        }
        else if (state == FishState.Mash && _fullTime < 0.65f)
        {
            Ring(_ring, _fullTime, 1f); Ring(_ring2, _fullTime - 0.15f, 0.8f);   // 번쩍임과 동시에 터진다
            _fullTime += dt;
        }
        else if (state == FishState.Result && caught) { Catch(_catchTime); _catchTime += dt; }
    }

    // 찌 — 스킨이 실제로 그리는 낚싯바늘을 씰룩인다. 주기는 어패류 이동 주기에 맞추고,
    // 몸에서 먼 찌일수록 내밀고, 방향을 틀 때만 경첩에서 꺾인다.
    void Bobber()
    {
        float legs = FishingSession.Legs, legTime = FishingSession.LegTime, u = FishingSession.BobberX;
        int dir = legs % 2f < 1 ? 1 : -1;
        // flip is 1 between 5% and 95% of the track and falls linearly to 0 at either end, so
        // stretch, tilt, trail and ghosts fade out there. For example, u = 0.02 gives 0.4.
        float flip = Mathf.Clamp01(Mathf.Min(u, 1f - u) / 0.05f);
        float legP = legs - Mathf.Floor(legs), t = legP * legTime;
        bool turning = legs >= 1f;
        var scale = new Vector3(1f + 0.12f * flip, 1f - 0.05f * flip, 1f);
        // For 0.18 s after each bounce (never in the first leg), the bobber squashes with a
        // quadratic falloff. At t = 0, x shrinks to 72% and y grows to 114%; at t = 0.09, a = 0.25
        // gives about 93% and 103.5%.
        if (turning && t < 0.18f)
        {
            float a = 1f - t / 0.18f; a *= a;
            scale.x *= 1f - 0.28f * a; scale.y *= 1f + 0.14f * a;
        }
        var tilt = new Vector3(0f, 0f, -dir * 12f * flip);
        _bobber.localEulerAngles = tilt; _bobber.localScale = scale;

        var trail = dir > 0 ? _trailR : _trailL;
        if (trail)
        {
            var r = (RectTransform)trail.transform;
            AnchorX(r, u); r.anchoredPosition = new Vector2(dir * 6f, 0f);
            // Trail length grows with speed: legTime 1 gives 672 × 0.16 = 107.5 px, while legTime
            // 0.5 would give 215 and clamps to 150.
            r.sizeDelta = new Vector2(Mathf.Clamp(TrackPx * 0.16f / legTime, 60f, 150f) * flip, 40f);
            Alpha(trail, 0.55f * flip);
        }
        for (int i = 0; i < _ghosts.Length; i++)
        {
            var image = _ghosts[i]; if (!image) continue;
            // Each ghost trails the bobber by 0.035 s per index, turned into legs by dividing by
            // legTime and clamped at 0. It takes the colour of the direction it was moving at that
            // lagged moment.
            float g = Mathf.Max(0f, legs - 0.035f * (i + 1) / legTime);
            var r = (RectTransform)image.transform;
            AnchorX(r, Mathf.PingPong(g, 1f));
            r.localEulerAngles = tilt; r.localScale = scale;
            image.color = g % 2f < 1f ? DirRight : DirLeft;
            Alpha(image, GhostAlpha[i] * flip);
        }
        if (_splash && turning && t < 0.32f)
        {
            // In odd legs the bobber has just bounced off the right end, so the splash sits at x =
            // 1 and is mirrored; in even legs it sits at x = 0.
            int side = dir < 0 ? 1 : 0;      // 이동 방향의 적도 끝
            var r = (RectTransform)_splash.transform;
            AnchorX(r, side);
            float e = 0.6f + 0.55f * OutCubic(t / 0.32f);
            r.localScale = new Vector3(side == 1 ? e : -e, e, 1f);
            float p = Mathf.Max(0f, t - 0.06f) / 0.26f;
            Alpha(_splash, 1f - p * p);
        }
    }

    // 대상 구간 — 당기는 동안 잔상과 줄무늬를 그리고, 도착한 뒤에는 괄호를 출렁이며 정착시킨다.
    void Pull(float dt)
    {
        int dir = FishingSession.PullDir;
        float pullIn = FishingSession.PullIn;
        float pullTime = FishingSession.PullTime, zoneX = FishingSession.ZoneX, zoneW = FishingSession.ZoneW;
        if (dir != 0) _pullDir = dir;
        // On the first frame past PullDuration, _arrive starts from the overshoot rather than 0,
        // so the settle keeps pace with real time even after a long frame. Later frames add dt.
        if (pullTime < PullDuration) _arrived = false;
        else if (_arrived) _arrive += dt;
        else { _arrived = true; _arrive = pullTime - PullDuration; }
        float lead = _pullDir > 0 ? zoneX + zoneW : zoneX;

        if (dir != 0 && pullIn > 0f)
        {
            // Maps pullIn 0.25→0 onto p 0→1. Chevrons reach full fade once pullIn drops below 0.15
            // (p = 0.4).
            float p = Mathf.Clamp01(1f - pullIn / FishingSession.PullWarnTime);
            Chevrons(dir, lead, p / 0.4f);
            // Peaks at pullIn 0.125: brackets shift 3 px against the pull and grow 8% taller.
            float pop = Mathf.Sin(Mathf.PI * p);
            _bracketL.anchoredPosition = _bracketR.anchoredPosition = new Vector2(-dir * 3f * pop, 0f);
            _bracketL.localScale = _bracketR.localScale = new Vector3(1f, 1f + 0.08f * pop, 1f);
        }
        else if (dir != 0 && pullTime < PullDuration)
        {
            // a rises and falls once over the move, peaking halfway, and scales the ghost, the
            // streak and the bar nudge. The chevrons fade out linearly instead.
            float p = pullTime / PullDuration, a = Mathf.Sin(Mathf.PI * p);
            Chevrons(dir, lead, 1f - p);
            if (_zoneGhost)
            {
                // The ghost lags the zone by 0.07 s and the streak by 0.14 s. Before those times
                // are reached, both hold at PullFrom because Mathf.SmoothStep clamps its input.
                float from = Lagged(pullTime - 0.07f);
                _zoneGhost.anchorMin = new Vector2(from, 0f);
                _zoneGhost.anchorMax = new Vector2(from + zoneW, 1f);
                Alpha(_ghostBracketL, 0.45f * a); Alpha(_ghostBracketR, 0.45f * a);
            }
            if (_streak)
            {
                float from = Lagged(pullTime - 0.14f);
                var r = (RectTransform)_streak.transform;
                // Moving right, the streak spans from the lagged left edge to 60% across the zone.
                // Moving left, it runs from 40% across to the lagged right edge, and an x-scale of
                // dir mirrors its image.
                r.anchorMin = new Vector2(dir > 0 ? from : zoneX + zoneW * 0.4f, 0f);
                r.anchorMax = new Vector2(dir > 0 ? zoneX + zoneW * 0.6f : from + zoneW, 1f);
                r.offsetMin = r.offsetMax = Vector2.zero; r.localScale = new Vector3(dir, 1f, 1f);
                Alpha(_streak, 0.75f * a);
            }
            // Nudges the bar up to 6 px toward the pull; Clear puts it back at _barHome before the
            // next frame.
            _bar.anchoredPosition += new Vector2(dir * 6f * a, 0f);
        }

        if (!_arrived || _arrive >= ArriveTime) return;
        // settle is a damped cosine starting at 1, swelling the leading bracket up to 135% wide
        // and the trailing one up to 112%. At q = 0.5 it is about -0.075, a slight undershoot.
        float q = _arrive / ArriveTime, settle = Mathf.Exp(-5f * q) * Mathf.Cos(18f * q);
        (_pullDir > 0 ? _bracketR : _bracketL).localScale = new Vector3(1f + 0.35f * settle, 1f + 0.2f * settle, 1f);
        (_pullDir > 0 ? _bracketL : _bracketR).localScale = new Vector3(1f + 0.12f * settle, 1f + 0.07f * settle, 1f);
        if (_impact)
        {
            var r = (RectTransform)_impact.transform;
            AnchorX(r, lead);
            float e = 0.7f + 0.6f * OutCubic(q);
            r.localScale = new Vector3(_pullDir * e, e, 1f);
            Alpha(_impact, (1f - q) * (1f - q));
        }
    }

    // 주어진 시점에 구간이 있을 위치(PullFrom → PullTo 사이를 부드럽게 보간).
    static float Lagged(float pullTime)
        => Mathf.Lerp(FishingSession.PullFrom, FishingSession.PullTo, Mathf.SmoothStep(0f, 1f, pullTime / PullDuration));

    void Chevrons(int dir, float lead, float fade)
    {
        for (int i = 0; i < _chevrons.Length; i++)
        {
            var image = _chevrons[i]; if (!image) continue;
            // The three chevrons are offset by a third of a cycle and each loops every 0.4 s. Each
            // slides 16 to 56 px outward from the lead edge and fades in and out along a sine.
            float p = Mathf.Repeat(_time * 2.5f + i / 3f, 1f);
            var r = (RectTransform)image.transform;
            AnchorX(r, lead);
            r.anchoredPosition = new Vector2(dir * (16f + 40f * p), 0f);
            r.localScale = new Vector3(dir, 1f, 1f);
            Alpha(image, 0.9f * Mathf.Sin(Mathf.PI * p) * Mathf.Clamp01(fade));
        }
    }

    void Catch(float t)
    {
        if (_rays)
        {
            _rays.localEulerAngles = new Vector3(0f, 0f, -25f * t);
            // Rays overshoot to full size by 0.3 s through OutBack, then keep growing by 0.15 per
            // second while turning 25° per second.
            float throb = 0.4f + 0.6f * OutBack(t / ArriveTime) + 0.15f * t;
            _rays.localScale = new Vector3(throb, throb, 1f);
        }
        // The shared alpha fades in over 0.08 s and out between 0.7 and 1.4 s. Each ray's
        // brightness is a fixed 55–100% taken from Hash.
        float alpha = Mathf.Clamp01(t / 0.08f) * (1f - Mathf.SmoothStep(0f, 1f, (t - 0.7f) / 0.7f));
        for (int i = 0; i < _rayImages.Length; i++) Alpha(_rayImages[i], (0.55f + 0.45f * Hash(i, 2)) * alpha);
        Ring(_ring, t, 1f); Ring(_ring2, t - 0.15f, 0.8f);
        Alpha(_screenFlash, t < 0.05f ? 0.45f * t / 0.05f : 0.45f * Mathf.Exp(-(t - 0.05f) / 0.12f));
        for (int i = 0; i < _shards.Length; i++)
        {
            var image = _shards[i]; if (!image) continue;
            // Shards launch in four waves 0.03 s apart and live 0.8 to 1.25 s. Outside that window
            // they keep the zero alpha from Clear.
            float age = t - 0.03f * (i % 4), life = 0.8f + 0.45f * Hash(i, 10);
            if (age < 0f || age > life) continue;
            float x = (Hash(i, 5) - 0.5f) * 600f, z = (Hash(i, 6) - 0.5f) * 30f;
            float vx = 0.9f * x + (Hash(i, 7) - 0.5f) * 300f, vy = 260f + 300f * Hash(i, 8);
            var r = (RectTransform)image.transform;
            // Each shard starts within ±300 px horizontally with an upward speed of 260–560 px/s.
            // The -650·age² term is a downward acceleration of 1300 px/s².
            r.anchoredPosition = new Vector2(x + vx * age, z + vy * age - 650f * age * age);
            r.localEulerAngles = new Vector3(0f, 0f, (Hash(i, 9) - 0.5f) * 1440f * age);
            r.localScale = Vector3.one * (1f + 0.9f * Hash(i, 11));
            Alpha(image, (1f - age * age / (life * life)) * (0.75f + 0.25f * Mathf.Sin(40f * age + i)));
        }
        _panel.localScale = Vector3.one * (1f + 0.12f * Mathf.Exp(-7f * t) * Mathf.Cos(15f * t));
        // Result text starts at 1.9× and lands at 1× by 0.3 s, dipping to about 0.91 on the way
        // because OutBack peaks near 1.1.
        _resultText.localScale = Vector3.one * (1.9f - 0.9f * OutBack(t / ArriveTime));
    }

    void Ring(Image ring, float t, float size)
    {
        if (!ring || t < 0f) return;
        // Grows from 0.25 to 2.85 times size over 0.65 s while fading as 1 - p^1.5. A negative t
        // keeps it hidden, which gives Ring2 its 0.15 s delay.
        float p = Mathf.Clamp01(t / 0.65f);
        ((RectTransform)ring.transform).localScale = Vector3.one * ((0.25f + 2.6f * OutCubic(p)) * size);
        Alpha(ring, 1f - Mathf.Pow(p, 1.5f));
    }

    RectTransform Rect(string path) => _root.Find(path) as RectTransform;
    Image Optional(string path)
    {
        var t = _root.Find(path); var i = t ? t.GetComponent<Image>() : null;
        if (i) _all.Add(i); return i;
    }
    Image[] Pool(string prefix, int count)
    {
        var pool = new Image[count];
        for (int i = 0; i < count; i++) pool[i] = Optional(prefix + i);
        return pool;
    }
    void Alpha(Image image, float alpha)
    {
        if (!image) return;
        // Every alpha is clamped to 0..1 and then scaled by _scale, so the panel-wide fade applies
        // to all effects.
        var c = image.color; c.a = Mathf.Clamp01(alpha) * _scale; image.color = c;
    }

    // anchor를 직접 쓰는 모든 이펙트는 세로 중앙에 고정된 채 가로로만 옮겨진다(offset 불변).
    static void AnchorX(RectTransform rect, float x)
        => rect.anchorMax = rect.anchorMin = new Vector2(x, 0.5f);

    static float OutCubic(float x) { float u = 1f - Mathf.Clamp01(x); return 1f - u * u * u; }
    static float OutBack(float x) { float u = Mathf.Clamp01(x) - 1f; return 1f + 2.70158f * u * u * u + 1.70158f * u * u; }
    /// <summary>
    /// Returns a deterministic fraction in [0, 1) for each (i, k), so each shard and ray keeps the
    /// same traits every frame without stored state.
    /// </summary>
    static float Hash(int i, int k) { float h = Mathf.Sin(i * 127.1f + k * 311.7f) * 43758.5453f; return h - Mathf.Floor(h); }
}
