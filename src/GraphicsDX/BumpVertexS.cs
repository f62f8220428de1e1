/*
 * BumpVertexS holds one vertex for bump-mapped lighting: a position, a normal, a tangent, a
 * binormal and a texture coordinate. GetVertexElements describes the same layout to Direct3D as a
 * single-stream vertex declaration, so the element offsets must keep matching the field order.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// vertex with bump coord
    /// </summary>
    public struct BumpVertexS
    {
        /// <summary>
        /// position in the w orld
        /// </summary>
        public Vector3 position;               // position in the world

        /// <summary>
        /// normal
        /// </summary>
        public Vector3 normal;                 // ropr lighting

        /// <summary>
        /// tangent
        /// </summary>
        public Vector3 tangent;                // ropr lighting

        /// <summary>
        /// binormal
        /// </summary>
        public Vector3 binormal;               // ropr lighting

        /// <summary>
        /// tecture Coord
        /// </summary>
        public Vector2 texture0;               // tetxure coord

        /// <summary>
        /// constructo
        /// </summary>
        public BumpVertexS(float x, float y, float z,
                      float nx, float ny, float nz,
                      float tanx, float tany, float tanz,
                      float bx, float by, float bz,
                      float tu, float tv)
        {
            // Each group of three floats becomes one vector, in parameter order; no vector is
            // normalized here.
            position = new Vector3(x, y, z);
            normal = new Vector3(nx, ny, nz);
            tangent = new Vector3(tanx, tany, tanz);
            binormal = new Vector3(bx, by, bz);
            texture0 = new Vector2(tu, tv);
        }

        ///<summary>
        /// query for format
        ///</summary>
        public static VertexElement[] GetVertexElements
        {
            // Builds a new array on every call.
            get
            {
                // Offsets follow the field order at 12 bytes per Float3: position 0, normal 12,
                // tangent 24, binormal 36, texture 48, giving 56 bytes per vertex. Reordering or
                // adding fields requires updating these offsets. VertexDeclarationEnd terminates
                // the list.
                return
                    new VertexElement[]
                    {
                        new VertexElement(0, 0, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.Position, 0),

                        new VertexElement(0, 12, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.Normal, 0),

                        new VertexElement(0, 24, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.Tangent, 0),

                        new VertexElement(0, 36, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.BiNormal, 0),

                        new VertexElement(0, 48, DeclarationType.Float2, 
                                DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),

                        VertexElement.VertexDeclarationEnd
                    };
            }
        }
    }
}
