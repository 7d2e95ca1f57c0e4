/*
 * Applies the black holes' gravity to nearby rigidbodies on each physics step and passes bodies
 * that get close enough to a hole to the Consumption it is given. FixedStep copies each hole's
 * field parameters. Every GatherInterval seconds it rebuilds the candidate list through Gather. It
 * then sums every hole's acceleration on each candidate and applies the total as one force.
 * Classify runs once per rigidbody, and its result stays cached by instance id until Clear, so it
 * carries across gathers. A body that is destroyed, turns kinematic or starts being eaten leaves
 * the list until the next gather.
 */
using BoneLib;
using Cydetra.BlackHole.Core;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Pool;
using UnityEngine;

namespace Cydetra.BlackHole;

/// <summary>
/// Pulls rigidbodies towards every black hole and hands those that come close enough
/// over to consumption.
///
/// Rigidbodies are gathered on a timer rather than every physics step, because the
/// overlap test is the expensive part and the set barely changes between steps. The
/// gather is sized by <see cref="Settings.Range"/>.
/// </summary>
internal sealed partial class GravitySystem
{
    /// <summary>Layers the gather is allowed to catch.</summary>
    private const int GatherMask = 37953;

    /// <summary>How often the candidate set is rebuilt, seconds.</summary>
    private const float GatherInterval = 0.15f;

    /// <summary>
    /// Fixed-size buffer for the overlap query. A query that fills all 4096 slots may have left
    /// colliders out.
    /// </summary>
    private readonly Il2CppReferenceArray<Collider> _hits = new Il2CppReferenceArray<Collider>(4096);
    /// <summary>
    /// Candidates for the current gather window. Gather rebuilds this list and FixedStep prunes it
    /// in place.
    /// </summary>
    private readonly List<Body> _bodies = new();
    /// <summary>
    /// Rigidbody instance ids already added during one Gather. A body with several colliders, or
    /// one inside two holes' spheres, is listed once.
    /// </summary>
    private readonly HashSet<int> _seen = new();

    /// <summary>Classification per Rigidbody, by instance id. A rigidbody's kind does not change while it is being pulled.</summary>
    private readonly Dictionary<int, BodyInfo> _cache = new();
    private readonly List<Rigidbody> _playerBodies = new();
    private nint _playerRig;

    /// <summary>
    /// Field parameters for each hole, indexed like the holes list. When too small it is regrown to
    /// twice the hole count, so 9 holes make it 18 long.
    /// </summary>
    private FieldParams[] _params = new FieldParams[8];
    private float _nextGather;
    private float _nextPlayerRefresh;
    private bool _warnedFull;

    /// <summary>Forgets every gathered body and cached classification.</summary>
    public void Clear()
    {
        _bodies.Clear();
        _cache.Clear();
        _playerBodies.Clear();
        _playerRig = 0;
        // Zero makes the next FixedStep gather at once instead of waiting out the interval.
        _nextGather = 0;
    }

    public void FixedStep(List<BlackHoleInstance> holes, Consumption meals, float dt)
    {
        if (holes.Count == 0)
        {
            return;
        }
        if (_params.Length < holes.Count) _params = new FieldParams[holes.Count * 2];
        for (var h = 0; h < holes.Count; h++) _params[h] = holes[h].Params;
        // The parameters are refreshed before this check, so they are current even while gravity
        // is off.
        if (Settings.Mode.Value == GravityMode.Off)
        {
            return;
        }

        if (Time.time >= _nextGather)
        {
            _nextGather = Time.time + GatherInterval;
            Gather(holes);
        }

        // Eating needs Pull mode and Eat Objects. Otherwise the summed acceleration is still
        // applied, but nothing is handed to consumption.
        var canEat = Settings.EatObjects.Value && Settings.Mode.Value == GravityMode.Pull;

        // Walks backwards so RemoveAt does not skip the element that slides into the freed slot.
        for (var i = _bodies.Count - 1; i >= 0; i--)
        {
            var body = _bodies[i];
            var rb = body.Rb;
            // Destroyed, collected, or turned kinematic.
            if (rb == null || rb.WasCollected || rb.isKinematic)
            {
                _bodies.RemoveAt(i);
                continue;
            }
            // Already being eaten by a consumption that started on a previous step.
            if (meals.IsEating(body.Info.Entity))
            {
                _bodies.RemoveAt(i);
                continue;
            }

            var com = rb.worldCenterOfMass;
            var velocity = rb.velocity;
            var accel = Vector3.zero;
            BlackHoleInstance eater = null;

            // Every hole adds to the acceleration. Only the first hole in list order whose eat
            // test passes becomes the eater, even if a later hole also qualifies.
            for (var h = 0; h < holes.Count; h++)
            {
                var hole = holes[h];
                var offset = com - hole.Position;
                accel += Field.Acceleration(offset, velocity, _params[h], body.Info.Kind, hole.SpinAxis);

                if (canEat && eater is null && CanEat(body.Info)
                    && Field.ShouldEat(Field.ClosestApproach(offset, velocity, dt), _params[h]))
                {
                    eater = hole;
                }
            }

            // If Begin declines, the body stays in the list and still gets this step's
            // acceleration.
            if (eater is not null && meals.Begin(eater, body.Info, rb))
            {
                _bodies.RemoveAt(i);
                continue;
            }

            // Skips tiny forces: 1e-6 on the squared magnitude is an acceleration under 0.001
            // m/s².
            if (accel.sqrMagnitude > 1e-6f)
            {
                // Acceleration mode ignores mass, so light and heavy bodies fall in at the same
                // rate.
                rb.AddForce(accel, ForceMode.Acceleration);
            }
        }

        if (Settings.PullPlayer.Value && Settings.PlayerPull.Value > 0)
        {
            PullPlayer(holes);
        }
    }

