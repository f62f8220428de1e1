/*
 * Checks the DeviceDX wrapper and its helpers against a Direct3D device that keeps every state it
 * is given, so each test can read the results back. Tests that need a device take one from
 * Fixture, then inspect the presentation parameters, the light and render states
 * SetDirectionalLight writes, the answers EnumerationDx gives for the single adapter Manager
 * reports, a RenderToTexture target rebuilt after Reset and Restore, and the TimerUtility clock.
 */
using System.Drawing;
using IxneBex.GraphicsDX;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace IxneBex.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DeviceIsWindowedWithStencilDepthBuffer()
        {
            DeviceDX dev = Fixture.Device();
            Assert.True(dev.device.PresentationParameters.Windowed);
            Assert.True(dev.device.PresentationParameters.EnableAutoDepthStencil);
            Assert.Equal(DepthFormat.D24S8, dev.device.PresentationParameters.AutoDepthStencilFormat);
        }

        [Fact]
        public void DirectionalLightIsNormalizedAndLightingOn()
        {
            DeviceDX dev = Fixture.Device();
            // The vector (0, -4, 3) has length 5, so the normalized direction stored in light 0 is
            // (0, -0.8, 0.6), checked to five decimal places.
            Vector3 light = new Vector3(0, -4, 3);
            DirectXShortCut.SetDirectionalLight(dev, light, true, Color.Red);
            Assert.True(dev.device.RenderState.Lighting);
            Assert.True(dev.device.RenderState.SpecularEnable);
            Light l = dev.device.Lights[0];
            Assert.Equal(LightType.Directional, l.Type);
            Assert.True(l.Enabled);
            Assert.Equal(-0.8f, l.Direction.Y, 5);
            Assert.Equal(0.6f, l.Direction.Z, 5);
            Assert.Equal(Color.Red, l.Diffuse);
            Assert.Equal(Color.Red, l.Specular);
            // The passed vector must still read -4 afterwards, so normalizing must not change the
            // caller's value.
            Assert.Equal(-4f, light.Y);
        }

        [Fact]
        public void DisplayModesAreMatchedOnEveryGivenField()
        {
            // The adapter lists only 640x480, 800x600 and 1024x768, each in X8R8G8B8 and R5G6B5 at
            // 60 Hz. A height of 601, the A8R8G8B8 format or 75 Hz therefore fail, while arguments
            // that are left out match any mode.
            Assert.True(EnumerationDx.CheckDisplayMode(800, 600));
            Assert.False(EnumerationDx.CheckDisplayMode(800, 601));
            Assert.True(EnumerationDx.CheckDisplayMode(1024, 768, Format.R5G6B5));
            Assert.False(EnumerationDx.CheckDisplayMode(1024, 768, Format.A8R8G8B8));
            Assert.True(EnumerationDx.CheckDisplayMode(640, 480, Format.X8R8G8B8, 60));
            Assert.False(EnumerationDx.CheckDisplayMode(640, 480, Format.X8R8G8B8, 75));
            Assert.True(EnumerationDx.GetAdapters().MoveNext());
        }

        [Fact]
        public void AdapterCapabilitiesAnswer()
        {
            // Manager reports vertex and pixel shader version 2.0, which EnumerationDx returns as
            // the float 2.0.
            Assert.Equal(2.0f, EnumerationDx.ReturnSupportedVertexShader());
            Assert.Equal(2.0f, EnumerationDx.ReturnSupportedPixelShader());
            Assert.True(EnumerationDx.CheckSurfaceSupport(Format.R5G6B5, ResourceType.Textures));
            // A16B16G16R16F is not among the formats CheckDeviceFormat accepts, so the check fails
            // with or without a depth format.
            Assert.False(EnumerationDx.CheckSurfaceSupport(Format.A16B16G16R16F, ResourceType.Textures, DepthFormat.D24S8));
            Assert.True(EnumerationDx.CheckRenderTargetSupport(Format.X8R8G8B8, ResourceType.Textures));
            Assert.False(EnumerationDx.CheckRenderTargetSupport(Format.A16B16G16R16F, ResourceType.Surface, DepthFormat.D16));
            // A8R8G8B8 is no display format: it is checked as the resource, under the desktop's.
            Assert.True(EnumerationDx.CheckSurfaceSupport(Format.A8R8G8B8, ResourceType.Textures));
            Assert.True(EnumerationDx.CheckSurfaceSupport(Format.A8R8G8B8, ResourceType.Surface, DepthFormat.D24S8));
            Assert.True(EnumerationDx.CheckRenderTargetSupport(Format.A8R8G8B8, ResourceType.Textures));
            Assert.True(EnumerationDx.CheckRenderTargetSupport(Format.A8R8G8B8, ResourceType.Textures, DepthFormat.D16));
            // Only MultiSampleType.None is accepted, so two samples are refused.
            Assert.True(EnumerationDx.CheckMultiSample(MultiSampleType.None));
            Assert.False(EnumerationDx.CheckMultiSample(MultiSampleType.TwoSamples));
            Assert.True(EnumerationDx.CheckFogSupport(true));
            Assert.True(EnumerationDx.CheckFogSupport(false));
            Assert.True(EnumerationDx.CheckPointSpriteSupport());
        }

        [Fact]
        public void RenderToTextureRebuildsTheSameTarget()
        {
            DeviceDX dev = Fixture.Device();
            RenderToTexture rt = new RenderToTexture(dev, 256, 128, Format.A8R8G8B8, true, DepthFormat.D16);
            SurfaceDescription before = rt.Target.GetLevelDescription(0);
            Assert.Equal(256, before.Width);
            Assert.Equal(128, before.Height);
            Assert.Equal(Format.A8R8G8B8, before.Format);
            rt.Begin();
            rt.End();
            Texture old = rt.Target;
            // Reset followed by Restore must build a new Texture object with the same 256x128
            // A8R8G8B8 description, and Begin and End must still work on it.
            rt.Reset();
            rt.Restore(dev);
            Assert.NotSame(old, rt.Target);
            Assert.Equal(before, rt.Target.GetLevelDescription(0));
            rt.Begin();
            rt.End();
        }

        [Fact]
        public void TimerCountsForward()
        {
            TimerUtility timer = new TimerUtility();
            float first = timer.GetTime();
            System.Threading.Thread.Sleep(20);
            // After a 20 ms sleep the interval must exceed 0.015, and a second GetTime must be
            // later than the first.
            Assert.True(timer.GetTimeIntervall() > 0.015f);
            Assert.True(timer.GetTime() > first);
        }
    }
}
