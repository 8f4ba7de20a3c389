// Stand-in for the CAD framework's maths (Brivelin.CyMath*): vectors, polygons, matrices, arcs and
// transforms with real arithmetic. Only the members that the parts call.
using System;
using System.Collections.Generic;
using Brivelin.CyMath.Geo2D;

namespace Brivelin.CyMath
{
    public static class Util
    {
        public const double Epsilon = 1e-9;
        public static double Round(double value) { return Math.Round(value, 6); }
        public static double Round(double value, int digits) { return Math.Round(value, digits); }
        public static int RoundToInt(double value) { return (int)Math.Round(value, MidpointRounding.AwayFromZero); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static double Max(double a, double b) { return Math.Max(a, b); }
        public static double Abs(double a) { return Math.Abs(a); }
        public static double Cos(double a) { return Math.Cos(a); }
        public static double Sin(double a) { return Math.Sin(a); }
        public static double Atan2(double y, double x) { return Math.Atan2(y, x); }
        public static bool NearZero(double a) { return Math.Abs(a) < Epsilon; }
    }

    [Serializable]
    public class Vector2
    {
        public double x, y;

        public Vector2() { }
        public Vector2(double x, double y) { this.x = x; this.y = y; }
        public Vector2(Vector3 v) : this(v.x, v.y) { }

        public double Angle { get { return Math.Atan2(y, x); } }
        public double Length { get { return Math.Sqrt(x * x + y * y); } }

        public void Translate(Vector2 offset) { x += offset.x; y += offset.y; }
        public void CopyValuesFrom(Vector2 source) { x = source.x; y = source.y; }
        public double GetDistanceTo(Vector2 other) { return (other - this).Length; }

        /// <summary>True when this point lies left of the line from a to b.</summary>
        public bool OnLeftSide(Vector2 a, Vector2 b) { return (b.x - a.x) * (y - a.y) - (b.y - a.y) * (x - a.x) > 0; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, double f) { return new Vector2(a.x * f, a.y * f); }
        public override string ToString() { return string.Format("({0:0.###}, {1:0.###})", x, y); }
    }

    [Serializable]
    public class Vector3
    {
        public double x, y, z;

        public static Vector3 unitZ { get { return new Vector3(0, 0, 1); } }
        public static Vector3 negativeUnitZ { get { return new Vector3(0, 0, -1); } }

        public Vector3() { }
        public Vector3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(Vector2 v, double z) : this(v.x, v.y, z) { }
        public Vector3(Vector3 v) : this(v.x, v.y, v.z) { }

        public double Length { get { return Math.Sqrt(Dot(this)); } }

        public void Translate(Vector3 offset) { x += offset.x; y += offset.y; z += offset.z; }
        public Vector3 Inverted() { return new Vector3(-x, -y, -z); }
        public double Dot(Vector3 v) { return x * v.x + y * v.y + z * v.z; }
        public Vector3 Normalized() { double l = Length; return l > 0 ? this * (1 / l) : new Vector3(this); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, double f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public override string ToString() { return string.Format("({0:0.###}, {1:0.###}, {2:0.###})", x, y, z); }
    }

    /// <summary>Affine 4x4 matrix applied to column vectors; PostConcat applies the argument after this.</summary>
    [Serializable]
    public class Matrix4
    {
        public double[,] m = { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };

        public static Matrix4 Scaling(double sx, double sy, double sz)
        {
            Matrix4 r = new Matrix4();
            r.m[0, 0] = sx; r.m[1, 1] = sy; r.m[2, 2] = sz;
            return r;
        }

        public static Matrix4 RotationZ(double angle)
        {
            Matrix4 r = new Matrix4();
            r.m[0, 0] = Math.Cos(angle); r.m[0, 1] = -Math.Sin(angle);
            r.m[1, 0] = Math.Sin(angle); r.m[1, 1] = Math.Cos(angle);
            return r;
        }

        public void PostConcat(Matrix4 after)
        {
            double[,] r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += after.m[i, k] * m[k, j];
            m = r;
        }

        public void PostTranslate(Vector3 t) { m[0, 3] += t.x; m[1, 3] += t.y; m[2, 3] += t.z; }

        public Vector3 Translation { get { return new Vector3(m[0, 3], m[1, 3], m[2, 3]); } }

