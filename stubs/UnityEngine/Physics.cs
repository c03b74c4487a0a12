// Stand-in for the Unity engine: colliders (world-aligned boxes, spheres, upright capsules), queries and trigger events.
using System;
using System.Collections.Generic;
using System.Linq;
using QTI = UnityEngine.QueryTriggerInteraction;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public enum SimulationMode { FixedUpdate, Update, Script }
public class Rigidbody : Component { }

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Transform transform => collider ? collider.transform : null;
}

public abstract class Collider : Component
{
    public bool enabled = true, isTrigger;
    internal bool Live => enabled && gameObject.Live;
    // A sphere or capsule is a segment a-b plus a radius r; a box is not.
    internal virtual bool Seg(Vector3 pos, Quaternion rot, out Vector3 a, out Vector3 b, out float r) { a = b = pos; r = 0f; return false; }
    // Signed distance from p to the collider placed at (pos, rot); n pushes p out.
    internal virtual float SD(Vector3 p, Vector3 pos, Quaternion rot, out Vector3 n)
    {
        Seg(pos, rot, out var a, out var b, out var r);
        var ab = b - a;
        var v = p - a - ab * (ab.sqrMagnitude < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude));
        var m = v.magnitude;
        n = m > 1e-6f ? v / m : Vector3.up;
        return m - r;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center, size = new(1f, 1f, 1f);
    /// <summary>
    /// Rotation and transform scale are ignored, so boxes stay aligned to the world axes, unlike
    /// Unity, where a BoxCollider turns and scales with its transform.
    /// </summary>
    internal override float SD(Vector3 p, Vector3 pos, Quaternion rot, out Vector3 n) => BoxSD(p - pos - center, size * 0.5f, out n);
    internal static float BoxSD(Vector3 d, Vector3 h, out Vector3 n)
    {
        var v = d - new Vector3(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y), Mathf.Clamp(d.z, -h.z, h.z));
        n = v.normalized;
        if (n.sqrMagnitude > 0f) return v.magnitude;
        float ex = h.x - Mathf.Abs(d.x), ey = h.y - Mathf.Abs(d.y), ez = h.z - Mathf.Abs(d.z);
        n = ex <= ey && ex <= ez ? new(Mathf.Sign(d.x), 0f, 0f) : ey <= ez ? new(0f, Mathf.Sign(d.y), 0f) : new(0f, 0f, Mathf.Sign(d.z));
        return -Mathf.Min(ex, Mathf.Min(ey, ez));
    }
}

public class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    internal override bool Seg(Vector3 pos, Quaternion rot, out Vector3 a, out Vector3 b, out float r) { a = b = pos + rot * center; r = radius; return true; }
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f, height = 2f;
    internal override bool Seg(Vector3 pos, Quaternion rot, out Vector3 a, out Vector3 b, out float r)
    {
        // The segment always runs along world up and only the center is rotated, unlike Unity,
        // whose capsule follows its direction setting and turns with its transform.
        var h = Vector3.up * Mathf.Max(0f, height * 0.5f - radius);
        a = pos + rot * center - h;
        b = a + 2f * h;
        r = radius;
        return true;
    }
}

public static class Physics
{
    public static SimulationMode simulationMode;
    static HashSet<(Collider, Collider)> pairs = new();

    internal static void Reset() { simulationMode = default; pairs = new(); }

    static List<Collider> All(int mask, QTI q) => Engine.objs.OfType<Collider>()
        .Where(c => !c.destroyed && c.Live && (mask & 1 << c.gameObject.layer) != 0 && !(c.isTrigger && q == QTI.Ignore)).ToList();

