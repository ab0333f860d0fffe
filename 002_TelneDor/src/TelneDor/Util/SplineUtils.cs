/*
 * Builds a smooth curve through control points as a chain of cubic Hermite segments, and turns a
 * point list, such as that curve, into a flat strip mesh of a given width. Sampling uses a fixed
 * parameter step, or, when uniform, a step scaled by the curve's speed so points come out about
 * evenly spaced in distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelneDor.Util
{
    public class SplineUtils
    {
        public static Vector3[] GenerateSplinePoints(Vector3[] controlPoints, float step, bool uniform)
        {
            // Fewer than two points gives an empty array; exactly two come back as the same array,
            // a straight line with no sampling.
            if (controlPoints == null || controlPoints.Length < 2)
            {
                return new Vector3[0];
            }
            else if (controlPoints.Length == 2)
            {
                return controlPoints;
            }

            List<Vector3> points = new List<Vector3>();

            if (step <= 0)
            {
                step = 0.01f;
            }

            float t = 1;
            for(int i = 0; i < controlPoints.Length - 1; i++)
            {
                // get 4 control points around the path
                Vector3 p0, p1, p2, p3;
                // p0 and p2 are the segment's end positions, while p1 and p3 are its tangents:
                // half the difference of the two neighbours inside the curve, and the segment's
                // own chord at the first and last control point.
                p0 = controlPoints[i];
                // special case for start
                if (i > 0)
                {
                    p1 = 0.5f * (controlPoints[i+1] - controlPoints[i - 1]);
                }
                else
                {
                    p1 = controlPoints[i + 1] - controlPoints[i];
                }
                p2 = controlPoints[i + 1];
                // special case for end
                if (i < controlPoints.Length - 2)
                {
                    p3 = 0.5f * (controlPoints[i + 2] - controlPoints[i]);
                }
                else
                {
                    p3 = controlPoints[i + 1] - controlPoints[i];
                }

                // go along 4 control points and generate spline points     
                t -= 1;
                // t starts at 1 and each segment subtracts 1 from where the last one stopped, so
                // the overshoot carries over and spacing stays even across joins; with step 0.3
                // one segment samples 0, 0.3, 0.6 and 0.9, and the next begins at 0.2.
                while(t < 1)
                {
                    float fvt = 1; // speed;

                    // Dividing the step by the speed, the length of the curve's derivative, makes
                    // step a distance along the curve rather than a parameter increment.
                    if (uniform)
                    {
                        // fvt = derivative of main formula (vector left); magnitude(fvt) = speed
                        fvt = ( (6 * t * t - 6 * t) * p0 +
                           (3 * t * t - 4 * t + 1) * p1 +
                           (-6 * t * t + 6 * t) * p2 +
                           (3 * t * t - 2 * t) * p3 ).magnitude;
                    }

                    Vector3 point = (2 * t * t * t - 3 * t * t + 1) * p0 +
                                    (t * t * t - 2 * t * t + t) * p1 +
                                    (-2 * t * t * t + 3 * t * t) * p2 +
                                    (t * t * t - t * t) * p3;

                    points.Add(point);

                    t += step / fvt;
                }
            }

            // The loop stops before t reaches 1, so the last control point is appended to end the
            // curve exactly on it.
            points.Add(controlPoints[controlPoints.Length - 1]);

            return points.ToArray();
        }

        public static void GenerateGeometry(Vector3[] points, ref Mesh mesh, Vector3 normalDirection, float width)
        {
            Vector3[] vertices = new Vector3[2 * points.Length];
            Vector4[] tangents = new Vector4[2 * points.Length];
            Vector2[] uvs = new Vector2[2 * points.Length];
            // Each point gives a left and a right vertex, and each of the n-1 gaps gives two
            // triangles; 3 points make 6 vertices and 12 indices. At least two points are needed
            // because the last point looks back at the one before it.
            int[] triangles = new int[3 * (2 * points.Length - 2)];
            float unit = 1.0f / (points.Length - 1);
            for (int i = 0; i < points.Length; i++)
            {
                if (i == points.Length - 1)
                {
                    Vector3 v = Vector3.Cross(points[i] - points[i-1], normalDirection).normalized;
                    vertices[2 * i] = points[i] + v * width / 2;
                    vertices[2 * i + 1] = points[i] - v * width / 2;
                    tangents[2 * i] = (points[i] - points[i - 1]).normalized;
                    tangents[2 * i + 1] = tangents[2 * i];
                }
                else
                {
                    Vector3 v = Vector3.Cross(points[i + 1] - points[i], normalDirection).normalized;
                    vertices[2 * i] = points[i] + v * width / 2;
                    vertices[2 * i + 1] = points[i] - v * width / 2;
                    tangents[2 * i] = (points[i + 1] - points[i]).normalized;
                    tangents[2 * i + 1] = tangents[2 * i];
                }

                // u is i/(n-1), so with 4 points it runs 0, 1/3, 2/3 and 1; v is 0 on one edge and
                // 1 on the other.
                uvs[2 * i] = new Vector2(i * unit, 0);
                uvs[2 * i + 1] = new Vector2(i * unit, 1);

                if (i != points.Length - 1)
                {
                    triangles[6 * i] = 2 * i;
                    triangles[6 * i + 1] = 2 * i + 1;
                    triangles[6 * i + 2] = 2 * i + 3;

                    triangles[6 * i + 3] = 2 * i;
                    triangles[6 * i + 4] = 2 * i + 3;
                    triangles[6 * i + 5] = 2 * i + 2;
                }
            }

            // Clearing first drops the old triangles, so assigning fewer vertices cannot leave
            // them pointing past the new vertex array; normals are then rebuilt from the new
            // triangles.
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.tangents = tangents;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
        }
    }
}