        public Vector3 MultPoint(Vector3 p)
        {
            return new Vector3(m[0, 0] * p.x + m[0, 1] * p.y + m[0, 2] * p.z + m[0, 3],
                m[1, 0] * p.x + m[1, 1] * p.y + m[1, 2] * p.z + m[1, 3],
                m[2, 0] * p.x + m[2, 1] * p.y + m[2, 2] * p.z + m[2, 3]);
        }
    }

    /// <summary>Affine 3x4 matrix; a * b applies a first, then b.</summary>
    public class Matrix34
    {
        readonly Matrix4 matrix = new Matrix4();

        public static Matrix34 Translation(double x, double y, double z)
        {
            Matrix34 r = new Matrix34();
            r.matrix.PostTranslate(new Vector3(x, y, z));
            return r;
        }

        public static Matrix34 RotationZ(double angle)
        {
            Matrix34 r = new Matrix34();
            r.matrix.PostConcat(Matrix4.RotationZ(angle));
            return r;
        }

        public static Matrix34 operator *(Matrix34 a, Matrix34 b)
        {
            Matrix34 r = new Matrix34();
            r.matrix.PostConcat(a.matrix);
            r.matrix.PostConcat(b.matrix);
            return r;
        }

        public Vector2 MultPointUV(double x, double y, double z) { return new Vector2(matrix.MultPoint(new Vector3(x, y, z))); }
    }

    /// <summary>Rotation about Z followed by a translation.</summary>
    [Serializable]
    public class Transform3D
    {
        double rotation;
        Vector3 position = new Vector3();

        public Transform3D() { }
        public Transform3D(Transform3D source) { rotation = source.rotation; position = new Vector3(source.position); }

        public double RotationZ { get { return rotation; } }
        public Vector3 Position { get { return position; } }

        public void Reset() { rotation = 0; position = new Vector3(); }
        public void RotateZ(double angle) { rotation += angle; }
        public void Move(Vector3 offset) { position.Translate(offset); }
        public void MoveTo(Vector3 target) { position = new Vector3(target); }
        public void MoveTo(Vector2 target) { position = new Vector3(target, position.z); }
    }
}

namespace Brivelin.CyMath.Collections
{
    [Serializable]
    public class Transform3DList : List<Transform3D>
    {
        public Transform3DList() { }
        public Transform3DList(int capacity) : base(capacity) { }
    }
}

// Imported by the parts without a type of it in use.
namespace Brivelin.CyMath.Geo1D { internal static class Namespace { } }

namespace Brivelin.CyMath.Geo2D
{
    public class BBox2
    {
        public Vector2 min, max;
        public double Width { get { return max.x - min.x; } }
        public double Height { get { return max.y - min.y; } }
    }

    [Serializable]
    public class Poly2
    {
        readonly List<Vector2> points = new List<Vector2>();

        public bool Closed { get; set; }
        public List<Vector2> Points { get { return points; } }

        public void AddPoint(Vector2 point) { points.Add(point); }

        public void Translate(double dx, double dy)
        {
            foreach (Vector2 p in points)
                p.Translate(new Vector2(dx, dy));
        }

        public void Translate(Vector3 offset) { Translate(offset.x, offset.y); }

        public BBox2 GetBBox()
        {
            BBox2 box = new BBox2 { min = new Vector2(double.MaxValue, double.MaxValue), max = new Vector2(double.MinValue, double.MinValue) };
            foreach (Vector2 p in points)
            {
                box.min = new Vector2(Math.Min(box.min.x, p.x), Math.Min(box.min.y, p.y));
                box.max = new Vector2(Math.Max(box.max.x, p.x), Math.Max(box.max.y, p.y));
            }
            return box;
        }

        /// <summary>Centre of the bounding box.</summary>
        public Vector2 GetCenter()
        {
            BBox2 box = GetBBox();
            return (box.min + box.max) * 0.5;
        }

        /// <summary>Area centroid; the mean of the points for a polygon without area.</summary>
        public Vector2 GetCentroid()
        {
            double area = 0, cx = 0, cy = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 a = points[i], b = points[(i + 1) % points.Count];
                double cross = a.x * b.y - b.x * a.y;
                area += cross; cx += (a.x + b.x) * cross; cy += (a.y + b.y) * cross;
            }
            if (Util.NearZero(area))
            {
                Vector2 sum = new Vector2();
                foreach (Vector2 p in points)
                    sum = sum + p;
                return points.Count == 0 ? sum : sum * (1.0 / points.Count);
            }
            return new Vector2(cx / (3 * area), cy / (3 * area));
        }

