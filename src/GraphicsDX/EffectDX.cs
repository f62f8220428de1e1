using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    ///<summary>
    /// wrapper class for effect support
    ///</summary>
    public class EffectDX
    {
        /// <summary>
        /// The wrapped effect; every method below forwards to it and fails if the constructor did
        /// not create it.
        /// </summary>
        private Effect myEffect;        //my effect object
        /// <summary>
        /// Kept in step with the effect's active technique by every SetTechnique call.
        /// </summary>
        private EffectHandle technique;//technique to use for rendering

        ///<summary>
        /// accessor for root effect
        ///</summary>
        public Effect Effect { get { return (myEffect); } }

        ///<summary>
        /// constructor
        ///</summary>
        public EffectDX(DeviceDX dev, string pathFile, out string error)
        {
            // Compile errors come back as text in error rather than as an exception from this
            // overload.
            myEffect = Effect.FromFile(dev.device, pathFile, null, null, "", ShaderFlags.None, null, out error);
            // On a non-empty error no technique is chosen, so the caller must check error before
            // using the object.
            if (error != "")
                return;
            // Technique 0 is the first one in the effect file; use SetTechnique to pick another.
            technique = myEffect.GetTechnique(0);
            myEffect.Technique = technique;
        }

        ///<summary>
        /// utlity constructor
        ///</summary>
        public EffectDX(DeviceDX dev, string pathFile)
        {
            // This overload gets no error text, so a failed compile is not reported through a
            // string.
            myEffect = Effect.FromFile(dev.device, pathFile, null, "", ShaderFlags.None, null);
            technique = myEffect.GetTechnique(0);
            myEffect.Technique = technique;
        }

        ///<summary>
        ///To allow to vary the value without recalling begin/end 
        ///</summary>
        public void UpdateParameter()
        {
            // Sends values set between BeginPass and EndPass to the device without ending the
            // pass.
            myEffect.CommitChanges();
        }

        ///<summary>
        ///Return a handle to the varible name 
        ///</summary>
        public EffectHandle GetHandle(string name)
        {
            // The null parent means the name is looked up among the effect's top-level parameters.
            return (myEffect.GetParameter(null, name));
        }

        ///<summary>
        ///Return a handle to the varible index
        ///</summary>
        public EffectHandle GetHandle(int index)
        {
            return (myEffect.GetParameter(null, index));
        }

        ///<summary>
        ///Return an handle to the semantic ( usage ) of the varible
        ///</summary>
        public EffectHandle GetHandleBySemantic(string name)
        {
            // Finds a top-level parameter by its semantic rather than its name.
            return (myEffect.GetParameterBySemantic(null, name));
        }

        ///<summary>
        ///Return description of the effect
        ///</summary>
        public EffectDescription GetDescription()
        {
            return (myEffect.Description);
        }

        ///<summary>
        ///Return a Description o a varible
        ///</summary>
        public ParameterDescription GetParameterDescription(EffectHandle handle)
        {
            return (myEffect.GetParameterDescription(handle));
        }

        ///<summary>
        ///Set the technique by hanlde 
        ///</summary>
        public void SetTechnique(EffectHandle technique)
        {
            this.technique = technique;
            myEffect.Technique = technique;
        }

        ///<summary>
        ///Set the technique by name
        ///</summary>
        public void SetTechnique(string name)
        {
            SetTechnique(myEffect.GetTechnique(name));
        }

        ///<summary>
        ///Return a pointer to a technique by name
        ///</summary>
        public EffectHandle GetTechnique(string name)
        {
            return (myEffect.GetTechnique(name));
        }

        ///<summary>
        ///Return a pointer to a technique by index
        ///</summary>
        public EffectHandle GetTechnique(int index)
        {
            return (myEffect.GetTechnique(index));
        }

        ///<summary>
        /// to ini the shader render ( used for each frame )
        ///</summary>
        public void Begin()
        {
            // FX.None lets the effect save and restore device state; the returned pass count is
            // not used here.
            myEffect.Begin(FX.None);
        }

        ///<summary>
        ///to finish shader rederind(used for each frame)
        /// must be usually to return to sofware rendering for more codes
        ///</summary>
        public void End()
        {
            // Every Begin must be matched by End before the next Begin.
            myEffect.End();
        }

        ///<summary>
        /// for rendering with many passes
        ///</summary>
        public void BeginPass(int i)
        {
            // Must sit between Begin and End, with i below the pass count of the current
            // technique.
            myEffect.BeginPass(i);
        }

        ///<summary>
        /// for rendering with many passes
        ///</summary>
        public void EndPass()
        {
            // Closes the pass opened by BeginPass before another pass begins.
            myEffect.EndPass();
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, BaseTexture value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, bool value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, int value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, float value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, bool[] value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, int[] value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, float[] value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader
        ///</summary>
        public void SetValue(EffectHandle handle, Vector4 value)
        {
            myEffect.SetValue(handle, value);
        }

        ///<summary>
        ///Helper function to pass certain data types to the shader.
        ///</summary>
        public void SetValue(EffectHandle handle, Vector4[] value)
        {
            myEffect.SetValue(handle, value);
        }
    }
}
