/*
 * Holds an untextured fixed-function Direct3D material: init copies it from a loaded
 * ExtendedMaterial and makes ambient match diffuse, the colour accessors edit or read it as
 * System.Drawing colours, and apply hands it to the device for later draws.
 */
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;


namespace IxneBex.GraphicsDX.MaterialType
{
    public class UntexturedMaterial : EmptyMaterial
    {
       /// <summary>
       /// The lighting colours and specular power live here, and apply pushes them to the device,
       /// so edits take effect only at the next apply.
       /// </summary>
       protected Microsoft.DirectX.Direct3D.Material mate;
       public Microsoft.DirectX.Direct3D.Material Mate {
			get{ return mate; }
			set{ mate = value; }
       }
	
       public void SetDiffuse(Color value){
			mate.DiffuseColor = new ColorValue(value.R, value.G, value.B, value.A);
       }
       /// <summary>
       /// Each float channel is scaled by 255 and truncated, so 0.5 reads back as 127; alpha is
       /// dropped, so the result is always opaque.
       /// </summary>
       public Color GetDiffuse(){
			return Color.FromArgb((int)(mate.DiffuseColor.Red * 255),
								  (int)(mate.DiffuseColor.Green * 255),
								  (int)(mate.DiffuseColor.Blue * 255));
       }

       public void SetSpecular(Color value){
			mate.SpecularColor = new ColorValue(value.R, value.G, value.B, value.A);
       }
       public Color GetSpecular(){
			return Color.FromArgb((int)(mate.SpecularColor.Red * 255),
								  (int)(mate.SpecularColor.Green * 255),
								  (int)(mate.SpecularColor.Blue * 255));
       }

       public void SetAmbient(Color value){
			mate.AmbientColor = new ColorValue(value.R, value.G, value.B, value.A);
       }
       public Color GetAmbient(){
			return Color.FromArgb((int)(mate.AmbientColor.Red * 255),
								  (int)(mate.AmbientColor.Green * 255),
								  (int)(mate.AmbientColor.Blue * 255));
       }

       public void SetEmissive(Color value){
			mate.EmissiveColor = new ColorValue(value.R, value.G, value.B, value.A);
       }
       public Color GetEmissive(){
			return Color.FromArgb((int)(mate.EmissiveColor.Red * 255),
								  (int)(mate.EmissiveColor.Green * 255),
								  (int)(mate.EmissiveColor.Blue * 255));
       }

       /// <summary>
       /// This sets SpecularSharpness, the exponent that makes specular highlights narrower as it
       /// grows.
       /// </summary>
       public void SetPower(float value){
			mate.SpecularSharpness = value;
       }
       public float GetPower(){
			return mate.SpecularSharpness;
       }

        #region override
        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            this.mate = mate.Material3D;
            // Ambient is overwritten with diffuse, so any ambient colour stored in the loaded
            // material is discarded.
            this.mate.AmbientColor = this.mate.DiffuseColor;
        }
        public override void apply(DeviceDX dev)
        {
			dev.device.Material = mate;
        }
		/// <summary>
		/// There is nothing to release here.
		/// </summary>
		public override void dispose()
		{
		}
        #endregion
    }
}
