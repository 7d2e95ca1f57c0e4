/*
 * Drives the mod through its menu and simulated frames against a scene rebuilt for every test.
 * Tests find menu entries by name with Element and press them, find holes by object name with
 * Holes, and advance time with Run. Run imitates a frame by hand: it advances Time, then calls the
 * mod's fixed update, the physics step, and the mod's update and late update. FieldTests and the
 * Spaghetti check call the field math directly, with no scene or mod.
 */
using System.IO;
using System.Linq;
using BoneLib;
using BoneLib.BoneMenu;
using Cydetra.BlackHole;
using Cydetra.BlackHole.Core;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Pool;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace BlackHole.Tests;

/// <summary>
/// Each test gets a fresh stand-in scene (player rig with head and camera, a URP asset, a
/// preferences file of its own) and a mod started as the loader starts it.
/// </summary>
[Collection("mod")]
public class ModTests
{
    readonly BlackHoleMod _mod = new();
    readonly Page _page;
    readonly Transform _head;

    public ModTests()
    {
        // Destroying a root also destroys its children, so visiting only parentless transforms
        // clears everything the previous test left behind.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            UnityEngine.Object.Destroy(t.gameObject);
        // A random directory name under the temp path gives each test its own file, so settings
        // saved by one test are not read back by another.
        MelonPreferences.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "MelonPreferences.cfg");
        var rig = new GameObject("Rig").AddComponent<RigManager>();
        _head = new GameObject("Head").transform;
        // With worldPositionStays false, Head keeps its local values. The rig sits at the origin,
        // so Head's world height of 1.7 m is also its local position.
        _head.SetParent(rig.transform, false);
        _head.position = new Vector3(0, 1.7f, 0);
        _head.gameObject.AddComponent<Camera>().gameObject.AddComponent<UniversalAdditionalCameraData>();
        GraphicsSettings.defaultRenderPipeline = new UniversalRenderPipelineAsset();
        (Player.RigManager, Player.Head, Player.LeftHand, Player.RightHand) = (rig, _head, null, null);
        // The Player references are set just before this point. The hands start null, so only
        // tests that create a Hand have one. The two loader callbacks run in the order MelonLoader
        // uses, and Last picks this mod's page if the static root still holds pages from earlier
        // tests.
        _mod.OnInitializeMelon();
        _mod.OnLateInitializeMelon();
        _page = Page.Root.Pages.Last(p => p.Name == "Black Hole");
    }

    /// <summary>
    /// Destroyed holes have left the scene list, so only live objects named "Black Hole" are
    /// returned.
    /// </summary>
    static Transform[] Holes() =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name == "Black Hole").ToArray();

    /// <summary>
    /// Looks on the mod's page unless another page is passed in. First throws when no element has
    /// the name, which fails the test.
    /// </summary>
    T Element<T>(string name, Page page = null) where T : Element =>
        (page ?? _page).Elements.OfType<T>().First(e => e.ElementName == name);

    void Spawn() => Element<FunctionElement>("Spawn Black Hole").Press();

    void Run(float seconds)
    {
        // The loop repeats until the requested seconds are covered. For example, with a 0.02 s
        // step, Run(1.5f) runs about 75 frames.
        float dt = Time.fixedDeltaTime;
        for (float t = 0; t < seconds; t += dt)
        {
            Time.time += dt;
            Time.unscaledTime += dt;
            // The calls follow Unity's frame order: fixed update first, then the physics step,
            // then Update and LateUpdate.
            _mod.OnFixedUpdate();
            Physics.Simulate(dt);
            _mod.OnUpdate();
            _mod.OnLateUpdate();
        }
    }

    static GameObject Prop(Vector3 at, bool pooled = true)
    {
        var prop = new GameObject("Prop");
        prop.transform.position = at;
        prop.AddComponent<Rigidbody>();
        prop.AddComponent<SphereCollider>().radius = 0.1f;
        // A Poolee marks a prop as coming from a pool. The eating test uses this to tell a pooled
        // prop from a level prop.
        if (pooled) prop.AddComponent<Poolee>();
        return prop;
    }

    [Fact]
    public void SpawningPastSixReplacesTheOldestAndDespawnRemovesAll()
    {
        // Seven spawns against the MaxHoles cap: the oldest hole must be replaced, so the count
        // stays at the cap.
        for (int i = 0; i < 7; i++) Spawn();
        Assert.Equal(BlackHoleMod.MaxHoles, Holes().Length);
        Element<FunctionElement>("Despawn All").Press();
        Assert.Empty(Holes());
    }

    [Fact]
    public void TouchingHolesMergeIntoOneLargerHole()
    {
        Spawn();
        Run(1.5f);
        float single = Holes()[0].localScale.x;
        Spawn();
        Run(1.5f);
        Transform merged = Assert.Single(Holes());
        // Two equal holes of scale s must merge into one of scale √(s² + s²) = s·√2. For example,
        // scale 1 must become about 1.41, checked to 2 decimal places.
        Assert.Equal(single * Mathf.Sqrt(2f), merged.localScale.x, 2);
    }

    [Fact]
    public void GravityPullsPropsAndEatsPooledOnesButNotLevelProps()
    {
        Spawn();
        Vector3 hole = Holes()[0].position;
        // The pooled prop 1.5 m from the hole must end up inactive, meaning it was eaten. The
        // level prop 3 m away must stay active. The prop 15 m away must end up closer than it
        // started.
        GameObject pooled = Prop(hole + new Vector3(1.5f, 0, 0));
        GameObject levelProp = Prop(hole + new Vector3(0, 0, 3f), pooled: false);
        GameObject far = Prop(hole + new Vector3(0, 0, 15f));
        Run(3f);
        Assert.False(pooled.activeSelf);
        Assert.True(levelProp.activeSelf);
        Assert.True(Vector3.Distance(far.transform.position, hole) < 15f);
    }

    [Fact]
    public void OffModeLeavesPropsAlone()
    {
        // One press must move the mode from its default to Off. The prop's x position must then
        // stay unchanged to 4 decimal places.
        Element<EnumElement>("Gravity").Press();
        Assert.Equal(GravityMode.Off, Settings.Mode.Value);
        Spawn();
        GameObject prop = Prop(Holes()[0].position + new Vector3(1.5f, 0, 0));
        Vector3 start = prop.transform.position;
        Run(1f);
        Assert.Equal(start.x, prop.transform.position.x, 4);
    }

    [Fact]
    public void PulledPlayerIsKeptOutsideTheSafeRadius()
    {
        // The Rigidbody on the rig makes the player a body the field can act on.
        var body = Player.RigManager.gameObject.AddComponent<Rigidbody>();
        Spawn();
        Vector3 hole = Holes()[0].position;
        Player.RigManager.transform.position = hole + new Vector3(0, 0, -2.5f);
        Run(4f);
        // After 4 s the player's centre must lie beyond 80% of the safe radius for a 0.455 shadow.
        // Its z offset must also differ from -2.5, so the player did move.
        float safe = Field.PlayerSafeRadius(new FieldParams { ShadowRadius = 0.455f });
        Assert.True(Vector3.Distance(body.worldCenterOfMass, hole) > safe * 0.8f);
        Assert.NotEqual(-2.5f, body.transform.position.z - hole.z, 2);
    }

    [Fact]
    public void HeldObjectsAreNotEaten()
    {
        Spawn();
        GameObject prop = Prop(Holes()[0].position + new Vector3(0.6f, 0, 0));
        var hand = new GameObject("Left").AddComponent<Hand>();
        // Attaching the prop to the left hand must keep it from being eaten, even though it is
        // only 0.6 m from the hole.
        hand.m_CurrentAttachedGO = prop;
        Player.LeftHand = hand;
        Run(2f);
        Assert.True(prop.activeSelf);
    }

    [Fact]
    public void SettingsChangedInTheMenuAreSavedAndReadBack()
    {
        Element<FloatElement>("Strength").Increase();
        Element<BoolElement>("Jets", _page.Pages.First(p => p.Name == "Looks")).Toggle();
        // The file is read right after the menu changes, so the new Strength must already be
        // saved. Settings.Init then reads Strength and Jets back.
        string saved = File.ReadAllText(MelonPreferences.FilePath);
        Assert.Contains("Strength = 1.25", saved);
        Settings.Init();
        Assert.Equal(1.25f, Settings.Strength.Value);
        Assert.False(Settings.Jets.Value);
    }

    [Fact]
    public void RenderSettingsAreOverriddenWhileHolesExistAndRestoredAfter()
    {
        // The asset and camera data are taken before spawning, so the same objects can be checked
        // once while holes exist and again after Despawn All.
        var asset = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
        var camera = _head.GetComponent<UniversalAdditionalCameraData>();
        Spawn();
        Run(0.05f);
        Assert.True(asset.supportsCameraOpaqueTexture);
        Assert.Equal(Downsampling.None, asset.m_OpaqueDownsampling);
        Assert.Equal(CameraOverrideOption.On, camera.requiresColorOption);
        Element<FunctionElement>("Despawn All").Press();
        Run(0.05f);
        Assert.False(asset.supportsCameraOpaqueTexture);
        Assert.Equal(Downsampling._2xBilinear, asset.m_OpaqueDownsampling);
        Assert.Equal(CameraOverrideOption.UsePipelineSettings, camera.requiresColorOption);
    }

    [Fact]
    public void TriggerOnAHoleGrabsItAndReelsItWithTheHand()
    {
        Spawn();
        Run(1.5f);
        Vector3 hole = Holes()[0].position;
        var controller = new GameObject("Controller").AddComponent<BaseController>();
        // The controller sits at the head and looks straight at the hole, so the beam it casts
        // points at the hole.
        controller.transform.SetPositionAndRotation(_head.position, Quaternion.LookRotation(hole - _head.position));
        var hand = controller.gameObject.AddComponent<Hand>();
        hand.Controller = controller;
        Player.RightHand = hand;
        // Holding the primary button must lock onto the hole, which plays the Lock sound.
        controller.PrimaryHeld = true;
        Run(0.1f);
        Assert.Contains(Content.Lock, AudioSource.PlayedAtPoint);
        controller.transform.position += controller.transform.forward * 0.2f;
        Run(1f);
        // 0.2 m of hand travel reels 2 m, plus the 0.2 m the beam's origin moved.
        Assert.Equal(Vector3.Distance(_head.position, hole) + 2.2f, Vector3.Distance(_head.position, Holes()[0].position), 1);
    }
}

