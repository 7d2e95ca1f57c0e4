// Host example: does what MelonLoader and the game do for the mod. It builds a small stand-in
// scene (player rig, camera, a few pooled props in front of the player), creates BlackHoleMod,
// runs its start callbacks, presses its BoneMenu actions and ticks the frame callbacks, printing
// what happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoneLib;
using BoneLib.BoneMenu;
using Cydetra.BlackHole;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Pool;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

// Preferences go to a file in the temp folder, which is deleted first so each run starts from the
// defaults, since entries read the file back when they are created.
MelonPreferences.FilePath = Path.Combine(Path.GetTempPath(), "blackhole-host", "MelonPreferences.cfg");
if (File.Exists(MelonPreferences.FilePath)) File.Delete(MelonPreferences.FilePath);

var rig = new GameObject("Player Rig").AddComponent<RigManager>();
var body = rig.gameObject.AddComponent<Rigidbody>();
body.mass = 80f;
var head = new GameObject("Head").transform;
head.SetParent(rig.transform, false);
head.position = new Vector3(0f, 1.7f, 0f);
head.gameObject.AddComponent<Camera>().gameObject.AddComponent<UniversalAdditionalCameraData>();
GraphicsSettings.defaultRenderPipeline = new UniversalRenderPipelineAsset();
Player.RigManager = rig;
Player.Head = head;

var props = new List<GameObject>();
// Four crates, each with a small collider and a Poolee; the last one stands 20 units ahead, well
// away from the other three.
foreach (var at in new[] { new Vector3(0.4f, 1.6f, 5f), new Vector3(-1.5f, 1.2f, 6f), new Vector3(2.5f, 2f, 3.5f), new Vector3(0f, 1f, 20f) })
{
    var prop = new GameObject("Crate " + (props.Count + 1));
    prop.transform.position = at;
    prop.AddComponent<Rigidbody>().mass = 5f;
    prop.AddComponent<SphereCollider>().radius = 0.2f;
    prop.AddComponent<Poolee>();
    props.Add(prop);
}

var mod = new BlackHoleMod();
mod.OnInitializeMelon();
mod.OnLateInitializeMelon();
// Last picks the newest page with that name, because Page.Root is static and keeps every page made
// in this process.
var page = Page.Root.Pages.Last(p => p.Name == "Black Hole");
// First throws InvalidOperationException when no element of type T has that name.
T Element<T>(Page p, string name) where T : Element => p.Elements.OfType<T>().First(e => e.ElementName == name);

// Each step advances the clock before the callbacks, then runs them in engine order: FixedUpdate,
// the physics step, Update, LateUpdate. For example, 2.5 s at 1/90 s is about 225 steps.
void Run(float seconds)
{
    float dt = Time.fixedDeltaTime;
    for (float t = 0; t < seconds; t += dt)
    {
        Time.time += dt;
        Time.unscaledTime += dt;
        Time.deltaTime = dt;
        mod.OnFixedUpdate();
        Physics.Simulate(dt);
        mod.OnUpdate();
        mod.OnLateUpdate();
    }
}

int Holes() => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == "Black Hole");

void Report(string when)
{
    Console.WriteLine($"-- {when}: {Holes()} hole(s)");
    foreach (var prop in props)
        Console.WriteLine($"   {prop.name}: {(prop.activeSelf ? "at " + prop.transform.position : "eaten")}");
}

Report("before spawning");
Element<FunctionElement>(page, "Spawn Black Hole").Press();
Run(2.5f);
Report("after 2.5 s with one hole");

Console.WriteLine($"-- the hole pulled the player rig to {rig.transform.position}; the player steps back");
// Moving the rig also moves the head, because the head is the rig's child; zeroing the velocity
// removes the speed the pull gave the body.
rig.transform.position = Vector3.zero;
body.velocity = Vector3.zero;
Element<FunctionElement>(page, "Spawn Black Hole").Press();
Run(0.5f);
Report("after spawning a second hole in the same place (they merge)");

Element<FloatElement>(page, "Strength").Increase();
Element<EnumElement>(page, "Gravity").Press();
Element<BoolElement>(page.Pages.First(p => p.Name == "Eating"), "Grow When Eating").Toggle();
Console.WriteLine($"-- settings saved to {MelonPreferences.FilePath}:");
// ReadAllText throws FileNotFoundException if none of the presses above has saved the file.
Console.WriteLine(File.ReadAllText(MelonPreferences.FilePath).Trim());
Console.WriteLine("-- the lens uses the scene texture: " +
    (GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset).supportsCameraOpaqueTexture);

Element<FunctionElement>(page, "Despawn All").Press();
Run(0.1f);
Report("after Despawn All");
mod.OnDeinitializeMelon();
