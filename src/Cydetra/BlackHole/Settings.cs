/*
 * Declares the mod's saved preferences as MelonLoader entries in one category, and the enums for
 * disk quality and pointer hand. Init creates the category and every entry once; other code then
 * reads each entry's Value. Every field stays null until Init runs, so Init must come before any
 * read and before Save. Save writes the whole category to file. Steps turns the quality tier into
 * a ray-march step count.
 */
using MelonLoader;
using UnityEngine;

namespace Cydetra.BlackHole;

// Accretion-disk quality, which sets the ray-march step count.
public enum Quality { Low, Medium, High, Ultra }

// Which empty hand gets the beam.
public enum PointerHand { Both, Right, Left, Off }

internal static class Settings
{
    /// <summary>
    /// Holds every entry below, and Save writes through it, so Save needs Init to have run first.
    /// </summary>
    private static MelonPreferences_Category _category;

    public static MelonPreferences_Entry<Core.GravityMode> Mode;
    /// <summary>
    /// Several entries share one declaration, but Init still creates each one separately under its
    /// own identifier.
    /// </summary>
    public static MelonPreferences_Entry<float> Strength, Range, Size, Tilt;
    public static MelonPreferences_Entry<bool> EatObjects, EatLevelProps, Grow;
    public static MelonPreferences_Entry<bool> PullPlayer, Jets;
    public static MelonPreferences_Entry<float> PlayerPull, Doppler;
    public static MelonPreferences_Entry<Quality> RenderQuality;
    // Full-resolution scene copy while a black hole exists (the game uses half).
    public static MelonPreferences_Entry<bool> SharpLens;
    public static MelonPreferences_Entry<PointerHand> Hand;
    // Degrees the beam tilts up (+) or down (-).
    public static MelonPreferences_Entry<float> BeamAngle;

    public static void Init()
    {
        // The first argument is the stored section identifier and the second is the name shown to
        // the player.
        _category = MelonPreferences.CreateCategory("BlackHole", "Black Hole");

        // Each CreateEntry takes an identifier, a default, a display name and a description, and
        // only the identifier is stored. Renaming an identifier makes the saved value load under
        // the old key, so the entry falls back to its default.
        Mode = _category.CreateEntry("Mode", Core.GravityMode.Pull, "Gravity", "Pull, Off (looks only) or Repel (turns it into a white hole)");

        Strength = _category.CreateEntry("Strength", 1f, "Strength", "Gravity multiplier (0.25 to 5)");
        Range = _category.CreateEntry("Range", 25f, "Range", "Metres beyond which nothing is pulled");
        Size = _category.CreateEntry("Size", 1f, "Size", "Size multiplier for new and existing black holes");
        Tilt = _category.CreateEntry("Tilt", 10f, "Disk tilt", "Degrees the accretion disk is tilted toward you");

        EatObjects = _category.CreateEntry("EatObjects", true, "Eat objects", "Spawned objects and NPCs vanish at the edge");
        EatLevelProps = _category.CreateEntry("EatLevelProps", false, "Eat level props", "Also hide level-placed props (can break levels)");
        Grow = _category.CreateEntry("Grow", true, "Grow when eating", "Each meal makes it a little bigger, up to 2x");

        PullPlayer = _category.CreateEntry("PullPlayer", true, "Pull player", "Pull you too (you can never be swallowed)");
        PlayerPull = _category.CreateEntry("PlayerPull", 0.35f, "Player pull", "Strength on you, as a fraction (0 to 1)");

        Jets = _category.CreateEntry("Jets", true, "Jets", "Faint blue polar jets");
        Doppler = _category.CreateEntry("Doppler", 0.75f, "Doppler", "How much brighter the side spinning toward you is (0 to 1)");
        // The stored identifier here is "Quality", not the field name RenderQuality, and the step
        // counts quoted match the Steps switch.
        RenderQuality = _category.CreateEntry("Quality", Quality.High, "Quality", "Ray steps: Low 56, Medium 80, High 110, Ultra 160");
        SharpLens = _category.CreateEntry("SharpLens", true, "Sharp lens", "Full-resolution scene copy while a black hole exists (the game uses half)");

        // The stored identifier is "PointerHand", while the field is named Hand.
        Hand = _category.CreateEntry("PointerHand", PointerHand.Both, "Pointer hand", "Which empty hand shows the laser pointer");
        BeamAngle = _category.CreateEntry("BeamAngle", 0f, "Beam angle", "Tilts the hand laser up (+) or down (-), degrees");
    }

    /// <summary>
    /// Writes the current value of every entry in the category to the preferences file.
    /// </summary>
    public static void Save() => _category.SaveToFile(false);

    // Ray-march step count from the quality setting.
    public static int Steps => RenderQuality.Value switch
    {
        Quality.Low => 56,
        Quality.Medium => 80,
        Quality.Ultra => 160,
        _ => 110,
    };
}