    /// <summary>True when the body belongs to something that can be eaten: pooled entities, and level props when that is allowed.</summary>
    private static bool CanEat(BodyInfo info)
    {
        if (info.Ignore || info.Entity == null || info.Kind == BodyKind.Player)
        {
            return false;
        }
        // An NPC with no pool entity is classed as a level prop, so it is eaten only when Eat
        // Level Props is on.
        return info.Poolee != null || (info.LevelProp && Settings.EatLevelProps.Value);
    }

    private void Gather(List<BlackHoleInstance> holes)
    {
        // The list is rebuilt from scratch. A body that has left every hole's range stops being
        // pulled at the next gather, up to GatherInterval later.
        _bodies.Clear();
        _seen.Clear();

        var rig = Player.RigManager;
        var playerRoot = rig ? rig.transform : null;
        var range = Settings.Range.Value;

        foreach (var hole in holes)
        {
            // A collider touching two holes must not be pulled twice.
            var count = Physics.OverlapSphereNonAlloc(hole.Position, range, _hits, GatherMask,
                QueryTriggerInteraction.Ignore);
            // Warns once per GravitySystem, since _warnedFull is never reset.
            if (count >= _hits.Length && !_warnedFull)
            {
                _warnedFull = true;
                BlackHoleMod.Log.Warning(
                    $"More than {_hits.Length} colliders in range; lower the Range setting if some objects are ignored.");
            }

            for (var i = 0; i < count; ++i)
            {
                var col = _hits[i];
                if (col == null)
                {
                    continue;
                }
                var rb = col.attachedRigidbody;
                if (rb == null || rb.isKinematic)
                {
                    continue;
                }
                var id = rb.GetInstanceID();
                if (!_seen.Add(id))
                {
                    continue;
                }

                // A cached result dates from the first time the body was seen. The player check
                // below reads the live hierarchy, so it also catches bodies cached before they
                // joined the rig.
                if (!_cache.TryGetValue(id, out var info))
                {
                    info = Classify(rb);
                    _cache[id] = info;
                }
                if (info.Ignore)
                {
                    continue;
                }
                // A player whose body went non-kinematic must not be flung around.
                if (playerRoot != null && rb.transform.IsChildOf(playerRoot))
                {
                    continue;
                }
                _bodies.Add(new Body { Rb = rb, Info = info });
            }
        }
    }

    /// <summary>Works out what a Rigidbody belongs to, once.</summary>
    private static BodyInfo Classify(Rigidbody rb)
    {
        // Order matters. The rig check comes first, then an AI brain outranks a pool entity, and
        // anything else is a level prop that is its own entity.
        var info = new BodyInfo();

        // The player's body parts are never pulled - it would fling the player and their own rigidbodies move with them anyway.
        if (rb.GetComponentInParent<RigManager>() != null)
        {
            info.Ignore = true;
            info.Kind = BodyKind.Player;
            return info;
        }

        var poolee = rb.GetComponentInParent<Poolee>();
        var brain = rb.GetComponentInParent<AIBrain>();

        info.Poolee = poolee;
        if (brain != null)
        {
            info.Kind = BodyKind.Npc;
            // Entity is what consumption is keyed on: the pooled root when there is one, otherwise
            // the brain's object.
            info.Entity = poolee != null ? poolee.gameObject : brain.gameObject;
            info.LevelProp = poolee == null;
        }
        else if (poolee != null)
        {
            // Props and gun parts are pooled too - their pool entity is their whole body.
            info.Kind = BodyKind.Prop;
            info.Entity = poolee.gameObject;
        }
        else
        {
            info.Kind = BodyKind.Prop;
            info.LevelProp = true;
            info.Entity = rb.gameObject;
        }
        return info;
    }

    private struct Body
    {
        public Rigidbody Rb;
        public BodyInfo Info;
    }
}
