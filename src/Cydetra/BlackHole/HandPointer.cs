/*
 * Drives a pointing beam for each hand enabled by the Hand setting, and lets a held trigger grab a
 * black hole and reel it along the beam. Update runs Process for the left hand, then the right,
 * each given the other hand's state, so FindHovered never offers a hole the other hand holds.
 * Process builds a smoothed aim ray. It then keeps dragging the grabbed hole, grabs or highlights
 * a hole FindHovered catches, or draws an idle beam to the first surface hit. HandState carries
 * the grab distance and beam objects between frames. Forget drops them across scene changes, and
 * HideAll releases and hides.
 */
using BoneLib;
using Cydetra.BlackHole.Core;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;

namespace Cydetra.BlackHole;

/// <summary>
/// A pointing beam in each enabled hand.
///
///   • Pointing at a black hole highlights it.
///   • Holding the trigger while pointing at it grabs it; moving the hand along the
///     beam reels it in or out, and letting go stops it.
///
/// <para>
/// A hand that is already holding something shows no beam.
/// </para>
/// </summary>
internal sealed class HandPointer
{
    /// <summary>Layers the idle beam stops on.</summary>
    private const int RayMask = -2147445679;

    /// <summary>Narrower mask for the occlusion test while dragging a hole.</summary>
    private const int WorldMask = -2147483567;

    /// <summary>Farthest a hole can be pointed at or reeled to, metres along the beam.</summary>
    private const float MaxRange = 80f;

    /// <summary>Length of the idle beam, metres, when nothing is pointed at.</summary>
    private const float IdleLength = 30f;

    /// <summary>Metres of reel per metre of hand travel along the beam. Nudge the hand 10 cm and the hole moves a metre.</summary>
    private const float ReelGain = 10f;

    /// <summary>
    /// Beam tints for the idle, hovering and dragging states, passed to DrawBeam.
    /// </summary>
    private static readonly Color IdleColour = new(0.35f, 0.22f, 0.6f);
    private static readonly Color HoverColour = new(0.7f, 0.45f, 1f);
    private static readonly Color DragColour = new(1f, 0.55f, 0.2f);

    /// <summary>
    /// What one hand carries between frames. There is one instance per hand for the life of the
    /// HandPointer.
    /// </summary>
    private sealed class HandState
    {
        public HandState(bool left) => Left = left;

        public readonly bool Left;
        /// <summary>
        /// Smoothed aim direction. When HasDirection is false, the next frame takes the raw aim
        /// without blending.
        /// </summary>
        public Vector3 Direction;
        public bool HasDirection;

        public BlackHoleInstance Grabbed;
        public BlackHoleInstance Hovered;

        /// <summary>Distance of the held hole along the beam, metres.</summary>
        public float GrabDistance;

        /// <summary>Dot of the hand position onto the beam at the last frame.</summary>
        public float LastReach;

        /// <summary>
        /// Beam instance and its parts, made lazily by EnsureBeam. Shown records whether Beam was
        /// last set active.
        /// </summary>
        public GameObject Beam;
        public LineRenderer Line;
        public Transform Dot;
        public Material LineMaterial;
        public Material DotMaterial;
        public bool Shown;
        /// <summary>
        /// Time.time before which Drag gives no further speed buzz.
        /// </summary>
        public float NextHaptic;
    }

    private readonly HandState _left = new(true);
    private readonly HandState _right = new(false);

    public void Update(List<BlackHoleInstance> holes, float dt)
    {
        var hand = Settings.Hand.Value;
        // Left runs first, so the right hand already sees a hole the left grabbed this frame and
        // cannot take it too. If both hands reach for one hole on the same frame, the left wins.
        Process(_left, _right, hand == PointerHand.Both || hand == PointerHand.Left, holes, dt);
        Process(_right, _left, hand == PointerHand.Both || hand == PointerHand.Right, holes, dt);
    }

    /// <summary>Drops references ahead of a scene change, when the holes and beams are gone.</summary>
    public void Forget()
    {
        // The beams went with the scene, so the references are dropped without deactivating
        // anything. A null Beam makes EnsureBeam build a new one on next use.
        foreach (var s in new[] { _left, _right })
        {
            s.Beam = null;
            s.Shown = false;
            s.Grabbed = null;
            s.Hovered = null;
            s.HasDirection = false;
        }
    }

    /// <summary>Releases any held hole and hides both beams.</summary>
    public void HideAll()
    {
        foreach (var s in new[] { _left, _right })
        {
            Release(s);
            Hide(s);
        }
    }

