/*
 * Draws an object from a hole's surface into the hole over 0.55 s. Begin records each rigidbody's
 * kinematic and collision flags, freezes the bodies, and parents the object under a new stretcher
 * placed at the touched centre of mass and aimed at the hole. Update then moves, turns and scales
 * that stretcher from Spaghetti.Evaluate until the time is up. Finish undoes the parenting, scale
 * and physics flags, and when despawning returns the object to its pool or deactivates it. A set
 * of instance IDs stops the same object from being started twice.
 */
using System.Collections.Generic;
using Il2CppSLZ.Marrow.Pool;
using UnityEngine;
using Spaghetti = Cydetra.BlackHole.Core.Spaghetti;

namespace Cydetra.BlackHole
{
    /// <summary>
    /// Objects being eaten, Gargantua-style: they stretch into a needle pointing at the hole, then
    /// streak inward and cross the event horizon. Physics is held off for the duration so nothing
    /// fights the stretch. Objects in the player's hands are left alone.
    /// </summary>
    sealed class Consumption
    {
        sealed class Meal
        {
            public GameObject Entity;
            public int Id;
            public Poolee Poolee;
            public bool LevelProp;
            public BlackHoleInstance Hole;
            public float Start;
            public Vector3 StartPosition;
            public Quaternion StartRotation;
            public GameObject Stretcher;
            public Transform OriginalParent;
            public Vector3 OriginalScale;
            public float Mass;
            /// <summary>
            /// Each rigidbody with its earlier isKinematic and detectCollisions values, which
            /// Finish restores.
            /// </summary>
            public readonly List<(Rigidbody body, bool wasKinematic, bool wasColliding)> Bodies =
                new List<(Rigidbody, bool, bool)>();
        }

        readonly List<Meal> _meals = new List<Meal>();
        /// <summary>
        /// Instance IDs of the meals in progress; every add and remove has to match _meals.
        /// </summary>
        readonly HashSet<int> _eating = new HashSet<int>();

        public int Count => _meals.Count;

        public bool IsEating(GameObject entity) => entity != null && _eating.Contains(entity.GetInstanceID());

        public bool Begin(BlackHoleInstance hole, BodyInfo info, Rigidbody touched)
        {
            GameObject entity = info.Entity;
            // Missing, destroyed or inactive objects are refused.
            if (entity == null || entity.WasCollected || !entity.activeInHierarchy) return false;
            if (IsHeld(entity)) return false;

            int id = entity.GetInstanceID();
            // If the object is already being eaten, this reports success without starting a second
            // meal.
            if (!_eating.Add(id)) return true;

            var meal = new Meal
            {
                Entity = entity,
                Id = id,
                Poolee = info.Poolee,
                LevelProp = info.LevelProp,
                Hole = hole,
                Start = UnityEngine.Time.time,
                OriginalParent = entity.transform.parent,
                OriginalScale = entity.transform.localScale,
            };

            try
            {
                // Inactive child bodies are skipped, since includeInactive is left at its default.
                foreach (Rigidbody body in entity.GetComponentsInChildren<Rigidbody>())
                {
                    meal.Bodies.Add((body, body.isKinematic, body.detectCollisions));
                    meal.Mass += body.mass;
                    // Velocity is zeroed only on dynamic bodies, just before they turn kinematic.
                    if (!body.isKinematic)
                    {
                        body.velocity = Vector3.zero;
                        body.angularVelocity = Vector3.zero;
                    }
                    body.isKinematic = true;
                    body.detectCollisions = false;
                }

                // Uses the touched body's centre of mass when one is given, otherwise the object's
                // pivot.
                Vector3 com = touched != null ? touched.worldCenterOfMass : entity.transform.position;
                Vector3 toward = hole.Position - com;
                meal.StartPosition = com;
                // An object sitting exactly at the hole has no direction toward it, so the
                // identity rotation is used.
                meal.StartRotation = toward.sqrMagnitude > 1e-6f
                    ? Quaternion.LookRotation(toward.normalized)
                    : Quaternion.identity;

                // Stretch about the centre of mass rather than the entity's own origin.
                meal.Stretcher = new GameObject("Black Hole Spaghettification");
                meal.Stretcher.transform.SetPositionAndRotation(com, meal.StartRotation);
                // Reparented keeping its world pose, so the stretcher's Z scale stretches the
                // object along the line to the hole.
                entity.transform.SetParent(meal.Stretcher.transform, true);

                hole.OnStartEating(com);
                _meals.Add(meal);
                return true;
            }
            catch (System.Exception e)
            {
                BlackHoleMod.Log.Warning("Could not start eating " + entity.name + ": " + e.Message);
                // A failure during setup undoes whatever was already changed, without despawning
                // the object.
                Finish(meal, despawn: false);
                return false;
            }
        }

