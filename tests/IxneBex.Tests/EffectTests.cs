/*
 * Exercises the effect wrapper, and the material and mesh classes built on it, against one small
 * effect source. Each test writes its effect text to a folder from Fixture.TempDir and loads it
 * through EffectDX on a Fixture device. It then checks what reaches the underlying Effect: handles
 * found by name, index or semantic, techniques and passes, stored values and error reporting. The
 * material tests call init, then AddEffect, then apply, and read back with Effect.GetValue what
 * apply pushed, so every expectation depends on which parameters Source declares.
 */
using System.IO;
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace IxneBex.Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Source has nine top-level parameters in declaration order: WorldViewProj, AmbientColor,
        /// DiffuseColor, Shine, BaseTexture, NormalTexture, Time, Dirs and BaseSampler; the struct,
        /// the functions and the #define add none. Lit has two passes and Flat has one. The tests
        /// look up Diffuse and LightDirs against DIFFUSE and LIGHTDIRS, so semantic lookup must
        /// ignore case. Time has no semantic, and no parameter is specular or emissive.
        /// </summary>
        private const string Source = @"// parameters with and without semantics, a struct, functions and two techniques
#define LIGHTS 2
float4x4 WorldViewProj : WorldViewProjection;
float4 AmbientColor : Ambient = {0.1, 0.1, 0.1, 1};
float4 DiffuseColor : DIFFUSE;
uniform float Shine : Power < string UIName = ""power""; > = 8;
texture BaseTexture : BaseTex;
texture NormalTexture : NormalTex;
float Time;
float4 Dirs[LIGHTS] : LIGHTDIRS;
sampler BaseSampler = sampler_state { Texture = <BaseTexture>; };
struct VSOut { float4 pos : POSITION; float2 uv : TEXCOORD0; };
VSOut VS(float4 pos : POSITION, float2 uv : TEXCOORD0)
{
    VSOut o;
    o.pos = mul(pos, WorldViewProj);
    o.uv = uv;
    if (uv.x < 0.5) { o.uv.y = 1; }
    return o;
}
float4 PS(float2 uv : TEXCOORD0) : COLOR { return tex2D(BaseSampler, uv) * DiffuseColor; }
/* two techniques */
technique Lit { pass P0 { VertexShader = compile vs_2_0 VS(); PixelShader = compile ps_2_0 PS(); } pass P1 { } }
technique Flat { pass Only { PixelShader = compile ps_2_0 PS(); } }
";

        /// <summary>
        /// Always writes to test.fx, so a second call on the same folder overwrites the previous
        /// effect, which BrokenEffectsReportTheirError relies on for its three sources.
        /// </summary>
        internal static string WriteEffect(string dir, string text)
        {
            string file = Path.Combine(dir, "test.fx");
            File.WriteAllText(file, text);
            return file;
        }

        internal static EffectDX Load(DeviceDX dev)
        {
            return new EffectDX(dev, WriteEffect(Fixture.TempDir(), Source));
        }

        [Fact]
        public void EffectFindsParametersAndTechniques()
        {
            DeviceDX dev = Fixture.Device();
            string error;
            // The overload with an out error reports problems in that string instead of throwing,
            // and an empty string means the load succeeded; the first technique, Lit, is then
            // current.
            EffectDX effect = new EffectDX(dev, WriteEffect(Fixture.TempDir(), Source), out error);
            Assert.Equal("", error);
            Assert.Same(effect.GetTechnique(0), effect.Effect.Technique);
            EffectDescription description = effect.GetDescription();
            Assert.Equal(9, description.Parameters);
            Assert.Equal(2, description.Techniques);

            // Index 0 is WorldViewProj and index 3 is Shine, following declaration order; a
            // semantic that no parameter has gives null rather than an exception.
            Assert.Same(effect.GetHandle("WorldViewProj"), effect.GetHandle(0));
            Assert.Same(effect.GetHandle("DiffuseColor"), effect.GetHandleBySemantic("Diffuse"));
            Assert.Null(effect.GetHandleBySemantic("Specular"));
            Assert.Same(effect.GetHandle("Dirs"), effect.GetHandleBySemantic("LightDirs"));
            ParameterDescription shine = effect.GetParameterDescription(effect.GetHandle(3));
            Assert.Equal("Shine", shine.Name);
            // The UIName annotation between the semantic and the initial value leaves the semantic
            // as Power.
            Assert.Equal("Power", shine.Semantic);
            Assert.Null(effect.GetParameterDescription(effect.GetHandle("Time")).Semantic);

            // SetTechnique takes either a name or a handle from GetTechnique, and both change the
            // underlying effect's current technique.
            effect.SetTechnique("Flat");
            Assert.Same(effect.GetTechnique(1), effect.Effect.Technique);
            effect.SetTechnique(effect.GetTechnique("Lit"));
            Assert.Same(effect.GetTechnique(0), effect.Effect.Technique);
        }

        [Fact]
        public void PassesFollowTheTechnique()
        {
            EffectDX effect = Load(Fixture.Device());
            effect.Begin();
            // Lit's passes are numbered 0 and 1, so pass 2 throws; after switching to Flat, which
            // has one pass, pass 1 throws as well.
            effect.BeginPass(1);
            effect.UpdateParameter();
            effect.EndPass();
            Assert.Throws<DirectXException>(() => effect.BeginPass(2));
            effect.End();
            effect.SetTechnique("Flat");
            effect.Begin();
            Assert.Throws<DirectXException>(() => effect.BeginPass(1));
            effect.End();
        }

        [Fact]
        public void SetValueStoresEachType()
        {
            EffectDX effect = Load(Fixture.Device());
            EffectHandle h = effect.GetHandle("Time");
            // Time is declared as a float, yet each value below comes back exactly as given, so
            // SetValue stores whatever type it is handed. The texture is made with a null device.
            Texture texture = new Texture(null, 1, 1, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            effect.SetValue(h, texture);
            Assert.Same(texture, effect.Effect.GetValue(h));
            effect.SetValue(h, true);
            Assert.Equal(true, effect.Effect.GetValue(h));
            effect.SetValue(h, 3);
            Assert.Equal(3, effect.Effect.GetValue(h));
            effect.SetValue(h, 2.5f);
            Assert.Equal(2.5f, effect.Effect.GetValue(h));
            effect.SetValue(h, new[] { true });
            Assert.Equal(new[] { true }, effect.Effect.GetValue(h));
            effect.SetValue(h, new[] { 1, 2 });
            Assert.Equal(new[] { 1, 2 }, effect.Effect.GetValue(h));
            effect.SetValue(h, new[] { 0.5f });
            Assert.Equal(new[] { 0.5f }, effect.Effect.GetValue(h));
            effect.SetValue(h, new Vector4(1, 2, 3, 4));
            Assert.Equal(new Vector4(1, 2, 3, 4), effect.Effect.GetValue(h));
            effect.SetValue(h, new[] { new Vector4(4, 3, 2, 1) });
            Assert.Equal(new[] { new Vector4(4, 3, 2, 1) }, effect.Effect.GetValue(h));
        }

        [Fact]
        public void BrokenEffectsReportTheirError()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            string error;
            // The technique's braces are never closed, so the error mentions braces and no Effect
            // is created.
            EffectDX unbalanced = new EffectDX(dev, WriteEffect(dir, "float4 Color : Diffuse;\ntechnique T { pass P {\n"), out error);
            Assert.Contains("braces", error);
            Assert.Null(unbalanced.Effect);
            new EffectDX(dev, WriteEffect(dir, "float4 Color : Diffuse;\n"), out error);
            Assert.Contains("no technique", error);
            // The constructor without an out error throws a DirectXException instead of reporting;
            // this source, like the one before it, declares no technique.
            Assert.Throws<DirectXException>(() => new EffectDX(dev, WriteEffect(dir, "float4 Color;\n")));
        }

        [Fact]
        public void UntexturedMaterialFXPushesTheHandlesTheEffectHas()
        {
            DeviceDX dev = Fixture.Device();
            UntexturedMaterialFX material = new UntexturedMaterialFX();
            // No texture name and an empty folder; the expected colours compare 0 to 255 values
            // with alpha 255, taken from what MaterialTests.Extended(null) builds.
            material.init(dev, MaterialTests.Extended(null), "");
            Assert.Equal(new Vector4(51, 102, 153, 255), material.Diffuse);
            Assert.Equal(new Vector4(255, 255, 255, 255), material.Specular);
            Assert.Equal(12f, material.SpecularPower);
            EffectDX effect = Load(dev);
            material.AddEffect(effect);
            Assert.Same(effect, material.MyEffect);
            // AmbientColor exists in Source, but there is no specular or emissive parameter, so
            // those handles stay null and apply must pass over them while still pushing diffuse,
            // ambient and specular power.
            Assert.Same(effect.GetHandle("AmbientColor"), material.H_ambient);
            Assert.Null(material.H_specular);
            Assert.Null(material.H_emissive);
            material.apply(dev);
            Assert.Equal(material.Diffuse, effect.Effect.GetValue(material.H_diffuse));
            Assert.Equal(material.Ambient, effect.Effect.GetValue(material.H_ambient));
            Assert.Equal(12f, effect.Effect.GetValue(material.H_specularPower));

            // An EmptyMaterialFX that was never initialised and has no effect must still apply
            // without throwing.
            new EmptyMaterialFX().apply(dev);
        }

        [Fact]
        public void TexturedEffectMaterialsPushTheirTextures()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            // rockN.dds is written next to rock.png; the bump material below finds it as its
            // normal map, and once it is deleted, init throws FileNotFoundException.
            File.WriteAllText(Path.Combine(dir, "rock.png"), "texture");
            File.WriteAllText(Path.Combine(dir, "rockN.dds"), "normal map");
            EffectDX effect = Load(dev);

            TexturedFX plain = new TexturedFX();
            plain.init(dev, MaterialTests.Extended("rock.png"), dir);
            plain.AddEffect(effect);
            plain.apply(dev);
            Assert.Same(plain.Tex, effect.Effect.GetValue(effect.GetHandleBySemantic("BaseTex")));
            // TexturedFX pushes its texture through the BaseTex semantic but leaves the Diffuse
            // parameter unset, so that value reads back null.
            Assert.Null(effect.Effect.GetValue(effect.GetHandleBySemantic("Diffuse")));

            BumpTexturedMaterialFx bump = new BumpTexturedMaterialFx();
            bump.init(dev, MaterialTests.Extended("rock.png"), dir);
            Assert.NotNull(bump.NormalMap);
            // The texture name may instead be a full path with an empty folder, and the normal map
            // is still found beside it.
            bump.init(dev, MaterialTests.Extended(Path.Combine(dir, "rock.png")), "");
            bump.AddEffect(effect);
            bump.apply(dev);
            Assert.NotNull(bump.NormalMap);
            Assert.Same(bump.Tex, effect.Effect.GetValue(bump.H_tex));
            Assert.Same(bump.NormalMap, effect.Effect.GetValue(bump.H_texN));
            Assert.Equal(bump.Diffuse, effect.Effect.GetValue(bump.H_diffuse));
            File.Delete(Path.Combine(dir, "rockN.dds"));
            Assert.Throws<FileNotFoundException>(() => bump.init(dev, MaterialTests.Extended("rock.png"), dir));
        }

        [Fact]
        public void MeshFXGivesItsMaterialsTheEffect()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            string file = XMeshTests.WriteXFile(dir, 2);
            EffectDX effect = Load(dev);
            // Passing the effect to the constructor hands it to the materials; after Draw,
            // material 1's texture sits in its H_tex parameter.
            MeshFX<TexturedMaterialFX> all = new MeshFX<TexturedMaterialFX>(dev, file, dir, effect);
            Assert.Same(effect, all.GetMaterial(0).MyEffect);
            Assert.Same(effect, all.GetMaterial(1).MyEffect);
            all.Draw(dev);
            Assert.Same(all.GetMaterial(1).Tex, effect.Effect.GetValue(all.GetMaterial(1).H_tex));

            MeshFX<UntexturedMaterialFX> one = new MeshFX<UntexturedMaterialFX>(dev, file, dir);
            // SetEffect with an index gives the effect to that material alone, so material 0 keeps
            // none.
            one.SetEffect(effect, 1);
            Assert.Null(one.GetMaterial(0).MyEffect);
            Assert.Same(effect, one.GetMaterial(1).MyEffect);

            // A mesh built from counts and a vertex declaration rather than a file still has a
            // material 0, which gets the effect only when one is passed.
            MeshFX<EmptyMaterialFX> blank = new MeshFX<EmptyMaterialFX>(dev, 4, 2, VertexS.GetVertexElements, effect);
            Assert.Same(effect, blank.GetMaterial(0).MyEffect);
            Assert.Null(new MeshFX<EmptyMaterialFX>(dev, 4, 2, VertexS.GetVertexElements).GetMaterial(0).MyEffect);
        }
    }
}
