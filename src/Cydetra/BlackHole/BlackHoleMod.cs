/*
 * Owns the list of live holes and drives the other systems from MelonLoader's callbacks. OnUpdate
 * prunes dead holes, refreshes render support at most once a second, updates each hole, merges
 * touching ones and advances meals. OnLateUpdate runs the hand pointer, and OnFixedUpdate runs
 * gravity over the holes and meals. Each callback catches its own exceptions and reports them with
 * a per-source rate limit, so one failing step doesn't stop the others. Level unload clears the
 * lists and render state without destroying anything.
 */
using System;
using System.Collections.Generic;
using BoneLib;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(Cydetra.BlackHole.BlackHoleMod), "Black Hole", "1.0.0", "Cydetra")]

namespace Cydetra.BlackHole
{
    /// <summary>
    /// A tunable gravity well with event-horizon lensing, accretion-disk jets and particle streams that
    /// pulls on the world and eats what reaches it.
    ///
    /// Spawn holes from BoneMenu (Black Hole > Spawn Black Hole).
    /// </summary>
    public sealed class BlackHoleMod : MelonMod
    {
        /// <summary>The most holes at once; spawning past this replaces the oldest.</summary>
        public const int MaxHoles = 6;

        /// <summary>
        /// Only hits on these layers can shorten the spawn distance; triggers are ignored as well.
        /// </summary>
        const int SpawnMask = (1 << 0) | (1 << 4) | (1 << 6) | (1 << 31);

        /// <summary>
        /// Kept oldest first, so index 0 is the one replaced when the cap is reached.
        /// </summary>
        readonly List<BlackHoleInstance> _holes = new List<BlackHoleInstance>();

        readonly GravitySystem _gravity = new GravitySystem();
        readonly Consumption _meals = new Consumption();
        readonly HandPointer _pointer = new HandPointer();

        /// <summary>
        /// _renderApplied means Ensure has run and a Restore is owed. _nextRenderCheck limits
        /// Ensure to once per second, and a spawn zeroes it to force an immediate check.
        /// </summary>
        bool _renderApplied;
        bool _sceneAvailable = true;
        float _nextRenderCheck;

        internal static MelonLogger.Instance Log { get; private set; }

        /// <summary>
        /// Last report time per error source, used by Report's 5-second limit.
        /// </summary>
        readonly Dictionary<string, float> _lastError = new Dictionary<string, float>();

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            Settings.Init();
        }

        public override void OnLateInitializeMelon()
        {
            Menu.Build(this);
            Hooking.OnLevelUnloaded += OnLevelUnloaded;
            Log.Msg("Ready. BoneMenu > Black Hole > Spawn Black Hole, " +
                "then aim your hand laser at it and hold the trigger to drag it.");
        }

        public override void OnDeinitializeMelon()
        {
            Hooking.OnLevelUnloaded -= OnLevelUnloaded;
            // Meals are put back without despawning, so objects in the middle of being eaten
            // regain their parent, scale and physics.
            _meals.ReleaseAll();
            DespawnAll();
            RenderSupport.Restore();
        }

        /// <summary>
        /// New black hole placed just ahead of the player, in the direction they are facing,
        /// flattened to the floor. If something is in the way, it is pulled back in front of it.
        /// </summary>
        internal void SpawnInFront()
        {
            try
            {
                Transform head = Player.Head;
                if (head == null) { Log.Warning("Load into a level first."); return; }

                Content.Load();

                // At six holes the oldest is destroyed and removed first, so the count stays at
                // MaxHoles.
                if (_holes.Count >= MaxHoles)
                {
                    _holes[0].Destroy();
                    _holes.RemoveAt(0);
                }

                Vector3 forward = Vector3.ProjectOnPlane(head.forward, Vector3.up);
                // Looking straight up or down leaves almost no horizontal direction, so world
                // forward is used instead.
                if (forward.sqrMagnitude < 1e-4f) forward = Vector3.forward;
                forward.Normalize();

                // Size 1 gives 4.5 and Size 4 gives 9, clamped to 3..12.
                float distance = Mathf.Clamp(4.5f * Mathf.Sqrt(Settings.Size.Value), 3f, 12f);
                if (Physics.Raycast(head.position, forward, out RaycastHit hit, distance + 1f,
                    SpawnMask, QueryTriggerInteraction.Ignore))
                {
                    // Stops 1 short of the hit but never closer than 2.2. A wall at 4 puts the
                    // hole at 3, and a wall at 2.5 still gives 2.2.
                    distance = Mathf.Max(hit.distance - 1f, 2.2f);
                }

                Vector3 position = head.position + forward * distance;
                float yaw = Quaternion.LookRotation(forward).eulerAngles.y;

                GameObject root = UnityEngine.Object.Instantiate(Content.BlackHolePrefab, position,
                    Quaternion.Euler(0f, yaw, 0f));
                root.name = "Black Hole";
                _holes.Add(new BlackHoleInstance(root, yaw));
                _nextRenderCheck = 0f;
            }
            catch (Exception e)
            {
                Log.Error("Could not spawn the black hole: " + e);
            }
        }

