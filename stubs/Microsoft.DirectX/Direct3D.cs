// Stand-in for Managed DirectX 9's Direct3D (namespace Microsoft.DirectX.Direct3D): the device,
// its states, colours and materials, textures, render to surface, vertex declarations and the
// adapter manager. Direct3D is a renderer and is not rebuilt: nothing is drawn. The device keeps
// the states, lights, textures and material it is given so they can be read back, and draws,
// scenes and presents do nothing. Manager answers for one stand-in adapter (see its comment).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
    public enum LightType { Directional }
    public enum Compare { Less, LessEqual, Always }
    public enum StencilOperation { Keep, Increment, Decrement }
    public enum Blend { Zero, One, DestinationColor }
    public enum Cull { None, Clockwise, CounterClockwise }
    public enum ShadeMode { Flat, Gouraud }
    public enum TextureArgument { Diffuse, TextureColor }
    public enum TextureOperation { Modulate }
    [Flags]
    public enum VertexFormats { Position = 1, Normal = 2, Texture1 = 4 }
    public enum PrimitiveType { TriangleList }
    public enum Format { X8R8G8B8, A8R8G8B8, R5G6B5, A16B16G16R16F }
    public enum DepthFormat { D16, D24S8 }
    public enum ResourceType { Surface, Textures }
    [Flags]
    public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2 }
    public enum Pool { Default, Managed }
    public enum Filter { None }
    public enum MultiSampleType { None, TwoSamples }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    /// <summary>
    /// Render states, remembered as set; they start at Direct3D's defaults.
    /// </summary>
    public class RenderStates
    {
        public bool Lighting, SpecularEnable, StencilEnable, AlphaBlendEnable, TwoSidedStencilMode;
        public bool ZBufferEnable = true, ZBufferWriteEnable = true;
        public Compare StencilFunction = Compare.Always;
        public StencilOperation StencilZBufferFail, StencilFail, StencilPass, CounterClockwiseStencilPass;
        public int ReferenceStencil;
        public Blend SourceBlend = Blend.One, DestinationBlend = Blend.Zero;
        public Cull CullMode = Cull.CounterClockwise;
        public ShadeMode ShadeMode = ShadeMode.Gouraud;
    }

    public class Light
    {
        public LightType Type;
        public Vector3 Direction;
        public Color Diffuse, Specular;
        public bool Enabled;

        /// <summary>
        /// Sends the light to the device; the stand-in's light already is the device's.
        /// </summary>
        public void Update() { }
    }

    public class TextureStage
    {
        public TextureArgument ColorArgument1, ColorArgument2, AlphaArgument1, AlphaArgument2;
        public TextureOperation ColorOperation, AlphaOperation;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
    }

    public class Device
    {
        public readonly PresentParameters PresentationParameters;
        public readonly RenderStates RenderState = new RenderStates();
        public readonly Light[] Lights = { new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light() };
        public readonly TextureStage[] TextureState = { new TextureStage(), new TextureStage(), new TextureStage(), new TextureStage(), new TextureStage(), new TextureStage(), new TextureStage(), new TextureStage() };
        public readonly Transforms Transform = new Transforms();
        public Material Material;
        public VertexFormats VertexFormat;
        private readonly BaseTexture[] textures = new BaseTexture[8];

        /// <summary>
        /// Only the window check and the presentation parameters are kept. The adapter, device type
        /// and flags are ignored and no device is created, so unlike Direct3D's constructor this
        /// one never fails on an unsupported adapter or setting.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            if (renderWindow == null)
                throw new ArgumentNullException("renderWindow");
            PresentationParameters = presentationParameters;
        }

        public void SetTexture(int stage, BaseTexture texture)
        {
            textures[stage] = texture;
        }

        public BaseTexture GetTexture(int stage)
        {
            return textures[stage];
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public struct ColorValue
    {
        public float Red, Green, Blue, Alpha;

        public ColorValue(float red, float green, float blue, float alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>
        /// Channels from 0 to 255, stored from 0 to 1.
        /// </summary>
        public ColorValue(int red, int green, int blue, int alpha)
            : this(red / 255f, green / 255f, blue / 255f, alpha / 255f)
        {
        }

        internal Color ToColor()
        {
            return Color.FromArgb((int)Math.Round(Alpha * 255), (int)Math.Round(Red * 255), (int)Math.Round(Green * 255), (int)Math.Round(Blue * 255));
        }
    }

    /// <summary>
    /// Fixed-function material; each colour reads and writes both as a Color and as a ColorValue.
    /// </summary>
    public struct Material
    {
        public ColorValue AmbientColor, DiffuseColor, SpecularColor, EmissiveColor;
        public float SpecularSharpness;

        public Color Ambient
        {
            get { return AmbientColor.ToColor(); }
            set { AmbientColor = new ColorValue(value.R, value.G, value.B, value.A); }
        }

        public Color Diffuse
        {
            get { return DiffuseColor.ToColor(); }
            set { DiffuseColor = new ColorValue(value.R, value.G, value.B, value.A); }
        }

        public Color Specular
        {
            get { return SpecularColor.ToColor(); }
            set { SpecularColor = new ColorValue(value.R, value.G, value.B, value.A); }
        }

        public Color Emissive
        {
            get { return EmissiveColor.ToColor(); }
            set { EmissiveColor = new ColorValue(value.R, value.G, value.B, value.A); }
        }
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    public abstract class BaseTexture : IDisposable
    {
        /// <summary>
        /// Dispose does nothing here, whereas in Direct3D it releases the texture's underlying
        /// resource.
        /// </summary>
        public void Dispose() { }
    }

    public struct SurfaceDescription
    {
        public int Width, Height;
        public Format Format;
    }

    public class Surface : IDisposable
    {
        public void Dispose() { }
    }

    public class Texture : BaseTexture
    {
        private readonly SurfaceDescription description;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            description.Width = width;
            description.Height = height;
            description.Format = format;
        }

        /// <summary>
        /// The level argument is ignored, so every level reports the constructor's size. In
        /// Direct3D each further mip level halves the width and height, so only level 0 would
        /// match.
        /// </summary>
        public SurfaceDescription GetLevelDescription(int level)
        {
            return description;
        }

        /// <summary>
        /// Each call returns a new Surface that is tied to nothing. In Direct3D the result is the
        /// texture's own level, so drawing into it changes the texture.
        /// </summary>
        public Surface GetSurfaceLevel(int level)
        {
            return new Surface();
        }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Reads the file; its pixels are not decoded, since nothing is drawn.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile)
        {
            File.ReadAllBytes(srcFile);
            // The texture always describes a 0x0 A8R8G8B8 image, whatever the file holds.
            // Direct3D's loader takes the size and format from the image and fails on a file it
            // cannot decode; here only a file that cannot be read throws.
            return new Texture(device, 0, 0, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
        }
    }

    /// <summary>
    /// Draws into a surface; nothing is rendered.
    /// </summary>
    public class RenderToSurface : IDisposable
    {
        public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthStencilFormat) { }
        public void BeginScene(Surface surface, Viewport viewport) { }
        public void EndScene(Filter mipFilter) { }
        public void Dispose() { }
    }

    public enum DeclarationType { Float2, Float3, Unused }
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage { Position, Normal, TextureCoordinate, Tangent, BiNormal }

    public struct VertexElement
    {
        public short Stream, Offset;
        public DeclarationType DeclarationType;
        public DeclarationMethod DeclarationMethod;
        public DeclarationUsage DeclarationUsage;
        public byte UsageIndex;

        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, 0, 0);

        public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod, DeclarationUsage declUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            DeclarationType = declType;
            DeclarationMethod = declMethod;
            DeclarationUsage = declUsage;
            UsageIndex = usageIndex;
        }

        internal int Size
        {
            get { return DeclarationType == DeclarationType.Float2 ? 8 : DeclarationType == DeclarationType.Float3 ? 12 : 0; }
        }
    }

    public class VertexDeclaration
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(Device device, VertexElement[] elements)
        {
            this.elements = elements;
        }

        public VertexElement[] GetDeclaration()
        {
            return (VertexElement[])elements.Clone();
        }
    }

    public class DisplayMode
    {
        public int Width, Height, RefreshRate;
        public Format Format;
    }

    public class AdapterInformation
    {
        public DisplayMode[] SupportedDisplayModes;
        public DisplayMode CurrentDisplayMode;
    }

    public class RasterCaps
    {
        public bool SupportsFogTable, SupportsFogVertex;
    }

    public class Caps
    {
        public RasterCaps RasterCaps;
        public float MaxPointSize;
        public Version VertexShaderVersion, PixelShaderVersion;
    }

    /// <summary>
    /// One stand-in adapter: 640x480, 800x600 and 1024x768 in X8R8G8B8 and R5G6B5 at 60 Hz, the
    /// desktop in 1024x768 X8R8G8B8, caps of shader model 2.0 with a maximum point size of 64,
    /// table and vertex fog, the common 16 and 32 bit colour formats and both depth formats under
    /// a display format of those modes, and no multisampling.
    /// </summary>
    public static class Manager
    {
        private static readonly DisplayMode[] modes = ListModes();
        public static readonly AdapterInformation[] Adapters = { new AdapterInformation { SupportedDisplayModes = modes, CurrentDisplayMode = modes[4] } };

        private static DisplayMode[] ListModes()
        {
            int[] sizes = { 640, 480, 800, 600, 1024, 768 };
            Format[] formats = { Format.X8R8G8B8, Format.R5G6B5 };
            DisplayMode[] modes = new DisplayMode[6];
            for (int i = 0; i < modes.Length; i++)
                modes[i] = new DisplayMode { Width = sizes[i / 2 * 2], Height = sizes[i / 2 * 2 + 1], Format = formats[i % 2], RefreshRate = 60 };
            return modes;
        }

        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            return new Caps
            {
                RasterCaps = new RasterCaps { SupportsFogTable = true, SupportsFogVertex = true },
                MaxPointSize = 64,
                VertexShaderVersion = new Version(2, 0),
                PixelShaderVersion = new Version(2, 0)
            };
        }

        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
        {
            return IsDisplayFormat(adapterFormat) && (checkFormat == Format.X8R8G8B8 || checkFormat == Format.A8R8G8B8 || checkFormat == Format.R5G6B5);
        }

        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, DepthFormat checkFormat)
        {
            return IsDisplayFormat(adapterFormat) && usage == Usage.DepthStencil;
        }

        private static bool IsDisplayFormat(Format format)
        {
            return Array.Exists(modes, mode => mode.Format == format);
        }

        public static bool CheckDeviceMultiSampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultiSampleType multiSampleType)
        {
            return multiSampleType == MultiSampleType.None;
        }
    }
}
