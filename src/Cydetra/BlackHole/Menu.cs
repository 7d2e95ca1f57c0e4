/*
 * Builds the mod's in-game BoneMenu. A root page holds the spawn and despawn actions and the main
 * gravity settings, with sub-pages for eating, the player, the hand pointer and looks. Each
 * element starts at its preference's current value and sends every change through Set, which
 * stores and saves it at once. The spawn and despawn buttons call straight into the mod instance
 * passed to Build.
 */
using BoneLib.BoneMenu;
using Cydetra.BlackHole.Core;
using MelonLoader;
using UnityEngine;

namespace Cydetra.BlackHole;

internal static class Menu
{
    private static readonly Color Accent = new(1f, 0.58f, 0.25f);
    private static readonly Color Violet = new(0.68f, 0.45f, 1f);
    private static readonly Color Soft = new(0.85f, 0.85f, 0.9f);
    private static readonly Color Danger = new(1f, 0.35f, 0.3f);

    public static void Build(BlackHoleMod mod)
    {
        var root = BoneLib.BoneMenu.Page.Root.CreatePage("Black Hole", Accent, 0, true);

        root.CreateFunction("Spawn Black Hole", Accent, mod.SpawnInFront);
        root.CreateFunction("Despawn All", Danger, mod.DespawnAll);

        // Enum callbacks receive a plain Enum, so each value is cast back to its setting's own
        // type before it is stored.
        root.CreateEnum("Gravity", Accent, Settings.Mode.Value,
            v => Set(Settings.Mode, (GravityMode)v));
        // The three floats after the start value are step, minimum and maximum. Strength moves in
        // 0.25 steps from 0.25 to 5.
        root.CreateFloat("Strength", Accent, Settings.Strength.Value, 0.25f, 0.25f, 5f,
            v => Set(Settings.Strength, v));
        root.CreateFloat("Range (m)", Accent, Settings.Range.Value, 5f, 5f, 80f,
            v => Set(Settings.Range, v));
        root.CreateFloat("Size", Accent, Settings.Size.Value, 0.25f, 0.25f, 4f,
            v => Set(Settings.Size, v));

        var eat = root.CreatePage("Eating", Soft, 0, true);
        eat.CreateBool("Eat Objects", Soft, Settings.EatObjects.Value, v => Set(Settings.EatObjects, v));
        eat.CreateBool("Eat Level Props", Danger, Settings.EatLevelProps.Value, v => Set(Settings.EatLevelProps, v));
        eat.CreateBool("Grow When Eating", Soft, Settings.Grow.Value, v => Set(Settings.Grow, v));

        var player = root.CreatePage("Player", Soft, 0, true);
        player.CreateBool("Pull Player", Soft, Settings.PullPlayer.Value, v => Set(Settings.PullPlayer, v));
        // Player Pull can reach 0, which FixedStep treats the same as Pull Player off.
        player.CreateFloat("Player Pull", Soft, Settings.PlayerPull.Value, 0.05f, 0f, 1f,
            v => Set(Settings.PlayerPull, v));

        var hand = root.CreatePage("Hand Pointer", Violet, 0, true);
        hand.CreateEnum("Hand", Violet, Settings.Hand.Value, v => Set(Settings.Hand, (PointerHand)v));
        hand.CreateFloat("Beam Angle", Violet, Settings.BeamAngle.Value, 5f, -45f, 45f,
            v => Set(Settings.BeamAngle, v));

        var looks = root.CreatePage("Looks", Soft, 0, true);
        looks.CreateEnum("Quality", Soft, Settings.RenderQuality.Value, v => Set(Settings.RenderQuality, (Quality)v));
        looks.CreateBool("Sharp Lens", Soft, Settings.SharpLens.Value, v => Set(Settings.SharpLens, v));
        looks.CreateFloat("Disk Tilt", Soft, Settings.Tilt.Value, 5f, -90f, 90f, v => Set(Settings.Tilt, v));
        looks.CreateFloat("Doppler", Soft, Settings.Doppler.Value, 0.05f, 0f, 1f, v => Set(Settings.Doppler, v));
        looks.CreateBool("Jets", Soft, Settings.Jets.Value, v => Set(Settings.Jets, v));
    }

    /// <summary>Writes through to the file every time, so changes made in-game persist.</summary>
    private static void Set<T>(MelonPreferences_Entry<T> entry, T value)
    {
        try
        {
            // The value is assigned before saving, so if Save throws, the change still holds in
            // memory and only the write to file is missed, with a warning.
            entry.Value = value;
            Settings.Save();
        }
        catch (Exception e)
        {
            BlackHoleMod.Log.Warning($"Could not save setting {entry.Identifier}: {e.Message}");
        }
    }
}
