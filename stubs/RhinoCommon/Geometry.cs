// Stand-in for Rhino's API (RhinoCommon), not Rhino: plain, exact geometry with the members Array4D and
// its host call. Every object is a list of points that Transform moves; faces and edges index into it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        internal static Point3d Lerp(Point3d a, Point3d b, double t) => a + (b - a) * t;
        // "x,y,z" with at most 3 decimals; adding 0 turns -0 into 0.
        public override string ToString() =>
            string.Join(",", new[] { X, Y, Z }.Select(d => (Math.Round(d, 3) + 0.0).ToString(CultureInfo.InvariantCulture)));
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool Unitize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
    }

    public struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var p = points.ToList();
            double F(Func<Point3d, double> c, bool max) => p.Count == 0 ? double.NaN : max ? p.Max(c) : p.Min(c);
            Min = new Point3d(F(q => q.X, false), F(q => q.Y, false), F(q => q.Z, false));
            Max = new Point3d(F(q => q.X, true), F(q => q.Y, true), F(q => q.Z, true));
        }
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => Point3d.Lerp(Min, Max, 0.5);
        // Bottom 0-3 counter-clockwise from Min, then the top 4-7 above them.
        public Point3d[] GetCorners()
        {
            double[] x = { Min.X, Max.X, Max.X, Min.X }, y = { Min.Y, Min.Y, Max.Y, Max.Y }, z = { Min.Z, Max.Z };
            return Enumerable.Range(0, 8).Select(i => new Point3d(x[i % 4], y[i % 4], z[i / 4])).ToArray();
        }
    }

    // An affine 4x4 matrix: three rows of four, the bottom row being 0,0,0,1.
    public struct Transform
    {
        readonly double[] m;
        Transform(params double[] m) { this.m = m; }
        public static Transform Translation(Vector3d v) => new Transform(1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z);
        public static Transform Scale(Point3d anchor, double f) =>
            new Transform(f, 0, 0, anchor.X * (1 - f), 0, f, 0, anchor.Y * (1 - f), 0, 0, f, anchor.Z * (1 - f));
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            axis.Unitize();
            double s = Math.Sin(angleRadians), k = 1 - Math.Cos(angleRadians), x = axis.X, y = axis.Y, z = axis.Z;
            var r = new Transform(1 - k * (y * y + z * z), k * x * y - s * z, k * x * z + s * y, 0,
                                  k * x * y + s * z, 1 - k * (x * x + z * z), k * y * z - s * x, 0,
                                  k * x * z - s * y, k * y * z + s * x, 1 - k * (x * x + y * y), 0);
            var o = new Point3d();
            return Translation(center - o) * r * Translation(o - center);
        }
        // a * b applies b first.
        public static Transform operator *(Transform a, Transform b)
        {
            var m = new double[12];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++)
                    m[r * 4 + c] = a.m[r * 4] * b.m[c] + a.m[r * 4 + 1] * b.m[4 + c] + a.m[r * 4 + 2] * b.m[8 + c] + (c == 3 ? a.m[r * 4 + 3] : 0);
            return new Transform(m);
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            var m = t.m;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7],
                               m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
    }

    public abstract class GeometryBase
    {
        internal List<Point3d> P = new List<Point3d>();
        public GeometryBase Duplicate()
        {
            var g = (GeometryBase)MemberwiseClone();
            g.P = new List<Point3d>(P);
            return g;
        }
        /// <summary>
        /// The accurate flag is ignored in this stub, and the box is always that of the stored
        /// points; in RhinoCommon, passing false may give a looser, faster box.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(P);
        /// <summary>
        /// This stub always reports success; RhinoCommon can return false when the geometry cannot
        /// be transformed.
        /// </summary>
        public bool Transform(Transform xform)
        {
            P = P.Select(p => xform * p).ToList();
            return true;
        }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { P.Add(location); }
        public Point3d Location => P[0];
    }

    // Every stand-in curve is a polyline through its points.
    public abstract class Curve : GeometryBase
    {
        /// <summary>
        /// This stub always returns true, since every curve here is its points; RhinoCommon returns
        /// false for curves that are not polylines, such as arcs.
        /// </summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(P);
            return true;
        }
        /// <summary>
        /// All four tolerances are ignored here and the copy is exact; RhinoCommon approximates
        /// curved spans within them.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength) => new PolylineCurve(P);
        public Point3d PointAtNormalizedLength(double length)
        {
            var d = Enumerable.Range(1, P.Count - 1).Select(i => (P[i] - P[i - 1]).Length).ToList();
            double rest = length * d.Sum();
            for (int i = 0; i < d.Count; rest -= d[i], i++)
                if (d[i] > 0 && rest <= d[i]) return Point3d.Lerp(P[i], P[i + 1], rest / d[i]);
            return P[P.Count - 1];
        }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) { P.Add(from); P.Add(to); }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) { P.AddRange(points); }
    }

    // A four-corner patch, corners 0-3 at (u,v) = (0,0), (1,0), (1,1), (0,1).
    public class Surface : GeometryBase
    {
        internal Surface(IEnumerable<Point3d> corners) { P.AddRange(corners); }
        /// <summary>
        /// In this stub the direction is ignored and the domain is always 0 to 1; a RhinoCommon
        /// surface can have any domain in each direction.
        /// </summary>
        public Interval Domain(int direction) => new Interval(0, 1);
        Point3d At(double u, double v) => Point3d.Lerp(Point3d.Lerp(P[0], P[1], u), Point3d.Lerp(P[3], P[2], u), v);
        public Curve IsoCurve(int direction, double constantParameter) => direction == 0
            ? new LineCurve(At(0, constantParameter), At(1, constantParameter))
            : new LineCurve(At(constantParameter, 0), At(constantParameter, 1));
    }

    public class BrepFace : Surface
    {
        internal BrepFace(IEnumerable<Point3d> corners) : base(corners) { }
        public Surface UnderlyingSurface() => new Surface(P);
    }

    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d from, Point3d to) { P.Add(from); P.Add(to); }
        public Curve DuplicateCurve() => new LineCurve(P[0], P[1]);
    }

    // A Brep's faces or edges, each made from its point indices when it is asked for.
    public class BrepList<T>
    {
        readonly List<int[]> indices;
        readonly Func<int[], T> make;
        internal BrepList(List<int[]> indices, Func<int[], T> make) { this.indices = indices; this.make = make; }
        public int Count => indices.Count;
        public T this[int index] => make(indices[index]);
    }

    public class Brep : GeometryBase
    {
        internal List<int[]> F = new List<int[]>(), E = new List<int[]>();
        public BrepList<BrepFace> Faces => new BrepList<BrepFace>(F, f => new BrepFace(f.Select(i => P[i])));
        public BrepList<BrepEdge> Edges => new BrepList<BrepEdge>(E, e => new BrepEdge(P[e[0]], P[e[1]]));
        public static Brep CreateFromBox(BoundingBox box) => Prism(box.GetCorners(), true);

        // A side face per profile segment and edges along both ends and up each corner; points holds the
        // closed profile's n corners, then the n above them. Caps are patches over each end's box.
        internal static Brep Prism(IList<Point3d> points, bool cap)
        {
            int n = points.Count / 2;
            var b = new Brep();
            b.P.AddRange(points);
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                b.F.Add(new[] { i, j, j + n, i + n });
                b.E.Add(new[] { i, j });
                b.E.Add(new[] { i + n, j + n });
                b.E.Add(new[] { i, i + n });
            }
            if (cap)
                foreach (var end in new[] { points.Take(n), points.Skip(n) })
                {
                    b.F.Add(Enumerable.Range(b.P.Count, 4).ToArray());
                    b.P.AddRange(new BoundingBox(end).GetCorners().Take(4));
                }
            return b;
        }
    }

    public class Extrusion : GeometryBase
    {
        bool cap;
        // The closed polyline profile lies in a plane parallel to XY and is raised along +Z.
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            var profile = planarCurve.P.Take(planarCurve.P.Count - 1).ToList();
            var e = new Extrusion { cap = cap };
            e.P.AddRange(profile);
            e.P.AddRange(profile.Select(p => p + new Vector3d(0, 0, height)));
            return e;
        }
        public Brep ToBrep() => Brep.Prism(P, cap);
    }

    public class MeshFaceList
    {
        internal List<int[]> F = new List<int[]>();
        // A triangle repeats its last corner: c == d.
        public int AddFace(int a, int b, int c, int d)
        {
            F.Add(new[] { a, b, c, d });
            return F.Count - 1;
        }
    }

    public class MeshTopologyEdgeList
    {
        readonly List<Line> lines;
        internal MeshTopologyEdgeList(List<Line> lines) { this.lines = lines; }
        public int Count => lines.Count;
        public Line EdgeLine(int topologyEdgeIndex) => lines[topologyEdgeIndex];
    }

    public class Mesh : GeometryBase
    {
        public List<Point3d> Vertices => P;
        public MeshFaceList Faces { get; private set; } = new MeshFaceList();
        /// <summary>
        /// Edges here are keyed by vertex index, so vertices at one location are not merged the way
        /// RhinoCommon's topology vertices are.
        /// </summary>
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(EdgeIndices(Faces.F).Select(e => new Line(P[e[0]], P[e[1]])).ToList());

        // Each face side once, as a pair of vertex indices.
        internal static List<int[]> EdgeIndices(List<int[]> faces) => faces
            .SelectMany(f => { var c = f.Distinct().ToArray(); return c.Select((v, k) => new[] { v, c[(k + 1) % c.Length] }); })
            .GroupBy(e => (Math.Min(e[0], e[1]), Math.Max(e[0], e[1]))).Select(g => g.First()).ToList();

        // Drops the vertices that no face uses.
        public bool Compact()
        {
            var used = Faces.F.SelectMany(f => f).Distinct().OrderBy(i => i).ToList();
            var index = used.Select((v, k) => (v, k)).ToDictionary(t => t.v, t => t.k);
            Faces = new MeshFaceList { F = Faces.F.Select(f => f.Select(i => index[i]).ToArray()).ToList() };
            P = used.Select(i => P[i]).ToList();
            return true;
        }
    }

    public class SubD : GeometryBase
    {
        List<int[]> F;
        public static SubD CreateFromMesh(Mesh mesh)
        {
            var s = new SubD { F = mesh.Faces.F };
            s.P.AddRange(mesh.P);
            return s;
        }
        // A face per mesh face, the mesh's topology edges as edges.
        public Brep ToBrep()
        {
            // The faces here are the flat mesh faces; in RhinoCommon, a SubD's Brep follows its
            // smooth limit surface.
            var b = new Brep { F = F, E = Mesh.EdgeIndices(F) };
            b.P.AddRange(P);
            return b;
        }
    }
}