        public void Update()
        {
            for (int i = _meals.Count - 1; i >= 0; i--)
            {
                Meal meal = _meals[i];
                // The object was destroyed elsewhere, so there is nothing to restore; only the
                // stretcher and the ID are cleaned up.
                if (meal.Entity == null || meal.Entity.WasCollected)
                {
                    DropMeal(i);
                    continue;
                }
                // If the hole is gone, the meal ends early and the object still despawns, without
                // any mass being counted.
                if (!meal.Hole.Alive)
                {
                    Finish(meal, despawn: true);
                    _meals.RemoveAt(i);
                    continue;
                }

                // Runs 0..1 over 0.55 s of scaled time; 0.275 s in gives 0.5.
                float t = (UnityEngine.Time.time - meal.Start) / Spaghetti.Duration;
                Spaghetti.Evaluate(t, out float diameter, out float length, out float swallow);

                Vector3 hole = meal.Hole.Position;
                Transform stretcher = meal.Stretcher.transform;
                // Lerps toward the hole's current position, so the stream follows a hole that is
                // moving.
                stretcher.position = Vector3.Lerp(meal.StartPosition, hole, swallow);

                Vector3 toward = hole - stretcher.position;
                if (toward.sqrMagnitude > 1e-6f) stretcher.rotation = Quaternion.LookRotation(toward.normalized);
                // Each axis is floored at 0.001 so none collapses to zero.
                stretcher.localScale = new Vector3(Mathf.Max(diameter, 0.001f), Mathf.Max(diameter, 0.001f),
                    Mathf.Max(length, 0.001f));

                if (t >= 1f)
                {
                    // Finish runs before OnAte, so the object is already restored and despawned
                    // when the hole counts its mass.
                    Finish(meal, despawn: true);
                    meal.Hole.OnAte(hole, meal.Mass);
                    _meals.RemoveAt(i);
                }
            }
        }

        void Finish(Meal meal, bool despawn)
        {
            // The ID is freed first, so the object can be eaten again even if restoring throws.
            _eating.Remove(meal.Id);
            try
            {
                GameObject entity = meal.Entity;
                if (entity != null && !entity.WasCollected)
                {
                    // Reparenting comes first, so the restored localScale is relative to the
                    // original parent again.
                    entity.transform.SetParent(meal.OriginalParent, true);
                    entity.transform.localScale = meal.OriginalScale;
                    foreach ((Rigidbody body, bool wasKinematic, bool wasColliding) in meal.Bodies)
                    {
                        if (body == null || body.WasCollected) continue;
                        body.isKinematic = wasKinematic;
                        body.detectCollisions = wasColliding;
                    }

                    if (despawn)
                    {
                        // Vanishes into the hole: looks like it crossed the horizon and frees the pool slot.
                        if (meal.Poolee != null && !meal.Poolee.WasCollected) meal.Poolee.Despawn();
                        else entity.SetActive(false);
                    }
                }
            }
            catch (System.Exception e)
            {
                BlackHoleMod.Log.Warning("Problem finishing a meal: " + e.Message);
            }

            // Outside the try, so the stretcher is destroyed even if restoring failed.
            if (meal.Stretcher != null && !meal.Stretcher.WasCollected) Object.Destroy(meal.Stretcher);
        }

        void DropMeal(int index)
        {
            Meal meal = _meals[index];
            _eating.Remove(meal.Id);
            if (meal.Stretcher != null && !meal.Stretcher.WasCollected) Object.Destroy(meal.Stretcher);
            _meals.RemoveAt(index);
        }

        public void Clear()
        {
            // Drops the records without touching the objects or stretchers.
            _meals.Clear();
            _eating.Clear();
        }

        /// <summary>
        /// Put every meal back, physics included, without despawning anything.
        /// </summary>
        public void ReleaseAll()
        {
            foreach (Meal meal in _meals) Finish(meal, despawn: false);
            _meals.Clear();
            _eating.Clear();
        }

        static bool IsHeld(GameObject entity)
        {
            return HeldBy(BoneLib.Player.LeftHand, entity) || HeldBy(BoneLib.Player.RightHand, entity);
        }

        static bool HeldBy(Il2CppSLZ.Marrow.Hand hand, GameObject entity)
        {
            if (hand == null) return false;
            GameObject attached = hand.m_CurrentAttachedGO;
            if (attached == null) return false;
            // The entity counts as held if the hand's attached object is the entity itself or one
            // of its descendants.
            return attached.Pointer == entity.Pointer || attached.transform.IsChildOf(entity.transform);
        }
    }
}
