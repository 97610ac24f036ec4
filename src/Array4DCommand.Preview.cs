/*
 * Turns source geometry into arrays of line segments for the interactive preview, then draws them
 * under a per-copy transform. BuildPreviewSegments picks a method by geometry type: breps give
 * their edges or two mid-domain iso curves per face, curves and meshes give polyline or topology
 * segments, points give a small cross, and anything else gives the twelve edges of its bounding
 * box. Every curve goes through CurveToSegments, which tries an exact polyline, then a
 * tolerance-based polyline, then fixed sampling. Decimate thins these cached arrays, and
 * DrawSegments transforms the endpoints only at draw time, so one cache serves every copy.
 */
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;

public partial class Array4DCommand : Rhino.Commands.Command
{
    private enum AxisMode { WorldZ = 0, Custom = 1 }
    private enum PreviewMode { Edges = 0, IsoLines = 1 }
    /// <summary>
    /// ObjectCenter rotates each source about its own moved bounding-box center, while ShiftedStart
    /// rotates all sources together about the moved start point.
    /// </summary>
    private enum RotatePivotMode { ObjectCenter = 0, ShiftedStart = 1 }

    /// <summary>
    /// The type checks run in a fixed order, and anything unmatched falls back to its bounding box;
    /// extrusions and SubDs reach the Brep branch only after NormalizeSolid has converted them.
    /// </summary>
    private static Seg[] BuildPreviewSegments(GeometryBase g, PreviewMode mode)
    {
        if (g is Brep brep)
        {
            if (mode == PreviewMode.Edges)
                return BrepEdgesToSegments(brep);

            return BrepIsoLinesToSegments(brep);
        }

        if (g is Curve c)
            return CurveToSegments(c);

        if (g is Mesh m)
            return MeshEdgesToSegments(m);

        if (g is Point p)
        {
            // A half-size of 0.5 gives two lines, each 1 unit long, along world X and Y and
            // crossing at the point; there is no Z arm.
            const double s = 0.5;
            var loc = p.Location;
            return new[]
            {
                new Seg(loc + new Vector3d(-s,0,0), loc + new Vector3d(s,0,0)),
                new Seg(loc + new Vector3d(0,-s,0), loc + new Vector3d(0,s,0)),
            };
        }

        return BoundingBoxToSegments(g.GetBoundingBox(true));
    }

    private static Seg[] BrepEdgesToSegments(Brep b)
    {
        if (b == null) return Array.Empty<Seg>();

        var list = new List<Seg>(2048);
        int n = b.Edges.Count;

        for (int i = 0; i < n; i++)
        {
            // Each edge is copied out as a standalone curve, and edges that yield no curve are
            // skipped.
            var ec = b.Edges[i].DuplicateCurve();
            if (ec == null) continue;

            var segs = CurveToSegments(ec);
            for (int k = 0; k < segs.Length; k++)
                list.Add(segs[k]);
        }

        return list.ToArray();
    }

    // Iso lines: for each face, draw 2 iso curves (u=mid and v=mid).
    private static Seg[] BrepIsoLinesToSegments(Brep b)
    {
        if (b == null) return Array.Empty<Seg>();

        var list = new List<Seg>(2048);
        int nf = b.Faces.Count;

        for (int fi = 0; fi < nf; fi++)
        {
            var bf = b.Faces[fi];
            if (bf == null || bf.UnderlyingSurface() == null) continue;

            var du = bf.Domain(0);
            var dv = bf.Domain(1);

            // The midpoint of each parameter domain, for example a u domain of [2, 10], gives uMid
            // = 6.
            double uMid = 0.5 * (du.T0 + du.T1);
            double vMid = 0.5 * (dv.T0 + dv.T1);

            // Iso curve along u at constant v
            var cU = bf.IsoCurve(0, vMid);
            if (cU != null)
            {
                var segs = CurveToSegments(cU);
                for (int k = 0; k < segs.Length; k++)
                    list.Add(segs[k]);
            }

            // Iso curve along v at constant u
            var cV = bf.IsoCurve(1, uMid);
            if (cV != null)
            {
                var segs = CurveToSegments(cV);
                for (int k = 0; k < segs.Length; k++)
                    list.Add(segs[k]);
            }
        }

        return list.ToArray();
    }

    private static Seg[] MeshEdgesToSegments(Mesh m)
    {
        if (m == null) return Array.Empty<Seg>();

        var list = new List<Seg>(1024);

        // MeshTopologyEdgeList.EdgeLine returns a Line.
        m.Compact();

        // Topology edges list an edge shared by two faces only once. The Compact call above
        // changes the mesh that was passed in, which here is the copy held in srcGeo.
        var edges = m.TopologyEdges;
        if (edges != null)
        {
            int n = edges.Count;
            for (int i = 0; i < n; i++)
            {
                Line ln = edges.EdgeLine(i);
                list.Add(new Seg(ln.From, ln.To));
            }
        }
        return list.ToArray();
    }