    private void Process(HandState s, HandState other, bool enabled, List<BlackHoleInstance> holes, float dt)
    {
        var hand = s.Left ? Player.LeftHand : Player.RightHand;
        // A hand that is already holding something does not point.
        if (!enabled || hand == null || hand.Controller == null || holes.Count == 0 || Player.Head == null
            || hand.m_CurrentAttachedGO != null || hand.HasAttachedObject())
        {
            // Going idle also lets go of a held hole, so picking up an object mid-drag drops the
            // black hole.
            Release(s);
            Hide(s);
            return;
        }

        HandRay(s, hand, out var origin, out var aim);

        // Smoothed so small hand tremors do not make the beam twitch, independent of frame rate.
        s.Direction = s.HasDirection
            ? Vector3.Slerp(s.Direction, aim, 1f - Mathf.Exp(-30f * dt)).normalized
            : aim;
        // The blend factor 1 - e^(-30·dt) is about 0.28 at 90 frames per second and 0.39 at 60.
        // The beam therefore closes the same share of the gap per second at any frame rate.
        s.HasDirection = true;

        var direction = s.Direction;
        // The trigger grabs and holds.
        var held = hand.Controller.GetPrimaryInteractionButton();

        // A grab lasts only while the trigger stays down and the hole is alive. Otherwise it is
        // released, and this frame falls through to hovering, so the same press can grab again.
        if (s.Grabbed != null)
        {
            if (held && s.Grabbed.Alive)
            {
                Drag(s, hand, origin, direction);
                return;
            }
            Release(s);
        }

        var hole = FindHovered(holes, other.Grabbed, origin, direction, out var along);
        if (hole != null)
        {
            // Buzzes once when the hovered hole changes, not on every frame.
            if (s.Hovered != hole)
            {
                Haptic(hand, 0.02f, 0.15f);
            }
            s.Hovered = hole;

            if (held)
            {
                // Drag runs on the same frame as the grab, so the hole is placed on the beam at
                // once.
                Grab(s, hand, hole, origin, along, direction);
                Drag(s, hand, origin, direction);
            }
            else
            {
                // Max, so a highlight request already above 0.55 is not lowered.
                hole.HighlightRequest = Mathf.Max(hole.HighlightRequest, 0.55f);
                DrawBeam(s, origin, hole.Position, HoverColour, null);
            }
            return;
        }

        s.Hovered = null;
        // With nothing hovered, the beam stops at the first surface within IdleLength and puts the
        // dot there. With no hit it runs the full 30 m and has no dot.
        var hit = Physics.Raycast(origin, direction, out var hitInfo, IdleLength, RayMask, QueryTriggerInteraction.Ignore);
        var to = hit ? hitInfo.point : origin + direction * IdleLength;
        DrawBeam(s, origin, to, IdleColour, hit ? to : null);
    }

    /// <summary>
    /// The hand's aim line: from the avatar's wrist towards the base of its middle finger,
    /// or along the controller when the avatar has no such bones, tilted by the Beam Angle
    /// setting.
    /// </summary>
    private static void HandRay(HandState s, Hand hand, out Vector3 origin, out Vector3 direction)
    {
        var avatar = Player.RigManager != null ? Player.RigManager.avatar : null;
        var animator = avatar != null ? avatar.animator : null;
        var tracked = false;
        origin = direction = default;

        if (animator != null && animator.isHuman)
        {
            var wrist = animator.GetBoneTransform(s.Left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand);
            var fingerBase = animator.GetBoneTransform(s.Left ? HumanBodyBones.LeftMiddleProximal : HumanBodyBones.RightMiddleProximal);

            if (wrist != null && fingerBase != null)
            {
                var forearm = fingerBase.position - wrist.position;
                // A wrist-to-finger vector shorter than 1 mm gives no usable direction, so the
                // controller is used instead.
                if (forearm.sqrMagnitude > 1e-6f)
                {
                    direction = forearm.normalized;
                    origin = fingerBase.position + direction * 0.04f;
                    tracked = true;
                }
            }
        }

        var root = hand.Controller.transform;
        if (!tracked)
        {
            direction = root.forward;
            origin = root.position + direction * 0.1f;
        }

        // The tilt always turns about the controller's right axis, even for the bone-based aim.
        // The negated angle means a positive setting raises the beam: 15 lifts it 15° above the
        // hand's line.
        var angle = Settings.BeamAngle.Value;
        if (Mathf.Abs(angle) > 0.01f)
        {
            direction = Quaternion.AngleAxis(-angle, root.right) * direction;
        }
    }

