/*
 * Record of one body: its kind, an ignore flag, and the entity, pool handle and level-prop flag
 * that meals copy.
 */
using Il2CppSLZ.Marrow.Pool;
using UnityEngine;

namespace Cydetra.BlackHole
{
    /// <summary>
    /// How a body is handled when it crosses an event horizon.
    /// </summary>
    sealed class BodyInfo
    {
        public Core.BodyKind Kind;
        public bool Ignore;
        public GameObject Entity;
        public Poolee Poolee;
        public bool LevelProp;
    }
}
