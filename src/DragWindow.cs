using UnityEngine;

namespace Active_Fishing
{
    // Accumulates mouse movement into samples of at least 50 ms. A sample counts as a
    // side when its horizontal travel is at least 120 px per second and not smaller
    // than its vertical travel.
    // 마우스 이동을 최소 50ms 단위로 모음. 가로 이동이 초당 120px 이상이고 세로 이동보다 작지 않으면 방향으로 인정함.
    internal struct DragWindow
    {
        const float Span = 0.05F;
        const float Speed = 120F;

        float _x;
        float _y;
        float _time;

        internal bool Add(float dt, Vector2 delta, out int side, out float time, out float pixels)
        {
            _x += delta.x;
            _y += delta.y;
            time = _time += dt;
            pixels = Mathf.Abs(_x);
            side = 0;
            // Under 50 ms nothing is judged, and the movement keeps adding up.
            if (_time < Span) return false;
            // Over 0.05 s a sample needs 6 px sideways, so 8 px right with 3 px vertical counts as
            // 1.
            if (pixels >= Speed * _time && pixels >= Mathf.Abs(_y)) side = _x > 0F ? 1 : -1;
            // Resets after every completed sample, with or without a side.
            this = new DragWindow();
            return true;
        }
    }
}
