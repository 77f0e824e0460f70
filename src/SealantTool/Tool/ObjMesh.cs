/*
 * Parses a Wavefront OBJ text stream into a Unity Mesh. Load collects v, vt and vn lines,
 * fan-triangulates each f line, and turns every distinct corner string into one output vertex
 * through the local Corner function, so reused corners share a vertex. Negating X and reversing
 * each triangle's corner order go together to keep faces clockwise from outside in Unity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace SealantTool.Tool
{
    /// <summary>Minimal OBJ reader for the tool mesh: v/vt/vn indices, faces
    /// in any polygon size.</summary>
    internal static class ObjMesh
    {
        /// <summary>Reads an OBJ into a mesh — corners are deduplicated per OBJ index
        /// triple and every face is wound clockwise from outside.</summary>
        internal static Mesh Load(Stream stream, string name)
        {
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var corners = new Dictionary<string, int>();
            var vertices = new List<Vector3>();
            var vertexUvs = new List<Vector2>();
            var vertexNormals = new List<Vector3>();
            var indices = new List<int>();

            int Corner(string corner)
            {
                // The key is the raw corner text, so "4/2/7" seen again in another face returns
                // the same vertex index. OBJ indices start at 1, hence the -1.
                if (corners.TryGetValue(corner, out int found)) return found;
                var parts = corner.Split('/');
                vertices.Add(positions[int.Parse(parts[0]) - 1]);
                vertexUvs.Add(uvs[int.Parse(parts[1]) - 1]);
                vertexNormals.Add(normals[int.Parse(parts[2]) - 1]);
                return corners[corner] = vertices.Count - 1;
            }

            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Runs of spaces collapse, and blank lines are skipped; other line types, such
                    // as "#" comments, fall through the switch.
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    switch (parts[0])
                    {
                        case "v":
                            // Mirrored into Unity's left-handed space.
                            positions.Add(new Vector3(-F(parts[1]), F(parts[2]), F(parts[3])));
                            break;
                        case "vt": uvs.Add(new Vector2(F(parts[1]), F(parts[2]))); break;
                        case "vn": normals.Add(new Vector3(-F(parts[1]), F(parts[2]), F(parts[3]))); break;
                        case "f":
                            // Fan from the first corner: "f a b c d" gives i=2 and 3, emitting
                            // (c,b,a) and (d,c,a); a triangle face gives only (c,b,a).
                            for (var i = 2; i < parts.Length - 1; i++)
                            {
                                // Flip + reorder = clockwise from the outside.
                                indices.Add(Corner(parts[i + 1]));
                                indices.Add(Corner(parts[i]));
                                indices.Add(Corner(parts[1]));
                            }
                            break;
                    }
                }
            }

            var mesh = new Mesh { name = name };
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, vertexUvs);
            mesh.SetNormals(vertexNormals);
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateBounds();
            // Tangents are derived from the UVs and normals set above, so they must come after
            // them.
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// Invariant culture keeps "0.5" parsing the same on locales that use a decimal comma.
        /// </summary>
        private static float F(string value) => float.Parse(value, CultureInfo.InvariantCulture);
    }
}