        public bool IsPointInside(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>Elliptic arc around a centre with radii rx, ry from a start point to an end point (counter-clockwise).</summary>
    public class Arc2
    {
        readonly Vector2 center, start, end;
        readonly double rx, ry;

        public Arc2(Vector2 center, double rx, double ry, Vector2 start, Vector2 end)
        {
            this.center = center; this.rx = rx; this.ry = ry; this.start = start; this.end = end;
        }

        public Poly2 Discretize(bool closed)
        {
            double a0 = ParameterOf(start), a1 = ParameterOf(end);
            if (a1 <= a0)
                a1 += 2 * Math.PI;
            const int segments = 16;
            Poly2 poly = new Poly2 { Closed = closed };
            for (int i = 0; i <= segments; i++)
            {
                double a = a0 + (a1 - a0) * i / segments;
                poly.AddPoint(new Vector2(center.x + rx * Math.Cos(a), center.y + ry * Math.Sin(a)));
            }
            return poly;
        }

        double ParameterOf(Vector2 p)
        {
            return Math.Atan2((p.y - center.y) / (Util.NearZero(ry) ? 1 : ry), (p.x - center.x) / (Util.NearZero(rx) ? 1 : rx));
        }
    }
}

namespace Brivelin.CyMath.Geo3D
{
    public class Line3
    {
        public Vector3 p1, p2;

        public Line3(Vector3 p1, Vector3 p2) { this.p1 = p1; this.p2 = p2; }

        /// <summary>Foot of the perpendicular from the point onto the line.</summary>
        public Vector3 PerpendicularPoint(Vector3 point)
        {
            Vector3 d = p2 - p1;
            double len2 = d.Dot(d);
            return Util.NearZero(len2) ? new Vector3(p1) : p1 + d * ((point - p1).Dot(d) / len2);
        }
    }

    public class Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { Origin = origin; Direction = direction; }
        public Vector3 Origin { get; private set; }
        public Vector3 Direction { get; private set; }
    }

    public class Plane
    {
        public Plane(Vector3 point, Vector3 normal) { Point = point; Normal = normal; }
        public Vector3 Point { get; private set; }
        public Vector3 Normal { get; private set; }

        /// <summary>Where the ray meets the plane, or null when it runs parallel or away from it.</summary>
        public Vector3 Intersect(Ray ray)
        {
            double d = Normal.Dot(ray.Direction);
            if (Util.NearZero(d))
                return null;
            double t = Normal.Dot(Point - ray.Origin) / d;
            return t < 0 ? null : ray.Origin + ray.Direction * t;
        }
    }

    [Serializable]
    public class Poly3
    {
        readonly List<Vector3> points = new List<Vector3>();

        public Poly3() { }

        public Poly3(Poly2 poly, double z)
        {
            foreach (Vector2 p in poly.Points)
                points.Add(new Vector3(p, z));
        }

        public List<Vector3> Points { get { return points; } }

        public void Translate(Vector3 offset)
        {
            foreach (Vector3 p in points)
                p.Translate(offset);
        }

        public Poly2 ToPoly2()
        {
            Poly2 poly = new Poly2 { Closed = true };
            foreach (Vector3 p in points)
                poly.AddPoint(new Vector2(p));
            return poly;
        }

        /// <summary>Plane through the first point with the normal by Newell's method (counter-clockwise seen from above points up).</summary>
        public Plane GetPolygonPlane()
        {
            Vector3 n = new Vector3();
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 a = points[i], b = points[(i + 1) % points.Count];
                n.x += (a.y - b.y) * (a.z + b.z);
                n.y += (a.z - b.z) * (a.x + b.x);
                n.z += (a.x - b.x) * (a.y + b.y);
            }
            return new Plane(points[0], n.Normalized());
        }

        /// <summary>Whether the point lies inside the polygon seen from above (projected to XY).</summary>
        public bool IsPointInside(Vector3 point, bool includeBorder, bool projected)
        {
            return ToPoly2().IsPointInside(new Vector2(point));
        }
    }
}