    private static BlackHoleInstance FindHovered(List<BlackHoleInstance> holes, BlackHoleInstance takenByOtherHand,
        Vector3 origin, Vector3 direction, out float along)
    {
        BlackHoleInstance best = null;
        var bestScore = float.MaxValue;
        along = 0;

        foreach (var hole in holes)
        {
            if (!hole.Alive || hole == takenByOtherHand)
            {
                continue;
            }
            var to = hole.Position - origin;
            var dot = Vector3.Dot(to, direction);
            // Holes behind the hand, closer than 0.3 m along the beam, or past MaxRange are
            // skipped.
            if (dot < 0.3f || dot > MaxRange)
            {
                continue;
            }

            // Perpendicular distance from the hole's centre to the beam line.
            var miss = (to - direction * dot).magnitude;
            // The forgiving part: a slightly off-target hand still catches a large hole.
            var catchRadius = Mathf.Max(hole.ShadowRadius * 2.2f, 0.25f + dot * 0.05f);
            // Score is the miss divided by the catch radius, so the best-centred hole wins rather
            // than the nearest. Example: a hole with ShadowRadius 0.5 at 10 m has a catch radius
            // of max(1.1, 0.75) = 1.1. A 0.55 m miss scores 0.5, and a miss of 1.1 m or more is
            // rejected.
            var score = miss / catchRadius;
            if (score >= 1f || score >= bestScore)
            {
                continue;
            }
            best = hole;
            bestScore = score;
            along = dot;
        }
        return best;
    }

    private static void Grab(HandState s, Hand hand, BlackHoleInstance hole, Vector3 origin, float along, Vector3 direction)
    {
        s.Grabbed = hole;
        s.GrabDistance = along;
        // The reach baseline is taken at grab time, so only hand travel after the grab reels.
        s.LastReach = Reach(hand, direction);
        hole.Stop();

        Haptic(hand, 0.08f, 0.7f);
        if (Content.Lock != null)
        {
            AudioSource.PlayClipAtPoint(Content.Lock, origin, 0.7f);
        }
    }

    private static void Drag(HandState s, Hand hand, Vector3 origin, Vector3 direction)
    {
        var hole = s.Grabbed;

        // Reel by travel: how far the hand has moved along the beam since last frame, scaled up.
        var reach = Reach(hand, direction);
        // Example: moving the hand 0.1 m further out along the beam adds 1 m to GrabDistance.
        // Drawing the hand back reels in.
        s.GrabDistance += (reach - s.LastReach) * ReelGain;
        s.LastReach = reach;

        // Not closer than the field's player-safe radius plus a margin, or the player gets pulled in.
        var near = Field.PlayerSafeRadius(hole.Params) + 0.4f;
        // The clamp holds the distance between the safe radius plus 0.4 m and 80 m. Travel beyond
        // either end is dropped, not stored.
        s.GrabDistance = Mathf.Clamp(s.GrabDistance, near, MaxRange);

        var point = origin + direction * s.GrabDistance;

        // Never behind the scenery: stop short of the first wall along the beam.
        if (Physics.Raycast(origin, direction, out var wall, s.GrabDistance + hole.ShadowRadius,
            WorldMask, QueryTriggerInteraction.Ignore))
        {
            // The ray reaches ShadowRadius past the hole, so a wall just behind it counts. Only
            // the placed point is shortened while GrabDistance is kept, so the hole returns out
            // once the wall no longer blocks. Example: a wall at 10 m with ShadowRadius 1 gives
            // 8.85 m, but never nearer than the safe distance.
            point = origin + direction * Mathf.Max(wall.distance - hole.ShadowRadius - 0.15f, near);
        }
        hole.FlyTo(point, true);
        hole.HighlightRequest = 1f;

        // The beam ends at the hole's Position rather than at the requested point.
        DrawBeam(s, origin, hole.Position, DragColour, null);

        if (Time.time >= s.NextHaptic)
        {
            // Buzzes at most every 0.09 s. Amplitude is speed/15 clamped to 0.05–0.35, so 3 m/s
            // gives 0.2, and speeds of 0.3 m/s or less give none.
            s.NextHaptic = Time.time + 0.09f;
            // A faster hole buzzes a touch harder.
            var speed = hole.Velocity.magnitude;
            if (speed > 0.3f)
            {
                Haptic(hand, 0.03f, Mathf.Clamp(speed / 15f, 0.05f, 0.35f));
            }
        }
    }

