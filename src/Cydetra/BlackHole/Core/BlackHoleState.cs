/*
 * Holds the shared types of the field maths: the gravity mode, the kind of body being moved, and
 * FieldParams, a plain value bundle per hole that Field reads by in-reference.
 */
using UnityEngine;

namespace Cydetra.BlackHole.Core;

// How the field treats things.
public enum GravityMode { Pull, Off, Repel }

// What kind of body is being pulled.
public enum BodyKind { Prop, Npc, Player }

// Everything Field.Acceleration needs about one black hole, in world space.
public struct FieldParams
{
    public float GM;             // source strength
    public float Range;          // cutoff distance
    public float ShadowRadius;   // event horizon, metres
    /// <summary>
    /// Scales the swirl target speed before Field fades it out near the shadow.
    /// </summary>
    public float Swirl;          // fraction of infall diverted into orbit
    public float PlayerFactor;   // player pull as a fraction of prop pull
    public float MaxAccel;       // acceleration cap, m/s²
    public GravityMode Mode;
}
