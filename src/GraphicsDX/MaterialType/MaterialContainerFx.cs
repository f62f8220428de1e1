/*
 * Material classes that send Direct3D material colours and textures to an effect's parameters.
 * Each subclass loads its data from an ExtendedMaterial in init. AddEffect looks up effect handles
 * by semantic name and stores the effect. In apply, each level sets its own parameters and then
 * calls base.apply, so the chain ends in MaterialContainerFX.apply, which calls UpdateParameter
 * after every level has set its values. Until AddEffect runs, with the handles left unset, apply
 * sends nothing. dispose releases the textures each level created.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX.MaterialType
{
    public abstract class MaterialContainerFX : MaterialContainer
    {
        /// <summary>
        /// Set only through AddEffect and null until then; apply skips UpdateParameter while it is
        /// null.
        /// </summary>
        protected EffectDX myEffect;
        public EffectDX MyEffect
        {
            get { return myEffect; }
        }

        public virtual void AddEffect(EffectDX effect)
        {
            myEffect = effect;
        }
        public override void apply(DeviceDX dev)
        {
            if(myEffect!=null)
                myEffect.UpdateParameter();
        }
    }

    /// <summary>
    /// Base for the effect materials below: init and dispose do nothing here, so subclasses can
    /// call base without side effects, and apply passes straight to the effect update.
    /// </summary>
    public class EmptyMaterialFX : MaterialContainerFX
    {
        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
        }

        public override void apply(DeviceDX dev)
        {
            base.apply(dev);
        }
        public override void dispose()
        {
        }
    }

    public class UntexturedMaterialFX : EmptyMaterialFX
    {
        /// <summary>
        /// Colours copied from the Direct3D material by init and sent to the effect on every apply;
        /// the public setters let callers change them between calls.
        /// </summary>
        protected Vector4 ambient, diffuse, specular;
        protected float specularPower;
        protected Vector4 emissive;
        /// <summary>
        /// Parameter handles found by semantic in AddEffect; a null handle makes apply skip that
        /// value.
        /// </summary>
        private EffectHandle h_ambient, h_diffuse, h_specular, h_specularPower, h_emissive;
        public Vector4 Ambient
        {
            get { return ambient; }
            set { ambient = value; }
        }

        public Vector4 Diffuse
        {
            get { return diffuse; }
            set { diffuse = value; }
        }

        public Vector4 Specular
        {
            get { return specular; }
            set { specular = value; }
        }

        public float SpecularPower
        {
            get { return specularPower; }
            set { specularPower = value; }
        }
        public Vector4 Emissive
        {
            get { return emissive; }
            set { emissive = value; }
        }
        public EffectHandle H_ambient
        {
            get { return h_ambient; }
            set { h_ambient = value; }
        }
        public EffectHandle H_diffuse
        {
            get { return h_diffuse; }
            set { h_diffuse = value; }
        }
        public EffectHandle H_specular
        {
            get { return h_specular; }
            set { h_specular = value; }
        }
        public EffectHandle H_specularPower
        {
            get { return h_specularPower; }
            set { h_specularPower = value; }
        }
        public EffectHandle H_emissive
        {
            get { return h_emissive; }
            set { h_emissive = value; }
        }

        /// <summary>
        /// Copies each colour's R, G, B and A into X, Y, Z and W. The Direct3D material colours are
        /// System.Drawing.Color values with byte channels, so each component lies in 0 to 255;
        /// opaque white gives (255, 255, 255, 255).
        /// </summary>
        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            ambient = new Vector4(mate.Material3D.Ambient.R, mate.Material3D.Ambient.G,
               mate.Material3D.Ambient.B, mate.Material3D.Ambient.A);
            diffuse = new Vector4(mate.Material3D.Diffuse.R, mate.Material3D.Diffuse.G,
               mate.Material3D.Diffuse.B, mate.Material3D.Diffuse.A);
            specular = new Vector4(mate.Material3D.Specular.R, mate.Material3D.Specular.G,
                mate.Material3D.Specular.B, mate.Material3D.Specular.A);
            emissive = new Vector4(mate.Material3D.Emissive.R, mate.Material3D.Emissive.G,
                mate.Material3D.Emissive.B, mate.Material3D.Emissive.A);
            // SpecularSharpness becomes the value sent under the effect semantic Power.
            specularPower = mate.Material3D.SpecularSharpness;
        }
        /// <summary>
        /// Looks up all five colour handles on the given effect before base stores it, so a
        /// material given another effect gets handles for that effect.
        /// </summary>
        public override void AddEffect(EffectDX effect)
        {
            this.h_ambient = effect.GetHandleBySemantic("Ambient");
            this.h_diffuse = effect.GetHandleBySemantic("Diffuse");
            this.h_specular = effect.GetHandleBySemantic("Specular");
            this.h_specularPower = effect.GetHandleBySemantic("Power");
            this.h_emissive = effect.GetHandleBySemantic("Emissive");
            base.AddEffect(effect);
        }
        /// <summary>
        /// Sets the colour parameters before base.apply so they are in place when UpdateParameter
        /// runs at the end of the chain.
        /// </summary>
        public override void apply(DeviceDX dev)
        {
            if (h_ambient!=null)
                MyEffect.SetValue(h_ambient, ambient);
            if (h_diffuse!=null)
            MyEffect.SetValue(h_diffuse, diffuse);
            if (h_specular !=null)
            MyEffect.SetValue(h_specular, specular);
            if (h_specularPower != null)
            MyEffect.SetValue(h_specularPower, specularPower);
            if (h_emissive!=null)
            MyEffect.SetValue(h_emissive, emissive);
            base.apply(dev);
        }
        public override void dispose()
        {
        }
    }

    public class TexturedMaterialFX : UntexturedMaterialFX
    {
        private Texture tex;
        private EffectHandle h_tex;
        public Texture Tex
        {
            get { return tex; }
            set { tex = value; }
        }

        public EffectHandle H_tex
        {
            get { return h_tex; }
            set { h_tex = value; }
        }

        /// <summary>
        /// Loads the base texture after the colours. tex is cleared first, so a material with no
        /// texture file sends null to BaseTex. An empty texturePath uses the file name as given;
        /// otherwise the two are joined with a backslash, e.g. data and rock.png give
        /// data\rock.png.
        /// </summary>
        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            tex = null;
            if (mate.TextureFilename == null)
                return;
            if (texturePath == "")
                tex = TextureUtility.CreateTexture2D(dev, mate.TextureFilename);
            else
                tex = TextureUtility.CreateTexture2D(dev, texturePath + "\\" + mate.TextureFilename);
        }
        /// <summary>
        /// Adds the BaseTex handle to the five colour handles fetched by the base.
        /// </summary>
        public override void AddEffect(EffectDX effect)
        {
            base.AddEffect(effect);
            h_tex = effect.GetHandleBySemantic("BaseTex");
        }
        /// <summary>
        /// Sets BaseTex first; the base then sets the colours and finally updates the effect.
        /// </summary>
        public override void apply(DeviceDX dev)
        {
            if (h_tex != null)
                MyEffect.SetValue(h_tex, tex);
           
            base.apply(dev);
        }
        /// <summary>
        /// The base dispose does nothing, so this releases only the texture created in init.
        /// </summary>
        public override void dispose()
        {
            base.dispose();
            if (tex != null)
                tex.Dispose();
        }
    }
    public class BumpTexturedMaterialFx : TexturedMaterialFX
    {
        private Texture normalMap = null;
        private EffectHandle h_texN;
        public Texture NormalMap
        {
            get { return normalMap; }
            set { normalMap = value; }
        }
        public EffectHandle H_texN
        {
            get { return h_texN; }
            set { h_texN = value; }
        }

        /// <summary>
        /// Builds the normal map's file name from the base texture name by cutting its last four
        /// characters, which drops a dot and three-letter extension, and adding N.dds; rock.png
        /// becomes rockN.dds in the same folder. A texture name shorter than four characters makes
        /// Substring throw.
        /// </summary>
        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            normalMap = null;
            if (mate.TextureFilename == null)
                return;
            if (texturePath == "")
                normalMap = TextureUtility.CreateTexture2D(dev, mate.TextureFilename.Substring(0, mate.TextureFilename.Length - 4) + "N.dds");
            else
                normalMap = TextureUtility.CreateTexture2D(dev, texturePath + "\\" + mate.TextureFilename.Substring(0, mate.TextureFilename.Length - 4) + "N.dds");
        }
        /// <summary>
        /// Fetches NormalTex on top of BaseTex and the colour handles set up by the base chain.
        /// </summary>
        public override void AddEffect(EffectDX effect)
        {
            base.AddEffect(effect);
            h_texN = effect.GetHandleBySemantic("NormalTex");
        }
        public override void apply(DeviceDX dev)
        {
            if (h_texN != null)
                MyEffect.SetValue(h_texN, normalMap);
          
            base.apply(dev);
        }
        /// <summary>
        /// Releases the base texture through base.dispose first, then the normal map.
        /// </summary>
        public override void dispose()
        {
            base.dispose();
            if (normalMap != null)
                normalMap.Dispose();
        }
    }

    /// <summary>
    /// Works like TexturedMaterialFX but builds on EmptyMaterialFX, so it sends only BaseTex and no
    /// colour parameters.
    /// </summary>
    public class TexturedFX : EmptyMaterialFX
    {
        private Texture tex;
        private EffectHandle h_tex;
        public Texture Tex
        {
            get { return tex; }
            set { tex = value; }
        }

        public EffectHandle H_tex
        {
            get { return h_tex; }
            set { h_tex = value; }
        }

        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            tex = null;
            if (mate.TextureFilename == null)
                return;
            if (texturePath == "")
                tex = TextureUtility.CreateTexture2D(dev, mate.TextureFilename);
            else
                tex = TextureUtility.CreateTexture2D(dev, texturePath + "\\" + mate.TextureFilename);
        }
        public override void AddEffect(EffectDX effect)
        {
            h_tex = effect.GetHandleBySemantic("BaseTex");
            base.AddEffect(effect);
        }
        public override void apply(DeviceDX dev)
        {
            if (h_tex != null)
                MyEffect.SetValue(h_tex, tex);
            
            base.apply(dev);
        }
        public override void dispose()
        {
            base.dispose();
            if (tex != null)
                tex.Dispose();
        }
    }
}
