/*
 * Wraps one spawned prefab root and each frame turns the shared settings plus its own state into
 * transform, shader values, light and audio. Motion goes through FlyTo or Stop, which set a target
 * that Update eases toward with SmoothDamp. Radius, ShadowRadius and Params are recomputed on
 * every read from the settings, MassFactor and a growth ramp that starts at spawn. OnStartEating,
 * OnAte and Absorb raise the _feed flash that Update decays, and the last two also raise
 * MassFactor. HighlightRequest has to be set before each Update, because Update clears it.
 */
using UnityEngine;
using ContentAssets = Cydetra.BlackHole.Content;

namespace Cydetra.BlackHole
{
    /// <summary>
    /// One black hole: the visual object plus this instance's motion and effects state.
    /// </summary>
    sealed class BlackHoleInstance
    {
        public const float BaseSize = 2.5f;
        public const float Rs = 0.07f;
        /// <summary>
        /// Factor in ShadowRadius = Radius × Rs × 2.598. For example, Radius 2.5 gives 2.5 × 0.07 ×
        /// 2.598 ≈ 0.455.
        /// </summary>
        const float ShadowInRs = 2.598f;
        const float GrowSeconds = 1.4f;
        /// <summary>
        /// Cap on MassFactor in both OnAte and Absorb. Radius grows with its square root, so the
        /// cap limits the radius to twice the base size.
        /// </summary>
        const float MaxMass = 4f;

        static readonly Color HotLight = new Color(1.0f, 0.58f, 0.30f);
        static readonly Color WhiteLight = new Color(0.80f, 0.90f, 1.00f);

        public readonly GameObject Root;
        readonly Transform _transform;
        readonly Material _lens;
        readonly Renderer[] _jets;
        readonly ParticleSystem _sparks;
        readonly ParticleSystem _motes;
        readonly ParticleSystem _motesOut;
        readonly Light _light;
        readonly AudioSource _rumble;
        readonly AudioSource _sfx;

        /// <summary>Facing direction (y rotation) it spawned with.</summary>
        readonly float _yaw;
        /// <summary>
        /// Random 0..100 offset so each hole's Perlin light pulse differs from the others.
        /// </summary>
        readonly float _seed;
        /// <summary>
        /// Spawn time, the start of the Grown ramp.
        /// </summary>
        readonly float _born;

        /// <summary>
        /// _moving stays true while SmoothDamp is still closing on _target. _velocity is
        /// SmoothDamp's reference velocity and is zeroed whenever the hole is not moving.
        /// </summary>
        Vector3 _target;
        bool _moving;
        Vector3 _velocity;

        // Smoothing time and top speed of the motion toward the target.
        float _smoothTime = 0.4f;
        float _maxSpeed = 22f;

        /// <summary>
        /// 0..1 eating flash. It is set by the eating calls and falls at 1.6 per second. It starts
        /// at 1, so a new hole flashes for about 0.6 s.
        /// </summary>
        float _feed;
        /// <summary>
        /// Eases toward HighlightRequest at 6 per second, so a request takes about 0.17 s to reach
        /// full strength.
        /// </summary>
        float _highlight;
        /// <summary>Smoothed 0..1 white-hole amount, driving the lens colour.</summary>
        float _white;
        /// <summary>Which particle system the hole is currently streaming from.</summary>
        bool _particlesWhite;

        /// <summary>Highlight requested for this frame; reset each update.</summary>
        public float HighlightRequest;

        /// <summary>Black holes it has swallowed. Scales its mass and radius.</summary>
        public float MassFactor = 1f;

        public BlackHoleInstance(GameObject root, float yaw)
        {
            Root = root;
            _transform = root.transform;
            _yaw = yaw;
            _seed = UnityEngine.Random.value * 100f;
            _born = Time.time;
            _target = _transform.position;

            Renderer lensRenderer = _transform.Find("Lens").GetComponent<Renderer>();
            _lens = lensRenderer.material; // one material instance per hole

            _jets = new[]
            {
                _transform.Find("JetNorth").GetComponent<Renderer>(),
                _transform.Find("JetSouth").GetComponent<Renderer>(),
            };
            _sparks = _transform.Find("Sparks").GetComponent<ParticleSystem>();
            _motes = _transform.Find("Motes").GetComponent<ParticleSystem>();
            _motesOut = _transform.Find("MotesOut").GetComponent<ParticleSystem>();
            // Starting _white at its target means a hole spawned in repel mode shows no colour
            // fade.
            _white = Settings.Mode.Value == Core.GravityMode.Repel ? 1f : 0f;
            // Start them on the right system.
            if (_white > 0f) SetParticlesWhite(true);

            _light = _transform.Find("Glow").GetComponent<Light>();

            _rumble = _transform.Find("Rumble").GetComponent<AudioSource>();
            _sfx = _transform.Find("Sfx").GetComponent<AudioSource>();
            // Routed before the spawn sound below plays, so that sound already goes through the
            // game's mixer.
            Audio.Route(_rumble);
            Audio.Route(_sfx);

            if (ContentAssets.Spawn != null) _sfx.PlayOneShot(ContentAssets.Spawn, 1f);

            _feed = 1f;
            // At this point Grown is 0, so Radius uses its 0.02 floor. At Size 1 the hole starts
            // at 2.5 × 0.02 = 0.05 and grows from there.
            ApplyTransform();
        }

