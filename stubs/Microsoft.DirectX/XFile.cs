// Stand-in for D3DX's .x file loader, text format only: the first Mesh object of the file with its
// faces (polygons fanned into triangles), MeshNormals, MeshTextureCoords and MeshMaterialList with
// inline Material objects and their TextureFilename. Vertices are laid out as position, normal and
// texture coordinate (32 bytes). Templates and other objects are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
    internal class XFile
    {
        private static readonly VertexElement[] Layout =
        {
            new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
            new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
            new VertexElement(0, 24, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
            VertexElement.VertexDeclarationEnd
        };

        private readonly List<string> tokens = new List<string>();
        private int next;

        private XFile(string text)
        {
            for (int i = 0; i < text.Length; )
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
                    while (i < text.Length && text[i] != '\n')
                        i++;
                else if ("{};,".IndexOf(c) >= 0)
                    tokens.Add(text[i++].ToString());
                else if (c == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    tokens.Add(text.Substring(i, end + 1 - i));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "{};,\"".IndexOf(text[i]) < 0)
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
            }
        }

        private string Next()
        {
            if (next >= tokens.Count)
                throw new InvalidDataException("unexpected end of the .x file");
            return tokens[next++];
        }

        /// <summary>
        /// The next number, skipping the separators between values.
        /// </summary>
        private float Number()
        {
            string token = Next();
            while (token == ";" || token == ",")
                token = Next();
            return float.Parse(token, CultureInfo.InvariantCulture);
        }

        private int Integer()
        {
            return (int)Number();
        }

        /// <summary>
        /// Reads an object's optional name and its opening brace.
        /// </summary>
        private void Open()
        {
            if (Next() != "{" && Next() != "{")
                throw new InvalidDataException("an object of the .x file has no opening brace");
        }

        /// <summary>
        /// Skips to the brace that closes the object opened last.
        /// </summary>
        private void Close()
        {
            for (int depth = 1; depth > 0; )
            {
                string token = Next();
                depth += token == "{" ? 1 : token == "}" ? -1 : 0;
            }
        }

        /// <summary>
        /// The next child object's type, or null at the brace that closes the current object.
        /// </summary>
        private string Child()
        {
            for (string token = Next(); ; token = Next())
            {
                if (token == "}")
                    return null;
                if (token == "{")
                    Close();
                else if (token != ";" && token != ",")
                    return token;
            }
        }

        public static Mesh Load(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            string text = File.ReadAllText(filename);
            if (!text.StartsWith("xof ") || text.Length < 16 || text.Substring(8, 4) != "txt ")
                throw new InvalidDataException(filename + " is not a text .x file");
            XFile file = new XFile(text.Substring(16));
            // Only the first Mesh object is read and the rest of the file is ignored, unlike D3DX,
            // which collapses every mesh in the file into one output mesh.
            while (file.next < file.tokens.Count)
            {
                string token = file.tokens[file.next++];
                if (token == "template")
                {
                    file.Open();
                    file.Close();
                }
                else if (token == "Mesh")
                    return file.ReadMesh(options, device, out materials);
            }
            throw new InvalidDataException(filename + " holds no mesh");
        }

        private Mesh ReadMesh(MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            Open();
            Vector3[] positions = new Vector3[Integer()];
            for (int v = 0; v < positions.Length; v++)
                positions[v] = new Vector3(Number(), Number(), Number());
            int[][] faces = new int[Integer()][];
            for (int f = 0; f < faces.Length; f++)
            {
                faces[f] = new int[Integer()];
                for (int k = 0; k < faces[f].Length; k++)
                    faces[f][k] = Integer();
            }
            Vector3[] normals = new Vector3[positions.Length];
            float[] uv = new float[2 * positions.Length];
            int[] faceMaterials = new int[faces.Length];
            List<ExtendedMaterial> list = new List<ExtendedMaterial>();
            for (string child = Child(); child != null; child = Child())
            {
                Open();
                if (child == "MeshNormals")
                {
                    Vector3[] vectors = new Vector3[Integer()];
                    for (int n = 0; n < vectors.Length; n++)
                        vectors[n] = new Vector3(Number(), Number(), Number());
                    int count = Integer();
                    for (int f = 0; f < count; f++)
                    {
                        int corners = Integer();
                        for (int k = 0; k < corners; k++)
                            normals[faces[f][k]] = vectors[Integer()];
                    }
                }
                else if (child == "MeshTextureCoords")
                {
                    int count = Integer();
                    for (int i = 0; i < 2 * count; i++)
                        uv[i] = Number();
                }
                else if (child == "MeshMaterialList")
                {
                    int count = Integer(), indexed = Integer();
                    for (int f = 0; f < indexed; f++)
                        faceMaterials[f] = Integer();
                    for (int f = indexed; f < faces.Length; f++)
                        faceMaterials[f] = faceMaterials[Math.Max(indexed - 1, 0)];
                    for (string material = Child(); material != null; material = Child())
                    {
                        Open();
                        if (material == "Material")
                            list.Add(ReadMaterial());
                        Close();
                    }
                    continue;
                }
                Close();
            }
            if (list.Count == 0)
            {
                ExtendedMaterial white = new ExtendedMaterial();
                white.Material3D.DiffuseColor = new ColorValue(1f, 1f, 1f, 1f);
                list.Add(white);
            }
            materials = list.ToArray();

            List<int> triangles = new List<int>();
            List<int> subsets = new List<int>();
            for (int f = 0; f < faces.Length; f++)
                for (int k = 1; k + 1 < faces[f].Length; k++)
                {
                    triangles.AddRange(new int[] { faces[f][0], faces[f][k], faces[f][k + 1] });
                    subsets.Add(faceMaterials[f]);
                }
            if (positions.Length > ushort.MaxValue)
                options |= MeshFlags.Use32Bit;
            Mesh mesh = new Mesh(subsets.Count, positions.Length, options, Layout, device);
            for (int v = 0; v < positions.Length; v++)
            {
                mesh.Write(v, 0, positions[v]);
                mesh.Write(v, 12, normals[v]);
                mesh.Write(v, 24, uv[2 * v], uv[2 * v + 1]);
            }
            for (int i = 0; i < triangles.Count; i++)
                mesh.SetIndex(i, triangles[i]);
            subsets.CopyTo(mesh.attributes);
            return mesh;
        }

        /// <summary>
        /// Face colour, power, specular and emissive colours, then an optional TextureFilename;
        /// the closing brace is left for the caller.
        /// </summary>
        private ExtendedMaterial ReadMaterial()
        {
            ExtendedMaterial material = new ExtendedMaterial();
            material.Material3D.DiffuseColor = new ColorValue(Number(), Number(), Number(), Number());
            material.Material3D.SpecularSharpness = Number();
            material.Material3D.SpecularColor = new ColorValue(Number(), Number(), Number(), 1f);
            material.Material3D.EmissiveColor = new ColorValue(Number(), Number(), Number(), 1f);
            for (string child = Child(); child != null; child = Child())
            {
                Open();
                if (child == "TextureFilename")
                {
                    string name = Next();
                    material.TextureFilename = name.Trim('"');
                }
                Close();
            }
            next--;
            return material;
        }
    }
}
