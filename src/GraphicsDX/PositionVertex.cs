/*
 * Describes a vertex that holds only a 3D position, both as a fixed-function format flag and as a
 * vertex declaration for drawing.
 */
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    public struct PositionVertex
    {
        public Microsoft.DirectX.Vector3 position;

        public static VertexFormats Format{
            get { return VertexFormats.Position; }
        }

        public PositionVertex(float x, float y, float z)
        {
            position = new Microsoft.DirectX.Vector3(x, y, z);
        }

        public static VertexElement[] GetVertexElements
        {
            get
            {
                // One Float3 position element in stream 0 at offset 0, then the end marker that
                // closes the declaration array.
                return new VertexElement[]
                {
                    new VertexElement(0,0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                    VertexElement.VertexDeclarationEnd
                };
            }
        }
    }
}
