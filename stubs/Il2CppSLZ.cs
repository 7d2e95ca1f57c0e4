// Stand-in for the game's SLZ types the mod touches: the player's rig with its avatar, the hands
// and their controllers (trigger and haptics set or recorded by the host), pooled entities and
// NPC brains. The other namespaces the mod imports are empty here.
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public sealed class RigManager : MonoBehaviour
    {
        public Avatar avatar { get; set; }
    }

    public sealed class Avatar : MonoBehaviour
    {
        public Animator animator { get; set; }
    }

    public sealed class BaseController : MonoBehaviour
    {
        /// <summary>Whether the trigger is held; the host sets it.</summary>
        public bool PrimaryHeld { get; set; }
        public int HapticCount { get; private set; }

        public bool GetPrimaryInteractionButton() => PrimaryHeld;
        public void HapticAction(float delay, float duration, float frequency, float amplitude) => HapticCount++;
    }

    public sealed class Hand : MonoBehaviour
    {
        public BaseController Controller { get; set; }
        public GameObject m_CurrentAttachedGO { get; set; }
        public bool HasAttachedObject() => m_CurrentAttachedGO != null;
    }
}

namespace Il2CppSLZ.Marrow.Pool
{
    public sealed class Poolee : MonoBehaviour
    {
        /// <summary>Returns the entity to its pool, which leaves it inactive.</summary>
        public void Despawn() => gameObject.SetActive(false);
    }
}

namespace Il2CppSLZ.Marrow.AI
{
    public sealed class AIBrain : MonoBehaviour { }
}

namespace Il2CppSLZ.Marrow.Audio { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.Data { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.Zones { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.SceneStreaming { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.Utilities { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.Warehouse { internal static class Empty { } }
namespace Il2CppSLZ.Marrow.VisualEffects { internal static class Empty { } }
namespace Il2CppSLZ.Bonelab { internal static class Empty { } }
