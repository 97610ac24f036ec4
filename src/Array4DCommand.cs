/*
 * Implements the Array4D command. The user selects objects, gives a copy count and a start point,
 * then picks an end point while options set scale factor, rotation angle, copy count, rotation
 * axis, rotation pivot and preview style. Copy i is translated by i/(n−1) of the start-to-end
 * vector, scaled about the start point by factor^i, and rotated by i times the angle about the
 * axis through a pivot, which is either the moved start point or each object's moved bounding-box
 * center. DynamicDraw computes this chain for a capped, cached wireframe preview, and after the
 * pick the same chain adds real duplicates to one new group inside a single undo record. The local
 * functions capture the option objects and preview cache, so the cache is rebuilt only when the
 * preview style changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

public partial class Array4DCommand : Command
{
    public override string EnglishName => "Array4D";

    // Keep preview fast.
    private const int MAX_PREVIEW_COPIES = 60;
    /// <summary>
    /// This is a budget for all sources' segments together, applied once per cache build. Drawn
    /// lines per frame can still reach this count times the number of preview copies.
    /// </summary>
    private const int MAX_PREVIEW_SEGMENTS_GLOBAL = 60000;

    // Polyline conversion tolerances (good enough for Edges / IsoLines)
    private const double POLY_TOL = 0.5;                 // mm-ish
    /// <summary>
    /// Five degrees in radians, which is the unit ToPolyline takes for its angle tolerance.
    /// </summary>
    private const double POLY_ANGLE_TOL_RAD = 5.0 * (Math.PI / 180.0);

    // Preview pen color (semi-transparent magenta).
    private static readonly Color PreviewColor = Color.FromArgb(180, 255, 0, 255);

    /// <summary>
    /// A bare endpoint pair kept in source coordinates; the copy transform is applied only when it
    /// is drawn.
    /// </summary>
    private struct Seg
    {
        public Point3d A, B;
        public Seg(Point3d a, Point3d b) { A = a; B = b; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        // -------- Select source objects --------
        var go = new GetObject();
        go.SetCommandPrompt("Select source object(s) to array");
        // GroupSelect picks whole groups. Preselected objects are accepted, and GetMultiple(1, 0)
        // requires at least one object with no upper limit.
        go.GroupSelect = true;
        go.SubObjectSelect = false;
        go.EnablePreSelect(true, true);
        go.GetMultiple(1, 0);

        if (go.CommandResult() != Result.Success)
            return go.CommandResult();

        var objRefs = new List<ObjRef>();
        for (int i = 0; i < go.ObjectCount; i++)
            objRefs.Add(go.Object(i));
        if (objRefs.Count == 0)
            return Result.Nothing;

        // Number of copies including the source, at least 1.
        int copies = 5;
        // The value entered here, limited to 1–100000, only seeds the Copies option below, and
        // that option's final value is the one used.
        var copiesResult = RhinoGet.GetInteger("Number of copies (>=1)", true, ref copies, 1, 100000);
        if (copiesResult != Result.Success) return copiesResult;

        // -------- Start point --------
        Point3d startPt;
        // The start point is the translation origin, the scaling center for every copy, and the
        // rotation pivot in ShiftedStart mode.
        var startResult = RhinoGet.GetPoint("Start point of array", false, out startPt);
        if (startResult != Result.Success) return startResult;

        // -------- Capture source items --------
        var srcGeo = new List<GeometryBase>();
        var srcAttrs = new List<ObjectAttributes>();
        var srcCenters = new List<Point3d>();

        // srcGeo, srcAttrs and srcCenters stay index-aligned because every skip happens before any
        // add; later loops index all three, and the preview cache, by the same k or s.
        foreach (var objRef in objRefs)
        {
            var obj = objRef.Object();
            if (obj == null) continue;

            var g = obj.Geometry;
            if (g == null) continue;

            // Working on a duplicate keeps the later Compact and transform calls off the
            // document's objects.
            var dup = g.Duplicate();
            if (dup == null) continue;

            dup = NormalizeSolid(dup);

            srcGeo.Add(dup);
            srcAttrs.Add(obj.Attributes.Duplicate());

            var bb = dup.GetBoundingBox(true);
            // An invalid box stores Point3d.Unset, which keeps the list aligned with srcGeo.
            srcCenters.Add(bb.IsValid ? bb.Center : Point3d.Unset);
        }

        if (srcGeo.Count == 0)
            return Result.Nothing;

        // -------- End point pick + options --------
        AxisMode axisMode = AxisMode.WorldZ;
        Vector3d axisCustom = Vector3d.ZAxis;
        PreviewMode previewMode = PreviewMode.Edges;
        // This is declared here so the local BuildPreviewCache can capture it. It must be assigned
        // before that function is first called.
        OptionToggle optPreviewToggle;

        List<Seg[]> previewSegs = null;

        // Returns the custom axis or world Z as a unit vector, and falls back to Z if the stored
        // vector is zero.
        Vector3d GetRotationAxisUnit()
        {
            Vector3d axis = (axisMode == AxisMode.Custom) ? axisCustom : Vector3d.ZAxis;
            if (axis.IsZero) axis = Vector3d.ZAxis;
            axis.Unitize();
            return axis;
        }

        // The cache is rebuilt from scratch. For example, sources of 90000 and 30000 segments
        // total 120000, which is over the 60000 budget, so the ratio is 0.5 and each array is
        // halved to 45000 and 15000.
        void BuildPreviewCache()
        {
            // A toggle value of true means Edges, matching its on label.
            previewMode = optPreviewToggle.CurrentValue ? PreviewMode.Edges : PreviewMode.IsoLines;
            previewSegs = new List<Seg[]>(srcGeo.Count);
            int totalSegsBeforeDecimate = 0;

            for (int i = 0; i < srcGeo.Count; i++)
            {
                Seg[] segs = BuildPreviewSegments(srcGeo[i], previewMode);
                previewSegs.Add(segs);
                totalSegsBeforeDecimate += segs.Length;
            }

            if (totalSegsBeforeDecimate > MAX_PREVIEW_SEGMENTS_GLOBAL)
            {
                double ratio = (double)MAX_PREVIEW_SEGMENTS_GLOBAL / Math.Max(1, totalSegsBeforeDecimate);
                for (int i = 0; i < previewSegs.Count; i++)
                    previewSegs[i] = Decimate(previewSegs[i], ratio);
            }
        }

        var gp = new GetPoint();
        gp.SetCommandPrompt("Pick end point | Options: ScaleFactor RotationDeg Copies Axis RotatePivot");
        gp.SetBasePoint(startPt, true);
        gp.DrawLineFromPoint(startPt, true);

        try { gp.ConstrainToConstructionPlane(true); } catch { }

        // Ranges: scale 0.0001–1000, rotation −360 to 360 degrees, copies 1–100000; each Current
        // value is read live by DynamicDraw and again after the pick.
        var optScale = new OptionDouble(1.0, 0.0001, 1000.0);
        var optRotDeg = new OptionDouble(15.0, -360.0, 360.0);
        var optCopies = new OptionInteger(copies, 1, 100000);

        gp.AddOptionDouble("ScaleFactor", ref optScale);
        gp.AddOptionDouble("RotationDeg", ref optRotDeg);
        gp.AddOptionInteger("Copies", ref optCopies);

        var axisNames = new[] { "WorldZ", "Custom" };
        // The returned indices identify which option was clicked in the Get loop below.
        int idxAxis = gp.AddOptionList("Axis", axisNames, (int)axisMode);

        // A value of true (the on label "ObjectCenter") selects ObjectCenter, which is the
        // default.
        var optRotatePivotToggle = new OptionToggle(true, "ShiftedStart", "ObjectCenter");
        int idxRotatePivot = gp.AddOptionToggle("RotatePivot", ref optRotatePivotToggle);

        optPreviewToggle = new OptionToggle(true, "IsoLines", "Edges");
        int idxPreview = gp.AddOptionToggle("Preview", ref optPreviewToggle);

        previewMode = PreviewMode.Edges;
        previewSegs = null;
        // Builds the first cache before Get runs so DynamicDraw has segments to draw from the
        // start.
        BuildPreviewCache();

        // Runs on every cursor move and reads the option values each time, so changes to scale,
        // angle, copies or axis show up without rebuilding the cache.
        void DynamicDraw(object sender, GetPointDrawEventArgs e)
        {
            if (previewSegs == null || previewSegs.Count == 0) return;

            Vector3d totalMove = e.CurrentPoint - startPt;

            double scaleFactor = optScale.CurrentValue;
            double angleRad = RhinoMath.ToRadians(optRotDeg.CurrentValue);

            // Only the first 60 copies are drawn, but t divides by drawCount − 1, so they are
            // spread over the whole vector. With 100 copies, copy 59 sits at t = 1 but is scaled
            // by only factor^59, not factor^99.
            int drawCount = Math.Min(optCopies.CurrentValue, MAX_PREVIEW_COPIES);
            int denom = Math.Max(1, drawCount - 1);

            Vector3d axisPV = GetRotationAxisUnit();
            RotatePivotMode rotPivotMode = optRotatePivotToggle.CurrentValue ? RotatePivotMode.ObjectCenter : RotatePivotMode.ShiftedStart;

            double scaleAcc = 1.0;
            for (int i = 0; i < drawCount; i++)
            {
                // The scale compounds per copy: a factor of 0.9 gives 1, 0.9, 0.81, and so on.
                if (i == 0) scaleAcc = 1.0;
                else scaleAcc *= scaleFactor;

                double t = (drawCount == 1) ? 0.0 : (double)i / denom;

                var T = Transform.Translation(totalMove * t);
                var S = Transform.Scale(startPt, scaleAcc);
                // S × T translates first, then scales about the start point, so the offset is
                // scaled too. For 3 copies at factor 2, copy 1 moves by half the vector and is
                // then doubled, ending a full vector from the start.
                var M = S * T;

                if (rotPivotMode == RotatePivotMode.ShiftedStart)
                {
                    // The pivot is the start point carried through M, and the rotation is applied
                    // last, after M.
                    Point3d preCenter = M * startPt;
                    Transform R = Transform.Rotation(angleRad * i, axisPV, preCenter);
                    var X = R * M;

                    for (int s = 0; s < previewSegs.Count; s++)
                        DrawSegments(e.Display, previewSegs[s], X);
                }
                else
                {
                    for (int s = 0; s < previewSegs.Count; s++)
                    {
                        // srcCenters[s] lines up with previewSegs[s] because both were built in
                        // srcGeo order.
                        Point3d preCenter = M * srcCenters[s];
                        Transform R = Transform.Rotation(angleRad * i, axisPV, preCenter);
                        var X = R * M;

                        DrawSegments(e.Display, previewSegs[s], X);
                    }
                }
            }
        }

        gp.DynamicDraw += DynamicDraw;

        // An option click returns Option and loops back to Get, a point ends the loop, and any
        // other result cancels the command.
        while (true)
        {
            var res = gp.Get();

            if (res == GetResult.Cancel)
                return Result.Cancel;

            if (res == GetResult.Option)
            {
                int optIndex = gp.OptionIndex();

                if (optIndex == idxAxis)
                {
                    int v = gp.Option().CurrentListOptionIndex;
                    // Clamps the list index to the two defined AxisMode values.
                    axisMode = (AxisMode)Math.Max(0, Math.Min(1, v));

                    if (axisMode == AxisMode.Custom)
                    {
                        Point3d ap1;
                        // The axis runs from the first pick to the second. A cancelled pick or a
                        // zero-length axis reverts to WorldZ and leaves axisCustom unchanged.
                        if (RhinoGet.GetPoint("Pick start of rotation axis", false, out ap1) != Result.Success)
                        {
                            axisMode = AxisMode.WorldZ;
                        }
                        else
                        {
                            var gpAx = new GetPoint();
                            gpAx.SetCommandPrompt("Pick end of rotation axis");
                            gpAx.SetBasePoint(ap1, true);
                            gpAx.DrawLineFromPoint(ap1, true);
                            gpAx.Get();

                            if (gpAx.CommandResult() != Result.Success)
                            {
                                axisMode = AxisMode.WorldZ;
                            }
                            else
                            {
                                Vector3d v2 = gpAx.Point() - ap1;
                                if (v2.IsZero)
                                {
                                    axisMode = AxisMode.WorldZ;
                                    RhinoApp.WriteLine("Rotation axis is zero-length; reverted to WorldZ.");
                                }
                                else
                                {
                                    axisCustom = v2;
                                }
                            }
                        }
                    }
                    // Axis, pivot and the numeric options need no cache rebuild, because
                    // DynamicDraw reads them on every redraw.
                    continue;
                }

                if (optIndex == idxRotatePivot)
                {
                    RhinoApp.WriteLine("RotatePivot=" + (optRotatePivotToggle.CurrentValue ? "ObjectCenter" : "ShiftedStart"));
                    continue;
                }

                if (optIndex == idxPreview)
                {
                    RhinoApp.WriteLine("Preview=" + (optPreviewToggle.CurrentValue ? "Edges" : "IsoLines"));
                    // The segment arrays depend on the preview style, so they must be rebuilt
                    // after it changes.
                    BuildPreviewCache();
                    continue;
                }

                continue;
            }

            if (res == GetResult.Point)
                break;

            return Result.Cancel;
        }

        Point3d endPt = gp.Point();

        // -------- Apply transforms --------
        var undo = doc.BeginUndoRecord("Array4D");
        // Every object added below falls inside one undo record. The finally block closes the
        // record and turns redraw back on, whether the code returns normally or throws.
        try
        {
            // Redraw stays off while many objects are added, and the finally block redraws once at
            // the end.
            doc.Views.RedrawEnabled = false;

            Vector3d totalMove = endPt - startPt;

            double scaleFactor = optScale.CurrentValue;
            double angleRad = RhinoMath.ToRadians(optRotDeg.CurrentValue);
            // The real array uses the full copy count, not the 60-copy preview cap.
            int total = optCopies.CurrentValue;
            int denom = Math.Max(1, total - 1);

            Vector3d axisUnit = GetRotationAxisUnit();

            RotatePivotMode rotPivotMode = optRotatePivotToggle.CurrentValue ? RotatePivotMode.ObjectCenter : RotatePivotMode.ShiftedStart;

            // Create a dedicated group for ALL created objects.
            // Name is randomized to avoid collisions with user groups.
            var groupName = "Array4D_" + Guid.NewGuid().ToString("N");
            // One fresh group holds every created object. The index is checked before use.
            int newGroupIndex = doc.Groups.Add(groupName);

            double scaleAcc = 1.0;
            // Copy 0 gets the identity transform, so a duplicate is added exactly on top of each
            // source object.
            for (int i = 0; i < total; i++)
            {
                if (i == 0) scaleAcc = 1.0;
                else scaleAcc *= scaleFactor;

                double t = (total == 1) ? 0.0 : (double)i / denom;

                var tMove = Transform.Translation(totalMove * t);
                var sScale = Transform.Scale(startPt, scaleAcc);
                var M = sScale * tMove;

                if (rotPivotMode == RotatePivotMode.ShiftedStart)
                {
                    // In this mode there is one pivot per copy, shared by all sources.
                    Point3d preCenter = M * startPt;
                    var rRot = Transform.Rotation(angleRad * i, axisUnit, preCenter);

                    for (int k = 0; k < srcGeo.Count; k++)
                    {
                        // srcGeo is reused for every copy, so each copy transforms its own
                        // duplicate.
                        var newGeoBase = srcGeo[k].Duplicate();
                        if (newGeoBase == null) continue;

                        newGeoBase.Transform(M);
                        // Applying M and then the rotation matches the R × M order used in the
                        // preview.
                        newGeoBase.Transform(rRot);

                        var attrs = srcAttrs[k].Duplicate();

                        // Drop the source's group memberships before adding to the new group.
                        try { attrs.RemoveFromAllGroups(); } catch { }

                        // The duplicated attributes keep the source's other settings, such as
                        // layer; only group membership is replaced.
                        if (newGroupIndex >= 0)
                            attrs.AddToGroup(newGroupIndex);

                        doc.Objects.Add(newGeoBase, attrs);
                    }
                }
                else
                {
                    for (int k = 0; k < srcGeo.Count; k++)
                    {
                        var newGeoBase = srcGeo[k].Duplicate();
                        if (newGeoBase == null) continue;

                        newGeoBase.Transform(M);

                        // The pivot is each object's own bounding-box center carried through M.
                        Point3d preCenter = M * srcCenters[k];

                        var rRotLocal = Transform.Rotation(angleRad * i, axisUnit, preCenter);
                        newGeoBase.Transform(rRotLocal);

                        var attrs = srcAttrs[k].Duplicate();

                        try { attrs.RemoveFromAllGroups(); } catch { }

                        if (newGroupIndex >= 0)
                            attrs.AddToGroup(newGroupIndex);

                        doc.Objects.Add(newGeoBase, attrs);
                    }
                }
            }

            return Result.Success;
        }
        catch (Exception ex)
        {
            // Objects added before the exception stay in the document, inside the undo record that
            // the finally block closes.
            RhinoApp.WriteLine("Array4D failed: " + ex.Message);
            return Result.Failure;
        }
        finally
        {
            doc.EndUndoRecord(undo);
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
        }
    }
}