        /// <summary>
        /// False once the game has destroyed it, e.g. when the level unloads, so everything that uses
        /// the hole has to check this before touching it.
        /// </summary>
        public bool Alive => Root != null && !Root.WasCollected;

        public Vector3 Position => _transform.position;

        /// <summary>Local +Y after placement. The accretion disk lies in the XZ plane, so this is its normal.</summary>
        public Vector3 SpinAxis => _transform.up;

        /// <summary>Current velocity.</summary>
        public Vector3 Velocity => _velocity;

        /// <summary>Eased 0..1 growth since the hole spawned.</summary>
        float Grown
        {
            // Smoothstep of elapsed / 1.4 s. At 0.7 s, n = 0.5 and the result is 0.25 × 2 = 0.5.
            // It reaches 1 at 1.4 s and stays there.
            get { float n = Mathf.Clamp01((Time.time - _born) / GrowSeconds); return n * n * (3f - 2f * n); }
        }

        /// <summary>World radius, which is what matters for ranges and collision. Includes swallowed holes.</summary>
        public float Radius => BaseSize * Settings.Size.Value * Mathf.Sqrt(MassFactor) * Mathf.Max(Grown, 0.02f);

        /// <summary>
        /// Radius scales with Size, the square root of MassFactor, and Grown floored at 0.02. For
        /// example, Size 1, MassFactor 4, fully grown gives 2.5 × 2 = 5, and a shadow of 5 × 0.07 ×
        /// 2.598 ≈ 0.91.
        /// </summary>
        public float ShadowRadius => Radius * Rs * ShadowInRs;

        /// <summary>
        /// Built fresh on every read, so setting changes apply at once. The first term multiplies
        /// by Grown without Radius's 0.02 floor, so it is 0 at spawn. PlayerFactor is 0 whenever
        /// PullPlayer is off, whatever PlayerPull holds.
        /// </summary>
        public Core.FieldParams Params => new Core.FieldParams
        {
            GM = 320f * Settings.Strength.Value * Settings.Size.Value * MassFactor * Grown,
            Range = Settings.Range.Value,
            ShadowRadius = ShadowRadius,
            Swirl = 0.35f,
            PlayerFactor = Settings.PullPlayer.Value ? Settings.PlayerPull.Value : 0f,
            MaxAccel = 80f,
            Mode = Settings.Mode.Value,
        };

        public void FlyTo(Vector3 target, bool tight)
        {
            _target = target;
            _moving = true;
            // Tight moves settle in about 0.07 s at up to 60 units per second. Loose ones take
            // 0.45 s, capped at 22.
            _smoothTime = tight ? 0.07f : 0.45f;
            _maxSpeed = tight ? 60f : 22f;
        }

        public void Stop()
        {
            // The target becomes the current position and the velocity is cleared, so the next
            // FlyTo starts from rest.
            _target = _transform.position;
            _moving = false;
            _velocity = Vector3.zero;
        }