    private static Seg[] CurveToSegments(Curve c)
    {
        if (c == null) return Array.Empty<Seg>();

        // Curves that already are polylines
        if (c.TryGetPolyline(out var pl) && pl.Count >= 2)
            return PolylineToSegments(pl);

        // Generic fallback: sample to polyline
        var pc = c.ToPolyline(POLY_TOL, POLY_ANGLE_TOL_RAD, 0, 0);
        // ToPolyline may still give a curve that does not convert to a polyline with at least two
        // points, so the check is repeated before it is used.
        if (pc != null && pc.TryGetPolyline(out var pl2) && pl2.Count >= 2)
            return PolylineToSegments(pl2);

        // Last-resort: sample a fixed number by normalized length positions
        int N = 24;
        // With N = 24 the code takes 25 points at normalized lengths 0, 1/24, and so on up to 1,
        // giving 24 pieces of equal arc length.
        var pts = new Point3d[N + 1];
        for (int i = 0; i <= N; i++)
            pts[i] = c.PointAtNormalizedLength(i / (double)N);

        var segs = new Seg[N];
        for (int i = 0; i < N; i++)
            segs[i] = new Seg(pts[i], pts[i + 1]);
        return segs;
    }

    private static Seg[] PolylineToSegments(Polyline pl)
    {
        int n = pl.Count;
        int sc = n - 1;
        // A polyline of n points gives n − 1 segments, so 5 points give 4, and 0 or 1 point gives
        // none.
        if (sc <= 0) return Array.Empty<Seg>();

        var segs = new Seg[sc];
        for (int i = 0; i < sc; i++)
            segs[i] = new Seg(pl[i], pl[i + 1]);
        return segs;
    }

    private static Seg[] BoundingBoxToSegments(BoundingBox bb)
    {
        if (!bb.IsValid) return Array.Empty<Seg>();
        // Corners 0–3 and 4–7 are each joined into a closed loop, and each corner i is joined to
        // corner i + 4, for 12 edges.
        var c = bb.GetCorners();
        return new[]
        {
            new Seg(c[0], c[1]), new Seg(c[1], c[2]), new Seg(c[2], c[3]), new Seg(c[3], c[0]),
            new Seg(c[4], c[5]), new Seg(c[5], c[6]), new Seg(c[6], c[7]), new Seg(c[7], c[4]),
            new Seg(c[0], c[4]), new Seg(c[1], c[5]), new Seg(c[2], c[6]), new Seg(c[3], c[7]),
        };
    }

    /// <summary>
    /// Decimate keeps every step-th segment. For example, 1000 segments at ratio 0.3 give target
    /// 300 and step 1000/300 = 3 by integer division, so indices 0, 3, …, 999 are kept, which is
    /// 334 segments. The result can therefore exceed the target. A ratio of 0.999 or more returns
    /// the same array instance.
    /// </summary>
    private static Seg[] Decimate(Seg[] segs, double ratio)
    {
        if (segs == null || segs.Length == 0) return Array.Empty<Seg>();
        if (ratio >= 0.999) return segs;

        // Floor can reach zero, for example 5 × 0.1 = 0.5, so the target is clamped to 1; the step
        // then becomes 5 and only index 0 is kept.
        int target = Math.Max(1, (int)Math.Floor(segs.Length * ratio));
        int step = Math.Max(1, segs.Length / target);

        var list = new List<Seg>(target);
        for (int i = 0; i < segs.Length; i += step)
            list.Add(segs[i]);

        return list.ToArray();
    }

    private static void DrawSegments(DisplayPipeline dp, Seg[] segs, Transform xf)
    {
        if (segs == null || segs.Length == 0) return;
        for (int i = 0; i < segs.Length; i++)
        {
            // Endpoints are transformed on every draw call, so the cached segments themselves stay
            // in source coordinates.
            var a = xf * segs[i].A;
            var b = xf * segs[i].B;
            dp.DrawLine(a, b, PreviewColor, 1);
        }
    }

    /// <summary>
    /// Because RunCommand applies this to every duplicated source, extrusions and SubDs are
    /// previewed as breps and are also added to the document as breps.
    /// </summary>
    private static GeometryBase NormalizeSolid(GeometryBase g)
    {
        if (g is Extrusion ex) return ex.ToBrep();
        if (g is SubD sd) return sd.ToBrep();
        return g;
    }
}
