/*
 * Gives the mod's audio sources the same output mixer group that the player's rig already uses.
 * Route asks FindGroup for a group and assigns it only when one is found. FindGroup caches the
 * group together with the rig it came from, and scans the rig again only when the rig's native
 * pointer changes.
 */
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow.Audio;
using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Data;
using Il2CppSLZ.Marrow.Zones;
using Il2CppSLZ.Marrow.SceneStreaming;
using Il2CppSLZ.Marrow.Utilities;
using Il2CppSLZ.Marrow.Warehouse;
using Il2CppSLZ.Marrow.VisualEffects;
using Il2CppSLZ.Bonelab;

namespace Cydetra.BlackHole
{
    /// <summary>
    /// Routes the black hole's own sounds through BONELAB's mixer, so they follow the in-game volume
    /// sliders and audio effect settings.
    /// </summary>
    internal static class Audio
    {
        /// <summary>
        /// Cached group and the rig it was read from. They are replaced together, and _group stays
        /// null when that rig had no source with a group.
        /// </summary>
        static UnityEngine.Audio.AudioMixerGroup _group;
        static RigManager _groupRig;

        public static void Route(UnityEngine.AudioSource source)
        {
            UnityEngine.Audio.AudioMixerGroup group = FindGroup();
            // With no group found, the source keeps whatever output it already had.
            if (group != null) source.outputAudioMixerGroup = group;
        }

        /// <summary>
        /// Borrow the group off the player's own rig: the first audio source on it that has a mixer group
        /// gives the one to use. Re-checked when the rig changes (level load).
        /// </summary>
        static UnityEngine.Audio.AudioMixerGroup FindGroup()
        {
            RigManager rig = BoneLib.Player.RigManager;
            // With no rig, for example between levels, the last cached group is returned
            // unchanged, possibly null.
            if (rig == null) return _group;

            // Compared by native pointer rather than by wrapper reference.
            if (_groupRig != null && _groupRig.Pointer == rig.Pointer)
                return _group;

            _groupRig = rig;
            _group = null;
            // Inactive children are included, so a disabled source on the rig can still supply the
            // group.
            foreach (UnityEngine.AudioSource source in rig.GetComponentsInChildren<UnityEngine.AudioSource>(true))
            {
                if (source.outputAudioMixerGroup != null)
                {
                    _group = source.outputAudioMixerGroup;
                    break;
                }
            }
            return _group;
        }
    }
}
