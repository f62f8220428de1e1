/*
 * Builds a stencil shadow volume from a mesh and supplies the device states for drawing it.
 * SetOriginalMesh must run first, storing a clone of the source mesh; UpdateMesh then keeps the
 * edges of faces on the light's side that no second such face cancels, and extrudes each into a
 * quad of two triangles in a reusable array that Render draws. The static methods only set device
 * states: SetStencilFront then SetStencilBack count volume faces in two passes, SetTwoSideStencil
 * does both in one, SetStencilShadow passes where the count is at least one, and RecoverSetting
 * switches stencil and blending off.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace IxneBex.GraphicsDX
{
    public class StencilShadowMeshDX
    {
        /// <summary>
        /// Clone read by UpdateMesh; it stays null until SetOriginalMesh runs, so UpdateMesh needs
        /// that call first.
        /// </summary>
        private MeshDX<MaterialType.EmptyMaterial> myMesh;
        /// <summary>
        /// Six vertices per silhouette edge; UpdateMesh enlarges it when the edges need more.
        /// </summary>
        private Vector3[] m_pVertices = new Vector3[32000];
        /// <summary>
        /// Count of entries of m_pVertices filled by the last UpdateMesh; Render draws only these,
        /// however long the array is.
        /// </summary>
        private int numVertices = 0;
        public void SetOriginalMesh<T>(MeshDX<T> m,DeviceDX dev) where T : MaterialType.MaterialContainer, new()
        {
            // The shadow mesh is a VertexS copy of the source with 16-bit indices, which UpdateMesh
            // reads unsigned, so any vertex format works.
            myMesh = new MeshDX<MaterialType.EmptyMaterial>(dev, m.MyMesh, new VertexDeclaration(dev.device, VertexS.GetVertexElements));
        }
        /// <summary>
        /// The light vector sets both which faces count and the extrusion: each far point is the
        /// edge point minus ten times the light vector, so the volume length scales with its
        /// magnitude.
        /// </summary>
        public void UpdateMesh(Vector3 light)
        {
            numVertices = 0;

            VertexS[] vertices = myMesh.LockVertexBuffer<VertexS>();
            ushort[] indices = myMesh.LockIndexBuffer<ushort>();
            ushort[] edges;

            int faceCount = myMesh.FaceCount;
            int numEdges = 0;

            // Worst case: every face adds three edges of two indices each, so 100 faces need 600
            // slots.
            edges = new ushort[faceCount * 6];
            for (int i = 0; i < faceCount; i++)
            {
                ushort v0 = indices[3 * i];
                ushort v1 = indices[3 * i + 1];
                ushort v2 = indices[3 * i + 2];
                Vector3 vec0 = vertices[v0].position;
                Vector3 vec1 = vertices[v1].position;
                Vector3 vec2 = vertices[v2].position;
                Vector3 edge12 = vec2 - vec1;
                Vector3 edge01 = vec1 - vec0;
                // Face normal from the two edge vectors; faces whose normal has a non-negative dot
                // product with the light vector contribute their edges.
                Vector3 norm = Vector3.Cross(edge12, edge01);
                if (Vector3.Dot(norm, light) >= 0.0f)
                {
                    AddEdge(ref edges, ref numEdges, v0, v1);
                    AddEdge(ref edges, ref numEdges, v1, v2);
                    AddEdge(ref edges, ref numEdges, v2, v0);
                }
            }
            // Growth replaces the array without copying, which is fine because it is fully
            // refilled below; 6000 edges need 36000 entries, more than the initial 32000.
            if (6 * numEdges > m_pVertices.Length)
                m_pVertices = new Vector3[6 * numEdges];
            for (int i = 0; i < numEdges; i++)
            {
                Vector3 start = vertices[edges[2 * i]].position;
                Vector3 end = vertices[edges[2 * i + 1]].position;
                Vector3 farStart = start - Vector3.Multiply(light, 10);
                Vector3 farEnd = end - Vector3.Multiply(light, 10);
                // Two triangles per edge: (start, end, farStart) and (end, farEnd, farStart) form
                // the side quad.
                m_pVertices[numVertices] = start; numVertices++;
                m_pVertices[numVertices] = end; numVertices++;
                m_pVertices[numVertices] = farStart; numVertices++;
                m_pVertices[numVertices] = end; numVertices++;
                m_pVertices[numVertices] = farEnd; numVertices++;
                m_pVertices[numVertices] = farStart; numVertices++;
            }
            myMesh.UnlockVertexBuffer();
            myMesh.UnlockIndexBuffer();
        }
        /// <summary>
        /// Toggles an edge: if it is already listed in either direction, a second face shares it,
        /// so it is removed by moving the last edge into its slot; otherwise it is appended. Edges
        /// listed twice cancel, leaving the outline of the kept faces.
        /// </summary>
        private void AddEdge(ref ushort[] edges, ref int numEdges, ushort v0, ushort v1)
        {
            for (int i = 0; i < numEdges; i++)
            {
                if ((edges[2 * i] == v0 && edges[2 * i + 1] == v1)
                    || (edges[2 * i] == v1 && edges[2 * i + 1] == v0))
                {
                    // With a single edge the match is the last one, so there is nothing to move.
                    if (numEdges > 1)
                    {
                        edges[2 * i] = edges[2 * (numEdges - 1)];
                        edges[2 * i + 1] = edges[2 * (numEdges - 1) + 1];
                    }
                    numEdges--;
                    return;
                }
            }

            edges[2 * numEdges] = v0;
            edges[2 * numEdges + 1] = v1;
            numEdges++;
        }
        /// <summary>
        /// Disables depth writes, passes every fragment through the stencil test and increments on
        /// depth pass; blending Zero and One leaves the color buffer unchanged.
        /// </summary>
        public static void SetStencilFront(DeviceDX dev)
        {
            dev.device.RenderState.ZBufferWriteEnable = false;
            dev.device.RenderState.StencilEnable = true;
            dev.device.RenderState.StencilFunction = Compare.Always;
            dev.device.RenderState.StencilZBufferFail = StencilOperation.Keep;
            dev.device.RenderState.StencilFail = StencilOperation.Keep;
            dev.device.RenderState.ReferenceStencil = 1;
            dev.device.RenderState.StencilPass = StencilOperation.Increment;
            dev.device.RenderState.AlphaBlendEnable = true;
            dev.device.RenderState.SourceBlend = Blend.Zero;
            dev.device.RenderState.DestinationBlend = Blend.One;
        }
        /// <summary>
        /// Changes only the cull mode and the pass operation, so it relies on the other states
        /// SetStencilFront left set.
        /// </summary>
        public static void SetStencilBack(DeviceDX dev)
        {
            dev.device.RenderState.CullMode = Cull.Clockwise;
            dev.device.RenderState.StencilPass = StencilOperation.Decrement;
        }
        /// <summary>
        /// StencilFunction LessEqual with reference 1 passes where 1 is at most the stored count;
        /// blending DestinationColor and Zero multiplies the drawn color into the framebuffer.
        /// </summary>
        public static void SetStencilShadow(DeviceDX dev)
        {
            dev.device.RenderState.ShadeMode = ShadeMode.Flat;
            dev.device.RenderState.CullMode = Cull.CounterClockwise;
            dev.device.RenderState.ZBufferWriteEnable = true;
            dev.device.RenderState.StencilEnable = false;
            dev.device.RenderState.AlphaBlendEnable = false;
            dev.device.RenderState.ZBufferEnable = false;
            dev.device.RenderState.StencilEnable = true;
            dev.device.RenderState.AlphaBlendEnable = true;
            dev.device.RenderState.SourceBlend = Blend.DestinationColor;
            dev.device.RenderState.DestinationBlend = Blend.Zero;
            dev.device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            dev.device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            dev.device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            dev.device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            dev.device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
            dev.device.TextureState[0].AlphaOperation= TextureOperation.Modulate;
            dev.device.RenderState.ReferenceStencil = 1;
            dev.device.RenderState.StencilFunction = Compare.LessEqual;
            dev.device.RenderState.StencilPass = StencilOperation.Keep;
        }
        /// <summary>
        /// Resets just these three states; cull mode, shade mode, depth writes and texture states
        /// keep their last values.
        /// </summary>
        public static void RecoverSetting(DeviceDX dev)
        {
            dev.device.RenderState.ZBufferEnable = true;
            dev.device.RenderState.StencilEnable = false;
            dev.device.RenderState.AlphaBlendEnable = false;
        }
        /// <summary>
        /// One-pass variant: clockwise faces increment and counter-clockwise faces decrement, so
        /// culling is turned off to send both through.
        /// </summary>
        public static void SetTwoSideStencil(DeviceDX dev)
        {
            dev.device.RenderState.ZBufferWriteEnable = false;
            dev.device.RenderState.StencilEnable = true;
            dev.device.RenderState.StencilFunction = Compare.Always;
            dev.device.RenderState.StencilZBufferFail = StencilOperation.Keep;
            dev.device.RenderState.StencilFail = StencilOperation.Keep;
            dev.device.RenderState.ReferenceStencil = 1;
            dev.device.RenderState.StencilPass = StencilOperation.Increment;
            dev.device.RenderState.TwoSidedStencilMode = true;
            dev.device.RenderState.CounterClockwiseStencilPass = StencilOperation.Decrement;
            dev.device.RenderState.AlphaBlendEnable = true;
            dev.device.RenderState.SourceBlend = Blend.Zero;
            dev.device.RenderState.DestinationBlend = Blend.One;
            dev.device.RenderState.CullMode = Cull.None;
        }
        /// <summary>
        /// Call this for last pass
        /// </summary>
        /// <param name="dev"></param>
        public void Render(DeviceDX dev)
        {
            // The volume is drawn from the CPU array, not the clone, so UpdateMesh must have run
            // for numVertices to be current; each three vertices make one triangle.
            dev.device.VertexFormat = PositionVertex.Format;
            dev.device.DrawUserPrimitives(PrimitiveType.TriangleList, numVertices / 3, m_pVertices);
        }
    }
}
