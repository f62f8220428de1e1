using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// vertex with normal and a three component texture coord (sky box and terrain)
    /// </summary>
    public struct VertexT3
    {
        /// <summary>
        /// position in the world
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// normal
        /// </summary>
        public Vector3 normal;

        /// <summary>
        /// texture Coord
        /// </summary>
        public Vector3 texture0;

        /// <summary>
        /// constructor of a vertex
        /// </summary>
        public VertexT3(float x, float y, float z,
                      float nx, float ny, float nz,
                      float tu, float tv, float tw)
        {
            position = new Vector3(x, y, z);
            normal = new Vector3(nx, ny, nz);
            texture0 = new Vector3(tu, tv, tw);
        }

        /// <summary>
        /// format for direct3D 9.0
        /// </summary>
        public static VertexElement[] GetVertexElements
        {
            get
            {
                // Offsets follow the field order: position 0, normal 12, texture 24, a 36 byte
                // stride.
                return
                    new VertexElement[]
                    {
                        new VertexElement(0, 0, DeclarationType.Float3,
                                DeclarationMethod.Default, DeclarationUsage.Position, 0),
                        new VertexElement(0, 12, DeclarationType.Float3,
                                DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                        new VertexElement(0, 24, DeclarationType.Float3,
                                DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                        VertexElement.VertexDeclarationEnd
                    };
            }
        }
    }
}
