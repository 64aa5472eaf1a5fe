// Stand-in for the TurboSlicer asset's touch slicer as the game extended it: a swipe slashes, and what it crosses near the runner is cut in two.
using UnityEngine;

namespace NobleMuffins.TurboSlicer.Examples.TouchSlicer
{
    /// <summary>
    /// A swipe on the screen raises MainLoop.OnSlash. Each enemy or obstacle (Debriable) that the swipe
    /// crosses on the game camera, ahead of the runner and within reach, is cut: no mesh is cut, the two
    /// halves are copies of it that replace it and become debris.
    /// </summary>
    public class TargetSlicer : MonoBehaviour
    {
        public static float SlashAngle;
        public static float SlashDistanceFromPlayerY = 1f;
        public static float SlashDistanceFromPlayerZ = 6f;

        public float reach = 50f;
        public float minimumSwipe = 80f;
        public float halvesSpeed = 3f;

        Vector2 start;
        bool tracking;

        void Update()
        {
            if (Input.touchCount == 0) { tracking = false; return; }
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                start = touch.position;
                tracking = true;
            }
            else if (touch.phase == TouchPhase.Ended && tracking)
            {
                tracking = false;
                if ((touch.position - start).magnitude >= minimumSwipe) Slash(start, touch.position);
            }
        }

        void Slash(Vector2 from, Vector2 to)
        {
            MainLoop loop = MainLoop.Instance;
            if (!loop.IsPlayerRunning) return;
            Vector2 dir = to - from;
            SlashAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Camera cam = loop.gameCamera;
            Transform runner = loop.player.transform;

            var struck = new System.Collections.Generic.List<(Debriable piece, Vector3 point)>();
            foreach (Debriable d in FindObjectsOfType<Debriable>())
            {
                Renderer r = d.GetComponentInChildren<Renderer>();
                Bounds b = r ? r.bounds : new Bounds(d.transform.position, Vector3.one);
                Vector3 offset = b.center - runner.position;
                if (offset.magnitude > reach || Vector3.Dot(offset, runner.forward) < 0) continue;
                Vector3 center = cam.WorldToScreenPoint(b.center);
                if (center.z <= 0) continue;
                float radius = (cam.WorldToScreenPoint(b.center + cam.transform.up * b.extents.magnitude) - center).magnitude;
                if (DistanceToSegment(center, from, to) <= radius) struck.Add((d, b.center));
            }
            if (struck.Count > 0)
            {
                Vector3 local = runner.InverseTransformPoint(struck[0].point);
                SlashDistanceFromPlayerY = local.y;
                SlashDistanceFromPlayerZ = local.z;
            }
            loop.OnSlash.Invoke();
            foreach (var (piece, point) in struck) Cut(piece, point);
        }

        static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / Mathf.Max(1e-4f, ab.x * ab.x + ab.y * ab.y));
            return (a + ab * t - p).magnitude;
        }

        /// <summary>The piece gives way to two copies named like it, pushed apart; both become debris.</summary>
        void Cut(Debriable piece, Vector3 point)
        {
            GameObject original = piece.gameObject;
            if (!original) return;
            Transform t = original.transform;
            Vector3 velocity = original.GetComponent<Rigidbody>() ? original.GetComponent<Rigidbody>().velocity : Vector3.zero;
            var halves = new Debriable[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject half = Instantiate(original, t.position, t.rotation, t.parent);
                half.name = original.name;
                halves[i] = half.GetComponent<Debriable>();
                var rb = half.GetComponent<Rigidbody>();
                if (rb) rb.velocity = velocity + new Vector3(0, halvesSpeed, (i == 0 ? 1 : -1) * halvesSpeed);
            }
            Destroy(original);
            GenericSingleton<VisualEffectManager>.Instance.OnEnemySlash(halves[0], point);
            foreach (Debriable half in halves) half.SetAsDebris();
        }
    }
}
