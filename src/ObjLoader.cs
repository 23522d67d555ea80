/*
 * Reads a Wavefront OBJ into a Unity mesh for the body and builds offset shells from it. Load
 * keeps only vertex positions and faces, triangulates them, normalizes the vertices and computes
 * normals. Inflate reuses those normals to push a copy outward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace LuminousEntity
{
    internal static class ObjLoader
    {
        // Loads an OBJ: mirrors X, centers on X/Z, feet at Y = 0, unit length on Y.
        public static Mesh Load(string path)
        {
            List<Vector3> v = new List<Vector3>();
            List<int> tris = new List<int>();
            List<int> face = new List<int>();

            foreach (string raw in System.IO.File.ReadLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("v "))
                {
                    // Splitting on null separates on any whitespace. Negating X flips handedness,
                    // which is why the triangle winding is reversed below so that faces still
                    // point outward.
                    string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    v.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3])));
                }
                else if (line.StartsWith("f "))
                {
                    string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    face.Clear();
                    for (int i = 1; i < p.Length; i++)
                    {
                        // Only the position index before the first slash is used. OBJ indices are
                        // 1-based, and negative ones count back from the vertices read so far; for
                        // example, -1 with 10 vertices gives index 9.
                        int idx = int.Parse(p[i].Split('/')[0], CultureInfo.InvariantCulture);
                        face.Add(idx > 0 ? idx - 1 : v.Count + idx);
                    }
                    for (int i = 1; i + 1 < face.Count; i++) // fan, reversed winding
                    {
                        tris.Add(face[0]); tris.Add(face[i + 1]); tris.Add(face[i]);
                    }
                }
            }

            // Example: a Y range of 2 to 5 gives h = 3. Each vertex is shifted so the X/Z center
            // and lowest Y of the bounding box sit at the origin, then divided by 3.
            Vector3 min = v[0], max = v[0];
            foreach (Vector3 p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            float h = max.y - min.y;
            Vector3 origin = new Vector3((min.x + max.x) / 2f, min.y, (min.z + max.z) / 2f);
            for (int i = 0; i < v.Count; i++) v[i] = (v[i] - origin) / h;

            Mesh m = new Mesh { name = "LuminousEntityBody" };
            // 16-bit indices cannot address more vertices than this, so 32-bit indices are used.
            if (v.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(v);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Offsets every vertex along its normal by amount in mesh units; since Body is one unit
        /// tall, 0.04 is 4% of the final height.
        /// </summary>
        public static Mesh Inflate(Mesh src, float amount)
        {
            Vector3[] v = src.vertices, n = src.normals;
            for (int i = 0; i < v.Length; i++) v[i] += n[i] * amount;
            Mesh m = new Mesh
            {
                name = src.name + "_shell",
                indexFormat = src.indexFormat,
                vertices = v,
                triangles = src.triangles,
                normals = n
            };
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Uses the invariant culture so a decimal point parses the same under any system locale.
        /// </summary>
        private static float F(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
