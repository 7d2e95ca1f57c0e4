/*
 * The player's share of the gravity step. PullPlayer lists the non-kinematic rigidbodies of the
 * player's rig, again whenever the rig changes or PlayerRefreshInterval has passed, and gives
 * each the summed player field of every hole, so the rig's bodies move together and the field's
 * safety floor keeps the player out of the hole.
 */
using BoneLib;
using Cydetra.BlackHole.Core;
using UnityEngine;

namespace Cydetra.BlackHole;

internal sealed partial class GravitySystem
{
    /// <summary>How often the player's bodies are listed again, seconds.</summary>
    private const float PlayerRefreshInterval = 1f;

    private void PullPlayer(List<BlackHoleInstance> holes)
    {
        var rig = Player.RigManager;
        if (rig == null)
        {
            _playerBodies.Clear();
            _playerRig = 0;
            return;
        }

        if (rig.Pointer != _playerRig || Time.time >= _nextPlayerRefresh)
        {
            _playerRig = rig.Pointer;
            _nextPlayerRefresh = Time.time + PlayerRefreshInterval;
            _playerBodies.Clear();
            foreach (var rb in rig.GetComponentsInChildren<Rigidbody>())
            {
                if (!rb.isKinematic) _playerBodies.Add(rb);
            }
        }

        foreach (var rb in _playerBodies)
        {
            if (rb == null || rb.WasCollected || rb.isKinematic) continue;
            var com = rb.worldCenterOfMass;
            var velocity = rb.velocity;
            var accel = Vector3.zero;
            for (var h = 0; h < holes.Count; h++)
            {
                accel += Field.Acceleration(com - holes[h].Position, velocity, _params[h], BodyKind.Player, holes[h].SpinAxis);
            }
            if (accel.sqrMagnitude > 1e-6f) rb.AddForce(accel, ForceMode.Acceleration);
        }
    }
}
