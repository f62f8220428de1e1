using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// my first vertexformat normal and texture
    /// </summary>
    public struct VertexS
    {
        /// <summary>
        /// position in the world
        /// </summary>
        public Vector3 position;               // position in the world

        /// <summary>
        /// normal
        /// </summary>
        public Vector3 normal;                 // ropr lighting

        /// <summary>
        /// tecture Coord
        /// </summary>
        public Vector2 texture0;               // tetxure coord

        /// <summary>
        /// Format for Direct3D
        /// </summary>
        public static VertexFormats Format 
        { 
            get
            {
                // Used for fixed-function drawing; like the declaration below, it describes all
                // three fields.
                return (VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1);
            }
        }

        /// <summary>
        /// constructor of a vertex
        /// </summary>
        public VertexS(float x, float y, float z,
                      float nx, float ny, float nz,
                      float tu, float tv)
        {
            // Field order here fixes the memory layout that the offsets below depend on.
            position = new Vector3(x, y, z);
            normal = new Vector3(nx, ny, nz);
            texture0 = new Vector2(tu, tv);
        }

        /// <summary>
        /// format dor dirct3D 9.0
        /// </summary>
        public static VertexElement[] GetVertexElements
        {
            get
            {
                // Offsets follow the field order: position 0 to 11, normal 12 to 23, texture 24 to
                // 31, a 32 byte stride.
                return
                    new VertexElement[]
                    {
                        new VertexElement(0, 0, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.Position, 0),
                        new VertexElement(0, 12, DeclarationType.Float3, 
                                DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                        new VertexElement(0, 24, DeclarationType.Float2, 
                                DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                        VertexElement.VertexDeclarationEnd
                    };
            }
        }
    }
}