    static float ArgMin(Func<float, float> f, float lo, float hi, int n)
    {
        const float g = 0.618034f;
        float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo), f1 = f(x1), f2 = f(x2);
        while (n-- > 0)
            if (f1 <= f2) { (hi, x2, f2) = (x2, x1, f1); x1 = hi - g * (hi - lo); f1 = f(x1); }
            else { (lo, x1, f1) = (x1, x2, f2); x2 = lo + g * (hi - lo); f2 = f(x2); }
        return (lo + hi) * 0.5f;
    }

    // Least signed distance from segment a-b to c at (pos, rot); p is that point of the segment.
    static float SegSD(Collider c, Vector3 pos, Quaternion rot, Vector3 a, Vector3 b, out Vector3 p, out Vector3 n)
    {
        p = a + (b - a) * ((a - b).sqrMagnitude < 1e-12f ? 0f : ArgMin(t => c.SD(a + (b - a) * t, pos, rot, out _), 0f, 1f, 25));
        return c.SD(p, pos, rot, out n);
    }
    static float SegSD(Collider c, Vector3 a, Vector3 b, out Vector3 p, out Vector3 n) => SegSD(c, c.transform.position, c.transform.rotation, a, b, out p, out n);

    // Sweeps segment a-b, radius r; skips colliders it starts in or moves away from. F(t) is convex.
    static bool Cast(Vector3 a, Vector3 b, float r, Vector3 dir, out RaycastHit hit, float max, int mask, QTI q)
    {
        hit = default;
        dir = dir.normalized;
        // Distances are capped at 10000 here, unlike Unity, where an infinite maxDistance is not
        // cut short.
        max = Mathf.Min(max, 1e4f);
        var found = false;
        foreach (var c in All(mask, q))
        {
            float F(float t) => SegSD(c, a + dir * t, b + dir * t, out _, out _) - r;
            float f = F(0f), th = 0f;
            if (f < -1e-3f || f > max || F(Mathf.Min(1e-3f, max)) >= f - 1e-7f) continue;
            for (int i = 0; i < 8 && f > 1e-4f && th <= max; i++) f = F(th += f);
            if (th > max) continue;
            if (f > 1e-4f)
            {
                float lo = th, m = ArgMin(F, th, max, 30);
                if (F(m) > 0f) continue;
                for (int i = 0; i < 24; i++) { var x = (lo + m) * 0.5f; if (F(x) > 0f) lo = x; else m = x; }
                th = lo;
            }
            if (found && th >= hit.distance) continue;
            var sd = SegSD(c, a + dir * th, b + dir * th, out var p, out var n);
            hit = new RaycastHit { collider = c, distance = th, normal = n, point = sd > 0f ? p - n * sd : p };
            found = true;
        }
        return found;
    }

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5, QTI qti = 0) =>
        Cast(origin, origin, radius, direction, out hitInfo, maxDistance, layerMask, qti);
    public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5, QTI qti = 0) =>
        Cast(point1, point2, radius, direction, out hitInfo, maxDistance, layerMask, qti);
    public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1, QTI qti = 0) =>
        All(layerMask, qti).Where(c => SegSD(c, point0, point1, out _, out _) <= radius).ToArray();
    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QTI qti = 0)
    {
        var found = OverlapCapsule(position, position, radius, layerMask, qti);
        var n = Math.Min(found.Length, results.Length);
        Array.Copy(found, results, n);
        return n;
    }

    public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB,
        Quaternion rotationB, out Vector3 direction, out float distance)
    {
        direction = Vector3.zero;
        distance = 0f;
        if (colliderA.Seg(positionA, rotationA, out var a, out var b, out var r))
        {
            var sd = SegSD(colliderB, positionB, rotationB, a, b, out _, out direction);
            distance = r - sd;
            return sd < r;
        }
        if (colliderB.Seg(positionB, rotationB, out _, out _, out _))
        {
            var hit = ComputePenetration(colliderB, positionB, rotationB, colliderA, positionA, rotationA, out direction, out distance);
            direction = -direction;
            return hit;
        }
        BoxCollider ba = (BoxCollider)colliderA, bb = (BoxCollider)colliderB;
        distance = -BoxCollider.BoxSD(positionA + ba.center - positionB - bb.center, (ba.size + bb.size) * 0.5f, out direction);
        return distance > 0f;
    }

    // Trigger overlaps (trigger vs non-trigger) compared with the last step's, told to both objects.
    internal static void Step()
    {
        var cs = All(-1, QTI.Collide);
        var now = new HashSet<(Collider, Collider)>();
        // Only pairs of a trigger and a non-trigger are found, and neither side needs a Rigidbody,
        // unlike Unity, which needs a Rigidbody on one side.
        foreach (var t in cs.Where(c => c.isTrigger))
            foreach (var o in cs.Where(c => !c.isTrigger && c.gameObject != t.gameObject))
                if (ComputePenetration(t, t.transform.position, t.transform.rotation, o, o.transform.position, o.transform.rotation, out _, out _))
                    now.Add((t, o));
        var old = pairs;
        pairs = now;
        // Only enter and exit are sent; Unity also sends OnTriggerStay while a pair keeps
        // overlapping.
        foreach (var p in now.Where(p => !old.Contains(p))) Send(p, "OnTriggerEnter");
        foreach (var p in old.Where(p => !now.Contains(p) && p.Item1.Live && p.Item2.Live)) Send(p, "OnTriggerExit");
    }

    static void Send((Collider t, Collider o) p, string m)
    {
        foreach (var b in p.t.GetComponents<MonoBehaviour>()) Engine.Call(b, m, p.o);
        foreach (var b in p.o.GetComponents<MonoBehaviour>()) Engine.Call(b, m, p.t);
    }
}
