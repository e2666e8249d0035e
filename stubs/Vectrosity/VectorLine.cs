// Stand-in for Vectrosity: a VectorLine holds its points and widths; nothing is drawn.
using System;
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        public string name;
        public Vector3[] points3;
        public Color color;
        public float lineWidth;
        public float[] widths;
        public bool smoothWidth;
        public bool active = true;

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width)
        {
            this.name = name;
            points3 = points;
            this.color = color;
            lineWidth = width;
        }

        public void Resize(int newCount) { Array.Resize(ref points3, newCount); }

        public void SetWidths(int[] lineWidths) { widths = Array.ConvertAll(lineWidths, w => (float)w); }

        public void MakeCircle(Vector3 origin, float radius, int segments)
        {
            for (int i = 0; i <= segments; i++)
            {
                float a = i * 2 * Mathf.PI / segments;
                points3[i] = new Vector3(origin.x + Mathf.Cos(a) * radius, origin.y + Mathf.Sin(a) * radius, origin.z);
            }
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Vectrosity, which renders the line.
        /// </summary>
        public void Draw3D() { }

        // the line's object goes: nothing drawn is kept, the reference is cleared
        public static void Destroy(ref VectorLine line)
        {
            line.active = false;
            line = null;
        }
    }
}