        public void Update(float dt, bool sceneAvailable)
        {
            // Motion.
            if (_moving)
            {
                _transform.position = Vector3.SmoothDamp(_transform.position, _target, ref _velocity, _smoothTime, _maxSpeed, dt);
                // Counts as arrived within 0.01 units of the target and below about 0.03 units per
                // second of speed; both are compared squared.
                if ((_transform.position - _target).sqrMagnitude < 0.0001f && _velocity.sqrMagnitude < 0.001f)
                    _moving = false;
            }
            else
            {
                _velocity = Vector3.zero;
            }

            // Reapplied every frame, not only while moving, because Radius keeps changing with
            // growth, mass, Size and Tilt.
            ApplyTransform();

            // From 1, the flash reaches 0 after 0.625 s.
            _feed = Mathf.MoveTowards(_feed, 0f, dt * 1.6f);
            _highlight = Mathf.MoveTowards(_highlight, HighlightRequest, dt * 6f);
            // Cleared after use, so a highlight lasts only while something requests it every
            // frame.
            HighlightRequest = 0f;

            _lens.SetFloat("_Steps", Settings.Steps);
            _lens.SetFloat("_Doppler", Settings.Doppler.Value);
            _lens.SetFloat("_Feed", _feed);
            _lens.SetFloat("_Highlight", _highlight * 0.9f);
            _lens.SetFloat("_UseScene", sceneAvailable ? 1f : 0f);

            bool repel = Settings.Mode.Value == Core.GravityMode.Repel;
            // The lens colour fades over 0.5 s after a mode change, while the particle switch on
            // the next line is immediate.
            _white = Mathf.MoveTowards(_white, repel ? 1f : 0f, dt * 2f);
            _lens.SetFloat("_WhiteHole", _white);
            if (repel != _particlesWhite) SetParticlesWhite(repel);

            // Jets.
            bool jetsOn = Settings.Jets.Value;
            foreach (Renderer jet in _jets) jet.enabled = jetsOn;
            float pulseTime = Time.time * 2.3f + _seed;
            // Perlin noise of roughly 0..1 makes this wander between about 0.82 and 1.18.
            float pulse = 0.82f + 0.36f * Mathf.PerlinNoise(pulseTime, _seed);
            // Equals 1 at the base radius. It scales the light and the rumble below.
            float scale = Radius / BaseSize;

            _light.color = Color.Lerp(HotLight, WhiteLight, _white);
            // Example with no feed, scale 1 and pulse 1: intensity is 2.4. White mode multiplies
            // that part by up to 2.5, and a fresh meal adds 9 × _feed.
            _light.intensity = (2.4f * pulse * (1f + 1.5f * _white) + _feed * 9f) * Mathf.Sqrt(Mathf.Max(scale, 0.1f));
            _light.range = Radius * 4f + 4f;

            // Rumble pitches down and swells as the hole grows, and pitches up for a white hole.
            _rumble.volume = Mathf.Clamp(0.55f + 0.3f * scale, 0.3f, 1f);
            // Scale 4 gives 1 / 2 = 0.5, which is clamped to 0.6. Any scale at or below 0.25 gives
            // 2, which is clamped to 1.4. A white hole then multiplies the result by up to 1.3.
            _rumble.pitch = Mathf.Clamp(1f / Mathf.Sqrt(Mathf.Max(scale, 0.25f)), 0.6f, 1.4f) * (1f + 0.3f * _white);
            _rumble.maxDistance = 30f + Radius * 6f;
        }

        /// <summary>
        /// Switch which particle system streams from the hole. The one turned off stops emitting and lets
        /// its living particles finish.
        /// </summary>
        void SetParticlesWhite(bool white)
        {
            _particlesWhite = white;
            ParticleSystem on = white ? _motesOut : _motes;
            ParticleSystem off = white ? _motes : _motesOut;
            off.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            on.Play(true);
        }

        /// <summary>
        /// Spawn yaw first, then the tilt setting about local X; the scale follows the radius.
        /// </summary>
        void ApplyTransform()
        {
            _transform.rotation = Quaternion.Euler(0f, _yaw, 0f) * Quaternion.Euler(-Settings.Tilt.Value, 0f, 0f);
            _transform.localScale = Vector3.one * Radius;
        }

        /// <summary>Flash the disk and pop particles when something is consumed.</summary>
        public void OnStartEating(Vector3 where)
        {
            // Max keeps a stronger flash that is already running.
            _feed = Mathf.Max(_feed, 0.5f);
            if (ContentAssets.Eat != null) _sfx.PlayOneShot(ContentAssets.Eat, 0.9f);
            EmitSparks(where, 24);
        }

        public void OnAte(Vector3 where, float mass)
        {
            _feed = 1f;
            EmitSparks(where, 40);
            // Mass is clamped to 0.3..150 and divided by 400. A 10 kg item adds 0.025, and the
            // most one meal can add is 0.375.
            if (Settings.Grow.Value)
                MassFactor = Mathf.Min(MaxMass, MassFactor + Mathf.Clamp(mass, 0.3f, 150f) / 400f);
        }

        public void Absorb(BlackHoleInstance other)
        {
            // Adds the other hole's whole MassFactor, for example 1 + 1 = 2, capped at 4. This
            // ignores the Grow setting.
            MassFactor = Mathf.Min(MaxMass, MassFactor + other.MassFactor);
            _feed = 1f;
            if (ContentAssets.Spawn != null) _sfx.PlayOneShot(ContentAssets.Spawn, 1f);
            // Destroys only the object; removing the other hole from a list is left to the caller.
            other.Destroy();
        }

        /// <summary>
        /// Emit a few sparks at a world position, converted into the spark system's local space.
        /// </summary>
        void EmitSparks(Vector3 worldPosition, int count)
        {
            Vector3 local = _sparks.transform.InverseTransformPoint(worldPosition);
            ParticleSystem.EmitParams parameters = new ParticleSystem.EmitParams { applyShapeToPosition = false };
            for (int i = 0; i < count; i++)
            {
                // Each spark gets its own jitter within 0.03 of the point and a random velocity up
                // to 0.25, which is why they are emitted one at a time.
                parameters.position = local + UnityEngine.Random.insideUnitSphere * 0.03f;
                parameters.velocity = UnityEngine.Random.insideUnitSphere * 0.25f;
                _sparks.Emit(parameters, 1);
            }
        }

        public void Destroy()
        {
            // Guarded by Alive, so calling it again on a hole that is already gone does nothing.
            // The hole's own lens material copy goes with it.
            if (Alive)
            {
                UnityEngine.Object.Destroy(_lens);
                UnityEngine.Object.Destroy(Root);
            }
        }
    }
}