public class FieldTests
{
    /// <summary>
    /// Shared field settings. Tests copy them with `with` to change only the mode.
    /// </summary>
    static readonly FieldParams Pull = new() { GM = 320, Range = 25, ShadowRadius = 0.455f, Swirl = 0.35f, PlayerFactor = 0.35f, MaxAccel = 80, Mode = GravityMode.Pull };

    [Fact]
    public void OnlyPullModeEatsAndOnlyWithinTheShadowMargin()
    {
        // The eat margin lies between 1.25 and 1.3 shadow radii: 0.455 × 1.25 ≈ 0.569 is eaten,
        // while 0.455 × 1.3 ≈ 0.592 is not. Repel never eats, even at distance 0.
        Assert.True(Field.ShouldEat(0.455f * 1.25f, Pull));
        Assert.False(Field.ShouldEat(0.455f * 1.3f, Pull));
        Assert.False(Field.ShouldEat(0f, Pull with { Mode = GravityMode.Repel }));
    }

    [Fact]
    public void ClosestApproachFindsTheNearestPointOfTheStep()
    {
        // Starting at x = 2 with -40 for 0.1 s crosses the centre, so the closest approach is 0.
        // With +40 the body moves away, so the start point, 2, is the closest.
        Assert.Equal(0f, Field.ClosestApproach(new Vector3(2, 0, 0), new Vector3(-40, 0, 0), 0.1f), 4);
        Assert.Equal(2f, Field.ClosestApproach(new Vector3(2, 0, 0), new Vector3(40, 0, 0), 0.1f), 4);
    }

