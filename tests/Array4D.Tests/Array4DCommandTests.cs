using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

// Runs Array4DCommand as the example host does, on the stand-in's typed command line. One class, since
// the tests share the console.
public class Array4DCommandTests
{
    static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

    static RhinoDoc Doc(params GeometryBase[] geometry)
    {
        var doc = new RhinoDoc();
        foreach (var g in geometry) doc.Objects.Add(g, new ObjectAttributes());
        return doc;
    }

    static (Result result, string output) Run(RhinoDoc doc, params string[] lines)
    {
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        var output = new StringWriter();
        Console.SetOut(output);
        return (new Array4DCommand().Run(doc), output.ToString());
    }

    /// <summary>
    /// Objects are indexed in the order they were added: the sources first, then each step's copies
    /// in source order.
    /// </summary>
    static string Box(RhinoDoc doc, int index)
    {
        var box = doc.Objects.ElementAt(index).Geometry.GetBoundingBox(true);
        return box.Min + " " + box.Max;
    }

    static LineCurve Line() => new LineCurve(P(0, 0), P(10, 0));

    static Mesh Quad(double x)
    {
        var mesh = new Mesh();
        foreach (var (dx, y) in new[] { (0, 0), (10, 0), (10, 10), (0, 10) })
            mesh.Vertices.Add(P(x + dx, y));
        mesh.Faces.AddFace(0, 1, 2, 3);
        return mesh;
    }

