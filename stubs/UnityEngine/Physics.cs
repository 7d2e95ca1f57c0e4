// Stand-in for Unity's physics: rigidbodies that the host steps with Physics.Simulate, sphere
// colliders, and the ray and overlap queries, which search the stand-in scene's colliders.
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public enum ForceMode { Force = 0, Acceleration = 5 }

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public sealed class Rigidbody : Component
{
    Vector3 _acceleration;

    public float mass { get; set; } = 1f;
    public bool isKinematic { get; set; }
    public bool detectCollisions { get; set; } = true;
    public Vector3 velocity { get; set; }
    public Vector3 angularVelocity { get; set; }
    /// <summary>
    /// This stub gives the transform's position, while Unity gives the body's centre of mass, which
    /// can differ from it.
    /// </summary>
    public Vector3 worldCenterOfMass => transform.position;

    public void AddForce(Vector3 force, ForceMode mode) =>
        _acceleration += mode == ForceMode.Acceleration ? force : force / mass;

    /// <summary>
    /// Only accumulated forces move the body here, with no gravity or collision response; Unity
    /// applies both to non-kinematic bodies by default.
    /// </summary>
    internal void Step(float dt)
    {
        velocity += _acceleration * dt;
        _acceleration = Vector3.zero;
        transform.position += velocity * dt;
    }
}

public abstract class Collider : Component
{
    public bool isTrigger { get; set; }
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    internal abstract float DistanceTo(Vector3 point);
    internal abstract bool Cast(Vector3 origin, Vector3 direction, out float distance);
}

public sealed class SphereCollider : Collider
{
    public float radius { get; set; } = 0.5f;

    float WorldRadius
    {
        get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
    }

    internal override float DistanceTo(Vector3 point) => Mathf.Max(0f, Vector3.Distance(point, transform.position) - WorldRadius);

    internal override bool Cast(Vector3 origin, Vector3 direction, out float distance)
    {
        Vector3 to = origin - transform.position;
        float r = WorldRadius;
        float b = Vector3.Dot(to, direction);
        float c = to.sqrMagnitude - r * r;
        float disc = b * b - c;
        distance = 0f;
        if (disc < 0f) return false;
        float root = MathF.Sqrt(disc);
        // An origin inside the sphere gives a hit where the ray leaves it, unlike Unity, whose
        // raycasts do not detect colliders they start inside.
        distance = -b - root >= 0f ? -b - root : -b + root;
        return distance >= 0f;
    }
}

public struct RaycastHit
{
    public Vector3 point;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers) =>
        GameObject.Scene.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.Own<Collider>())
            .Where(c => triggers != QueryTriggerInteraction.Ignore || !c.isTrigger)
            .Where(c => c.attachedRigidbody == null || c.attachedRigidbody.detectCollisions);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
        int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        hitInfo = default;
        Vector3 dir = direction.normalized;
        bool found = false;
        foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
        {
            if (!c.Cast(origin, dir, out float d) || d > maxDistance || (found && d >= hitInfo.distance)) continue;
            hitInfo = new RaycastHit { point = origin + dir * d, distance = d, collider = c };
            found = true;
        }
        return found;
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Il2CppReferenceArray<Collider> results,
        int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        int count = 0;
        foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
        {
            if (count >= results.Length) break;
            if (c.DistanceTo(position) <= radius) results[count++] = c;
        }
        return count;
    }

    /// <summary>Advances every awake, non-kinematic rigidbody by one step; the engine's part.</summary>
    public static void Simulate(float step)
    {
        foreach (Rigidbody rb in GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.Own<Rigidbody>()).ToList())
            if (!rb.isKinematic) rb.Step(step);
    }
}