    [Fact]
    public void PullPointsInwardRepelOutwardAndNothingPastRangeOrWhenOff()
    {
        Vector3 offset = new(5, 0, 0);
        // At x = 5, Pull must give a negative x (inward) and Repel a positive one. At x = 26, past
        // Range 25, and in Off mode, the result must be exactly zero.
        Assert.True(Field.Acceleration(offset, Vector3.zero, Pull, BodyKind.Prop, Vector3.up).x < 0);
        Assert.True(Field.Acceleration(offset, Vector3.zero, Pull with { Mode = GravityMode.Repel }, BodyKind.Prop, Vector3.up).x > 0);
        Assert.Equal(Vector3.zero, Field.Acceleration(new Vector3(26, 0, 0), Vector3.zero, Pull, BodyKind.Prop, Vector3.up));
        Assert.Equal(Vector3.zero, Field.Acceleration(offset, Vector3.zero, Pull with { Mode = GravityMode.Off }, BodyKind.Prop, Vector3.up));
    }

    [Fact]
    public void PlayerInsideTheSafeRadiusIsPushedOut()
    {
        // A player 1 m out and moving inward must get an outward push, even in Pull mode.
        Vector3 accel = Field.Acceleration(new Vector3(1, 0, 0), new Vector3(-2, 0, 0), Pull, BodyKind.Player, Vector3.up);
        Assert.True(accel.x > 0);
    }

    [Fact]
    public void SpaghettiStretchesThenSwallowsAndClampsTime()
    {
        // At t = 0 the shape is unchanged: (1, 1, 0). At 0.5 it is thinner and longer, with
        // swallow 0.25. Times past the end, such as 2, must give the final state (0, 0, 1).
        Spaghetti.Evaluate(0f, out float diameter, out float length, out float swallow);
        Assert.Equal((1f, 1f, 0f), (diameter, length, swallow));
        Spaghetti.Evaluate(0.5f, out diameter, out length, out swallow);
        Assert.True(diameter < 1f && length > 1f && swallow == 0.25f);
        Spaghetti.Evaluate(2f, out diameter, out length, out swallow);
        Assert.Equal((0f, 0f, 1f), (diameter, length, swallow));
    }
}