    [Fact]
    public void Array_adds_the_copies_along_the_line_in_one_new_group()
    {
        var doc = Doc(Line(), Brep.CreateFromBox(new BoundingBox(new[] { P(20, 0), P(30, 10, 10) })));
        doc.Objects.First().Attributes.AddToGroup(doc.Groups.Add("source"));

        // Five copies from 0,0,0 to 100,0,0 are 100 / 4 = 25 apart; copy i of the line is object 2
        // + 2i and copy i of the box is 3 + 2i.
        var (result, _) = Run(doc, "0 1", "5", "0,0,0", "RotationDeg", "0", "100,0,0");

        Assert.Equal(Result.Success, result);
        Assert.Equal(12, doc.Objects.Count);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal($"{25 * i},0,0 {10 + 25 * i},0,0", Box(doc, 2 + 2 * i));
            Assert.Equal($"{20 + 25 * i},0,0 {30 + 25 * i},10,10", Box(doc, 3 + 2 * i));
        }
        // The copies carry only group 1, the new group, because "source" took group 0.
        Assert.All(doc.Objects.Skip(2), o => Assert.Equal(new[] { 1 }, o.Attributes.GetGroupList()));
    }

    [Fact]
    public void Scale_compounds_per_copy_and_scales_the_move_too()
    {
        var doc = Doc(new Point(P(60, 0)));

        Run(doc, "0", "3", "0,0,0", "ScaleFactor", "2", "RotationDeg", "0", "100,0,0");

        // With a step of 50 and a factor of 2, copy k lands at (60 + 50k) * 2^k, giving 60, 220
        // and 640.
        Assert.Equal(new[] { 60.0, 220, 640 }, doc.Objects.Skip(1).Select(o => ((Point)o.Geometry).Location.X));
    }

    [Theory]
    [InlineData(new string[0], "105,-5,0 105,5,0", "box 0,-5,0 to 105,5,0")]
    [InlineData(new[] { "RotatePivot" }, "100,0,0 100,10,0", "box 0,0,0 to 100,10,0")]
    public void Each_copy_turns_about_its_centre_or_the_shifted_start_in_result_and_preview(string[] pivot, string copy, string preview)
    {
        var doc = Doc(Line());

        var (_, output) = Run(doc, new[] { "0", "2", "0,0,0", "RotationDeg", "90" }.Concat(pivot).Append("100,0,0").ToArray());

        // The second copy of the 0..10 line is moved 100 and turned 90°. About its centre 105,0 it
        // spans y -5..5; about the shifted start 100,0 it spans y 0..10.
        Assert.Equal(copy, Box(doc, 2));
        Assert.Contains("Preview: 2 lines, " + preview, output);
    }

    [Theory]
    [InlineData("1,0,0", "140,5,-5 150,5,5")]
    [InlineData("0,0,0", "140,0,0 150,10,0")]
    public void A_custom_axis_turns_the_copies_and_a_zero_length_one_falls_back_to_world_z(string axisEnd, string copy)
    {
        var doc = Doc(Quad(40));

        var (_, output) = Run(doc, "0", "2", "0,0,0", "RotationDeg", "90", "Axis", "Custom", "0,0,0", axisEnd, "100,0,0");

        // The quad copy's centre is 145,5,0. Turning it about an X axis through that centre trades
        // y 0..10 for z -5..5, while turning it about Z leaves the square's box unchanged.
        Assert.Equal(copy, Box(doc, 2));
        Assert.Equal(axisEnd == "0,0,0", output.Contains("Rotation axis is zero-length; reverted to WorldZ."));
    }

    [Fact]
    public void The_copies_option_wins_over_the_first_count()
    {
        var doc = Doc(Line());

        Run(doc, "0", "5", "0,0,0", "RotationDeg", "0", "Copies", "3", "100,0,0");

        // Copies 3 overrides the typed 5, giving one source and three copies, the last at 100.
        Assert.Equal(4, doc.Objects.Count);
        Assert.Equal("100,0,0 110,0,0", Box(doc, 3));
    }

    [Theory]
    [InlineData()]
    [InlineData("0")]
    [InlineData("0", "2", "")]
    [InlineData("0", "2", "0,0,0", "")]
    public void Cancelling_at_any_prompt_adds_nothing(params string[] lines)
    {
        var doc = Doc(Line());

        // The cases end the input at the object, count, base-point and end-point prompts in turn.
        Assert.Equal(Result.Cancel, Run(doc, lines).result);
        Assert.Equal(1, doc.Objects.Count);
    }

    [Theory]
    [InlineData(new string[0], 96)]
    [InlineData(new[] { "Preview" }, 93)]
    public void Preview_draws_every_kind_of_source_as_edges_or_iso_lines(string[] preview, int lines)
    {
        var triangle = new PolylineCurve(new[] { P(70, 0), P(80, 0), P(75, 10), P(70, 0) });
        var doc = Doc(Line(), Brep.CreateFromBox(new BoundingBox(new[] { P(20, 0), P(30, 10, 10) })), Quad(40),
            new Point(P(60, 0)), Extrusion.Create(triangle, 10, true), SubD.CreateFromMesh(Quad(90)));

        var (_, output) = Run(doc, new[] { "0 1 2 3 4 5", "3", "0,0,0", "RotationDeg", "0" }.Concat(preview).Append("0,100,0").ToArray());

        Assert.Contains($"Preview: {lines} lines, box 0,-0.5,0 to 100,110,10", output);
        // Object 10 is the extrusion's first copy, stored as a Brep; object 23 is the SubD's last
        // copy, moved 100 along Y.
        Assert.Equal(typeof(Brep), doc.Objects.ElementAt(10).Geometry.GetType());
        Assert.Equal("90,100,0 100,110,0", Box(doc, 23));
    }

    [Fact]
    public void Preview_draws_at_most_60_copies_and_the_result_has_them_all()
    {
        var doc = Doc(Line());

        var (_, output) = Run(doc, "0", "100", "0,0,0", "RotationDeg", "0", "1000,0,0");

        Assert.Contains("Preview: 60 lines,", output);
        // The document holds the source plus all 100 copies, though the preview drew 60.
        Assert.Equal(101, doc.Objects.Count);
    }

    [Fact]
    public void Preview_thins_the_sources_over_60000_segments()
    {
        var doc = Doc(new PolylineCurve(Enumerable.Range(0, 120001).Select(i => P(i, 0))));

        var (_, output) = Run(doc, "0", "1", "0,0,0", "1,0,0");

        // 120001 points make 120000 segments, and the preview draws half of them.
        Assert.Contains("Preview: 60000 lines,", output);
    }
}
