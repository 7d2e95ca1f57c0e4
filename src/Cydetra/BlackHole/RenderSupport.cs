/*
 * Holds the pipeline asset and camera data settings from before they were changed for the black
 * hole's rendering, and writes them back on Restore. Each half writes back only if its object is
 * still alive, then drops the reference. Calling Restore again does nothing until the references
 * are set once more.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Cydetra.BlackHole;

/// <summary>
/// Keeps the render pipeline and camera settings as they were before they were overridden
/// for the black hole's rendering, and puts them back.
/// </summary>
internal static class RenderSupport
{
    // The values in place before they were overridden.
    private static UniversalRenderPipelineAsset _asset;
    private static bool _opaque;
    private static bool _depth;
    private static Downsampling _downsampling;
    private static UniversalAdditionalCameraData _camera;
    private static CameraOverrideOption _cameraColour;
    private static CameraOverrideOption _cameraDepth;

    /// <summary>
    /// Turns on the pipeline's opaque and depth textures (full resolution with Sharp Lens) and
    /// makes the main camera render them, first recording the values in place so Restore can
    /// put them back. Returns whether the scene texture is available.
    /// </summary>
    public static bool Ensure()
    {
        var asset = GraphicsSettings.currentRenderPipeline?.TryCast<UniversalRenderPipelineAsset>();
        if (asset == null) return false;
        if (!ReferenceEquals(asset, _asset))
        {
            RestorePipeline();
            _asset = asset;
            _opaque = asset.supportsCameraOpaqueTexture;
            _depth = asset.supportsCameraDepthTexture;
            _downsampling = asset.m_OpaqueDownsampling;
        }
        asset.supportsCameraOpaqueTexture = true;
        asset.supportsCameraDepthTexture = true;
        asset.m_OpaqueDownsampling = Settings.SharpLens.Value ? Downsampling.None : Downsampling._2xBilinear;

        var main = Camera.main;
        var camera = main != null ? main.GetComponent<UniversalAdditionalCameraData>() : null;
        if (camera != null)
        {
            if (!ReferenceEquals(camera, _camera))
            {
                RestoreCamera();
                _camera = camera;
                _cameraColour = camera.requiresColorOption;
                _cameraDepth = camera.requiresDepthOption;
            }
            camera.requiresColorOption = CameraOverrideOption.On;
            camera.requiresDepthOption = CameraOverrideOption.On;
        }
        return true;
    }

    /// <summary>
    /// Puts back the overridden pipeline and camera settings, if their objects still
    /// exist, and forgets both objects.
    /// </summary>
    public static void Restore()
    {
        RestorePipeline();
        RestoreCamera();
    }

    private static void RestorePipeline()
    {
        // An asset that has been collected is skipped rather than written to.
        if (_asset != null && !_asset.WasCollected)
        {
            _asset.supportsCameraOpaqueTexture = _opaque;
            _asset.supportsCameraDepthTexture = _depth;
            _asset.m_OpaqueDownsampling = _downsampling;
        }
        _asset = null;
    }

    private static void RestoreCamera()
    {
        if (_camera != null && !_camera.WasCollected)
        {
            _camera.requiresColorOption = _cameraColour;
            _camera.requiresDepthOption = _cameraDepth;
        }
        _camera = null;
    }
}