        internal void DespawnAll()
        {
            foreach (BlackHoleInstance hole in _holes) hole.Destroy();
            _holes.Clear();
            _pointer.HideAll();
        }

        void OnLevelUnloaded()
        {
            // Only references are dropped here; no Destroy calls are made.
            _holes.Clear();
            _meals.Clear();
            _gravity.Clear();
            _pointer.Forget();
            RenderSupport.Restore();
            _renderApplied = false;
        }

        public override void OnUpdate()
        {
            // With no holes or meals, render changes are undone once and the frame does no other
            // work.
            if (_holes.Count == 0 && _meals.Count == 0)
            {
                if (_renderApplied) { RenderSupport.Restore(); _renderApplied = false; }
                return;
            }

            try
            {
                // Holes that are no longer Alive are pruned before anything below touches them.
                _holes.RemoveAll(h => !h.Alive);

                if (Time.unscaledTime >= _nextRenderCheck)
                {
                    _nextRenderCheck = Time.unscaledTime + 1f;
                    _sceneAvailable = RenderSupport.Ensure();
                    _renderApplied = true;
                }

                float dt = Time.deltaTime;
                foreach (BlackHoleInstance hole in _holes) hole.Update(dt, _sceneAvailable);
                MergeTouching();
                _meals.Update();
            }
            catch (Exception e) { Report("update", e); }
        }

        public override void OnLateUpdate()
        {
            try { _pointer.Update(_holes, Time.deltaTime); }
            catch (Exception e) { Report("pointer", e); }
        }

        public override void OnFixedUpdate()
        {
            if (_holes.Count == 0) return;
            try { _gravity.FixedStep(_holes, _meals, Time.fixedDeltaTime); }
            catch (Exception e) { Report("gravity", e); }
        }

        /// <summary>Two holes that collide become one, and the survivor inherits the larger mass.</summary>
        void MergeTouching()
        {
            for (int i = 0; i < _holes.Count; i++)
            {
                for (int j = _holes.Count - 1; j > i; j--)
                {
                    BlackHoleInstance a = _holes[i];
                    BlackHoleInstance b = _holes[j];
                    // Touch distance is 1.3 times the summed shadow radii, so two shadows of 0.455
                    // merge within about 1.18.
                    float reach = (a.ShadowRadius + b.ShadowRadius) * 1.3f;
                    if ((a.Position - b.Position).sqrMagnitude > reach * reach) continue;

                    // On a tie the earlier hole in the list, a, is kept.
                    BlackHoleInstance keep = a.MassFactor >= b.MassFactor ? a : b;
                    BlackHoleInstance dead = ReferenceEquals(keep, a) ? b : a;
                    keep.Absorb(dead);
                    // The list changes here, which is why the loops are left right after.
                    _holes.Remove(dead);
                    // One merge per frame; the next pass finds the rest.
                    return;
                }
            }
        }

        void Report(string where, Exception e)
        {
            float now = Time.unscaledTime;
            // Each source logs at most once per 5 s of unscaled time, and errors in between are
            // dropped.
            if (_lastError.TryGetValue(where, out float last) && now - last < 5f) return;
            _lastError[where] = now;
            Log.Error($"Black hole {where} error: {e}");
        }
    }
}