    /// <summary>Hand position as distance along the beam. Holding still reads as still.</summary>
    private static float Reach(Hand hand, Vector3 direction)
    {
        var head = Player.Head;
        // Measured from the head, so moving head and hand together leaves reach unchanged. Process
        // has already checked that Player.Head is not null.
        return Vector3.Dot(hand.transform.position - head.position, direction);
    }

    private static void Release(HandState s)
    {
        // Stop is called only on a live hole. Hovered is cleared too, so the next hover buzzes
        // again.
        if (s.Grabbed != null && s.Grabbed.Alive)
        {
            s.Grabbed.Stop();
        }
        s.Grabbed = null;
        s.Hovered = null;
    }

    private static void Hide(HandState s)
    {
        // The smoothed direction starts afresh the next time the beam is shown.
        s.HasDirection = false;
        if (!s.Shown)
        {
            return;
        }
        s.Shown = false;
        // A beam already destroyed is skipped rather than touched.
        if (s.Beam != null && !s.Beam.WasCollected)
        {
            s.Beam.SetActive(false);
        }
    }

    private static void EnsureBeam(HandState s)
    {
        // A live beam is reused. Only a missing or collected one is rebuilt from the prefab.
        if (s.Beam != null && !s.Beam.WasCollected)
        {
            return;
        }

        s.Beam = UnityEngine.Object.Instantiate(Content.BeamPrefab);
        s.Beam.name = s.Left ? "Black Hole Beam (left)" : "Black Hole Beam (right)";
        // The prefab is expected to have children named Line with a LineRenderer, Dot with a
        // Renderer, and Ring.
        s.Line = s.Beam.transform.Find("Line").GetComponent<LineRenderer>();
        s.Dot = s.Beam.transform.Find("Dot");
        // The ring is not used; the beam ends in the dot.
        s.Beam.transform.Find("Ring").gameObject.SetActive(false);
        // Renderer.material gives a copy per instance, so tinting one hand's beam leaves the other
        // hand's beam and the prefab unchanged.
        s.LineMaterial = s.Line.material;
        s.DotMaterial = s.Dot.GetComponent<Renderer>().material;
        // A fresh instance counts as shown, so DrawBeam's activation step runs only after a Hide.
        s.Shown = true;
    }

    /// <summary>
    /// Shows the beam from <paramref name="from"/> to <paramref name="to"/>, and the dot where
    /// it ends on something.
    /// </summary>
    /// <param name="to">World position the beam ends at</param>
    /// <param name="colour">Tint for the line and the dot</param>
    /// <param name="dotAt">World position for the dot; null hides it</param>
    private static void DrawBeam(HandState s, Vector3 from, Vector3 to, Color colour, Vector3? dotAt)
    {
        EnsureBeam(s);
        if (!s.Shown)
        {
            s.Beam.SetActive(true);
            s.Shown = true;
        }

        // Width example: a 10 m beam is 0.005 + 0.012 = 0.017 wide. From 30 m on, the width stays
        // at 0.041.
        var distance = Vector3.Distance(from, to);
        s.Line.SetPosition(0, from);
        s.Line.SetPosition(1, to);
        // Thicker with length, up to IdleLength.
        s.Line.widthMultiplier = 0.005f + 0.0012f * Mathf.Min(distance, IdleLength);

        s.LineMaterial.SetColor("_Color", colour);
        // The texture repeats twice per metre, and at least once, so its pattern keeps its size as
        // the beam lengthens.
        s.LineMaterial.mainTextureScale = new Vector2(Mathf.Max(1f, distance * 2f), 1f);
        var onHit = dotAt != null;
        // Calls SetActive only when the dot's state changes.
        if (s.Dot.gameObject.activeSelf != onHit)
        {
            s.Dot.gameObject.SetActive(onHit);
        }
        if (dotAt == null)
        {
            return;
        }

        // Turned away from the head, so it is seen face-on.
        var head = Player.Head.position;
        var away = dotAt.Value - head;
        s.Dot.SetPositionAndRotation(dotAt.Value,
            Quaternion.LookRotation(away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.forward));
        // Grows with distance from the head, so it stays visible far away.
        s.Dot.localScale = Vector3.one * (0.025f + 0.01f * Vector3.Distance(head, dotAt.Value));
        s.DotMaterial.SetColor("_Color", colour);
    }

    private static void Haptic(Hand hand, float seconds, float amplitude)
    {
        try
        {
            hand.Controller?.HapticAction(0f, seconds, 160f, amplitude);
        }
        catch
        {
            // Haptics are best effort.
        }
    }
}
