// The example host, not Rhino: it does Rhino's part for the Array4D plug-in. It makes a document with one
// object of each kind, loads the plug-in, runs the command when its name is typed and lists the objects.
using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

var doc = new RhinoDoc();
void Add(GeometryBase geometry) => doc.Objects.Add(geometry, new ObjectAttributes());
Mesh Quad(double x)
{
    var mesh = new Mesh();
    foreach (var (dx, y) in new[] { (0, 0), (10, 0), (10, 10), (0, 10) })
        mesh.Vertices.Add(new Point3d(x + dx, y, 0));
    mesh.Faces.AddFace(0, 1, 2, 3);
    return mesh;
}
Add(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
Add(Brep.CreateFromBox(new BoundingBox(new[] { new Point3d(20, 0, 0), new Point3d(30, 10, 10) })));
Add(Quad(40));
Add(new Point(new Point3d(60, 0, 0)));
var triangle = new PolylineCurve(new[] { new Point3d(70, 0, 0), new Point3d(80, 0, 0), new Point3d(75, 10, 0), new Point3d(70, 0, 0) });
Add(Extrusion.Create(triangle, 10, true));
Add(SubD.CreateFromMesh(Quad(90)));

// As Rhino does on loading the plug-in: the plug-in first, then its command.
new Array4D.Array4DPlugin();
var command = new Array4DCommand();

void List()
{
    int i = 0;
    foreach (var o in doc.Objects)
    {
        var box = o.Geometry.GetBoundingBox(true);
        var groups = string.Concat(o.Attributes.GetGroupList().Select(g => " " + g));
        Console.WriteLine($"{i++}: {o.Geometry.GetType().Name} {box.Min} {box.Max} groups{groups}");
    }
}

List();
while (true)
{
    Console.WriteLine("Command:");
    var name = Console.ReadLine()?.Trim();
    if (name == null) break;
    if (name == "") continue;
    if (!name.Equals(command.EnglishName, StringComparison.OrdinalIgnoreCase))
    {
        Console.WriteLine("Unknown command: " + name);
        continue;
    }
    Console.WriteLine("Result: " + command.Run(doc));
    List();
}
