// Stand-in for Unity's rendering side: renderers and materials that keep the values set on them,
// line renderers, particle systems that count what they emit, lights, cameras, the animator's
// bone lookup, and the Universal Render Pipeline settings objects. Nothing is drawn.
namespace UnityEngine
{
    public sealed class Material : Object
    {
        readonly Dictionary<string, object> _values = new();

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            mainTextureScale = source.mainTextureScale;
            foreach (var kv in source._values) _values[kv.Key] = kv.Value;
        }

        public Vector2 mainTextureScale { get; set; }
        public void SetFloat(string property, float value) => _values[property] = value;
        public void SetColor(string property, Color value) => _values[property] = value;
        public float GetFloat(string property) => _values.TryGetValue(property, out var v) ? (float)v : 0f;
    }

    public class Renderer : Component
    {
        Material _instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; } = new Material(null);

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material => _instance ??= new Material(sharedMaterial);

        internal override Component CloneComponent()
        {
            var copy = (Renderer)base.CloneComponent();
            copy._instance = null;
            return copy;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[2];

        public float widthMultiplier { get; set; } = 1f;
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        internal override Component CloneComponent()
        {
            var copy = (LineRenderer)base.CloneComponent();
            copy._positions = (Vector3[])_positions.Clone();
            return copy;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int emitted { get; private set; }

        public struct EmitParams
        {
            public bool applyShapeToPosition;
            public Vector3 position;
            public Vector3 velocity;
        }

        public void Play(bool withChildren) => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        /// <summary>
        /// Emit only adds count to emitted and ignores the params. Unity spawns that many particles
        /// with the given position and velocity.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => emitted += count;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
    }

    /// <summary>
    /// Camera.main here is the first enabled camera on an active object in scene order, with no tag
    /// check. Unity requires the "MainCamera" tag.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera in the scene.</summary>
        public static Camera main =>
            GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.Own<Camera>()).FirstOrDefault(c => c.enabled);
    }

    public enum HumanBodyBones { LeftHand = 17, RightHand = 18, LeftMiddleProximal = 30, RightMiddleProximal = 45 }

    public sealed class Animator : Behaviour
    {
        public Dictionary<HumanBodyBones, Transform> Bones { get; } = new();
        public bool isHuman => Bones.Count > 0;
        public Transform GetBoneTransform(HumanBodyBones bone) => Bones.TryGetValue(bone, out var t) ? t : null;
    }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : Object { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        /// <summary>
        /// This stub always returns the default pipeline. Unity returns the quality level's
        /// pipeline when one is set.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum Downsampling { None, _2xBilinear, _4xBox, _4xBilinear }

    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public bool supportsCameraOpaqueTexture { get; set; }
        public bool supportsCameraDepthTexture { get; set; }
        public Downsampling m_OpaqueDownsampling { get; set; } = Downsampling._2xBilinear;
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
    }
}
