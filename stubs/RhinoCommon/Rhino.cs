// Stand-in for Rhino's API (RhinoCommon), not Rhino: the plug-in and command bases, the document with its
// objects, groups, views and undo records, and a viewport that only counts what is drawn on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
        // The command line: prints the prompt and reads one typed line; null at the end of input.
        internal static string ReadLine(string prompt)
        {
            Console.WriteLine(prompt);
            return Console.In.ReadLine()?.Trim();
        }
    }

    public static class RhinoMath
    {
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }

    public class RhinoDoc
    {
        uint lastUndo, openUndo;
        public RhinoDoc() { ActiveDoc = this; }
        public static RhinoDoc ActiveDoc { get; private set; }
        public ObjectTable Objects { get; } = new ObjectTable();
        public GroupTable Groups { get; } = new GroupTable();
        public ViewTable Views { get; } = new ViewTable();
        public uint BeginUndoRecord(string description) => openUndo = ++lastUndo;
        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            bool open = openUndo != 0 && openUndo == undoRecordSerialNumber;
            if (open) openUndo = 0;
            return open;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();
        public int Count => objects.Count;
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var o = new RhinoObject(geometry.Duplicate(), attributes?.Duplicate() ?? new ObjectAttributes());
            objects.Add(o);
            return o.Id;
        }
        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        int count;
        /// <summary>
        /// The name is neither stored nor checked here, and indices just count up from 0;
        /// RhinoCommon keeps each group's name.
        /// </summary>
        public int Add(string groupName) => count++;
    }

    public class ViewTable
    {
        public bool RedrawEnabled { get; set; } = true;
        /// <summary>
        /// Nothing is drawn in this stub, and RedrawEnabled has no effect; in Rhino this redraws
        /// the document's views.
        /// </summary>
        public void Redraw() { }
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes) { Geometry = geometry; Attributes = attributes; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class ObjRef
    {
        readonly RhinoObject rhinoObject;
        internal ObjRef(RhinoObject rhinoObject) { this.rhinoObject = rhinoObject; }
        public RhinoObject Object() => rhinoObject;
    }

    public class ObjectAttributes
    {
        List<int> groups = new List<int>();
        public ObjectAttributes Duplicate() => new ObjectAttributes { groups = new List<int>(groups) };
        public void AddToGroup(int groupIndex)
        {
            if (!groups.Contains(groupIndex)) groups.Add(groupIndex);
        }
        public void RemoveFromAllGroups() => groups.Clear();
        public int[] GetGroupList() => groups.ToArray();
    }
}

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        // The ends of every line drawn, two a line.
        internal List<Point3d> Ends = new List<Point3d>();
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness)
        {
            Ends.Add(from);
            Ends.Add(to);
        }
    }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn { }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }
    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        // What Rhino does when the command's name is typed.
        public Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
    }
}
