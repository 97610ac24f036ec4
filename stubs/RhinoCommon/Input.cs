// Stand-in for Rhino's API (RhinoCommon), not Rhino: a typed command line. Every get reads lines from
// Console.In and writes its prompt and messages to Console.Out; the end of input is Escape.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
    public enum GetResult { Cancel, Object, Point, Option }

    public static class RhinoGet
    {
        // An empty line keeps the value passed in, where acceptNothing is true.
        public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber, int lowerLimit, int upperLimit)
        {
            while (true)
            {
                var s = RhinoApp.ReadLine(prompt + " <" + outputNumber + ">");
                if (s == null) return Result.Cancel;
                if (s == "" && acceptNothing) return Result.Success;
                var n = CommandLineOption.Number(s, lowerLimit, upperLimit);
                if (n % 1 == 0)
                {
                    outputNumber = (int)n;
                    return Result.Success;
                }
                RhinoApp.WriteLine("Give a whole number from " + lowerLimit + " to " + upperLimit + ".");
            }
        }

        /// <summary>
        /// acceptNothing is ignored in this stub, and an empty line cancels; in RhinoCommon,
        /// acceptNothing lets Enter finish without a point.
        /// </summary>
        public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
        {
            var gp = new GetPoint();
            gp.SetCommandPrompt(prompt);
            gp.Get();
            point = gp.Point();
            return gp.CommandResult();
        }
    }
}

namespace Rhino.Input.Custom
{
    // Objects are picked by their numbers, their places in the active document from 0.
    public class GetObject
    {
        string prompt;
        readonly List<ObjRef> picked = new List<ObjRef>();
        public bool GroupSelect { get; set; }
        /// <summary>
        /// This is stored but never read, so no part of an object can be picked; in RhinoCommon it
        /// allows picking a subobject such as one face.
        /// </summary>
        public bool SubObjectSelect { get; set; }
        public void SetCommandPrompt(string prompt) => this.prompt = prompt;
        /// <summary>
        /// This does nothing in this stub, so objects are always picked at the prompt; RhinoCommon
        /// can use the objects already selected before the command.
        /// </summary>
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }
        public int ObjectCount => picked.Count;
        public ObjRef Object(int index) => picked[index];
        public Result CommandResult() => picked.Count > 0 ? Result.Success : Result.Cancel;

        /// <summary>
        /// Both counts are ignored here, and any number of picks on one line is taken; RhinoCommon
        /// keeps asking until the minimum is met and stops at a nonzero maximum.
        /// </summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            var objects = RhinoDoc.ActiveDoc.Objects.ToList();
            while (true)
            {
                var s = RhinoApp.ReadLine(prompt);
                if (string.IsNullOrEmpty(s)) return GetResult.Cancel;
                var words = s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                var unknown = words.FirstOrDefault(w => !(int.TryParse(w, out int i) && i >= 0 && i < objects.Count));
                if (unknown != null)
                {
                    RhinoApp.WriteLine("There is no object " + unknown + ".");
                    continue;
                }
                var chosen = words.Select(int.Parse).ToList();
                var groups = chosen.SelectMany(i => objects[i].Attributes.GetGroupList()).ToList();
                picked.AddRange(objects
                    .Where((o, i) => chosen.Contains(i) || GroupSelect && o.Attributes.GetGroupList().Any(groups.Contains))
                    .Select(o => new ObjRef(o)));
                return GetResult.Object;
            }
        }
    }

    public class OptionDouble
    {
        internal readonly double Lower, Upper;
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit) { CurrentValue = initialValue; Lower = lowerLimit; Upper = upperLimit; }
        public double CurrentValue { get; set; }
    }

    public class OptionInteger
    {
        internal readonly int Lower, Upper;
        public OptionInteger(int initialValue, int lowerLimit, int upperLimit) { CurrentValue = initialValue; Lower = lowerLimit; Upper = upperLimit; }
        public int CurrentValue { get; set; }
    }

    public class OptionToggle
    {
        internal readonly string Off, On;
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; Off = offValue; On = onValue; }
        public bool CurrentValue { get; set; }
    }

    public class CommandLineOption
    {
        internal string Name;
        internal object Value; // an OptionDouble, OptionInteger or OptionToggle; null for a list
        internal string[] List;
        public int CurrentListOptionIndex { get; internal set; }

        // The number typed, or null when it is none or out of range.
        internal static double? Number(string s, double lower, double upper) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v >= lower && v <= upper ? v : null;

        internal string Text => Value switch
        {
            OptionDouble d => d.CurrentValue.ToString(CultureInfo.InvariantCulture),
            OptionInteger n => n.CurrentValue.ToString(CultureInfo.InvariantCulture),
            OptionToggle t => t.CurrentValue ? t.On : t.Off,
            _ => List[CurrentListOptionIndex],
        };

        // Sets a number or list option from the typed line; false, and the value kept, when it is not one.
        internal bool Set(string s)
        {
            double? x;
            switch (Value)
            {
                case OptionDouble d:
                    if ((x = Number(s, d.Lower, d.Upper)) == null) return false;
                    d.CurrentValue = x.Value;
                    return true;
                case OptionInteger n:
                    if ((x = Number(s, n.Lower, n.Upper)) % 1 != 0) return false;
                    n.CurrentValue = (int)x;
                    return true;
                default:
                    int k = Array.FindIndex(List, w => w.Equals(s, StringComparison.OrdinalIgnoreCase));
                    if (k < 0) return false;
                    CurrentListOptionIndex = k;
                    return true;
            }
        }
    }

    public class GetPointDrawEventArgs : EventArgs
    {
        internal GetPointDrawEventArgs(Point3d currentPoint, DisplayPipeline display) { CurrentPoint = currentPoint; Display = display; }
        public Point3d CurrentPoint { get; }
        public DisplayPipeline Display { get; }
    }

    // A typed point is x,y,z or x,y; a typed option name picks that option.
    public class GetPoint
    {
        string prompt;
        readonly List<CommandLineOption> options = new List<CommandLineOption>();
        int optionIndex;
        Point3d point = Point3d.Unset;
        Result result = Result.Cancel;

        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;
        public void SetCommandPrompt(string prompt) => this.prompt = prompt;
        /// <summary>
        /// In this stub this method and the next do nothing; in RhinoCommon they set the point that
        /// distance is measured from and draw a rubber-band line from it.
        /// </summary>
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }
        /// <summary>
        /// This returns true but constrains nothing here; in RhinoCommon, picked points are held to
        /// the construction plane.
        /// </summary>
        public bool ConstrainToConstructionPlane(bool throughBasePoint) => true;

        int AddOption(string name, object value, string[] list = null, int listIndex = 0)
        {
            options.Add(new CommandLineOption { Name = name, Value = value, List = list, CurrentListOptionIndex = listIndex });
            return options.Count;
        }
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => AddOption(englishName, numberValue);
        public int AddOptionInteger(string englishName, ref OptionInteger intValue) => AddOption(englishName, intValue);
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => AddOption(englishName, toggleValue);
        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
            AddOption(englishOptionName, null, listValues.ToArray(), listCurrentIndex);

        public int OptionIndex() => optionIndex;
        public CommandLineOption Option() => options[optionIndex - 1];
        public Result CommandResult() => result;
        public Point3d Point() => point;

        public GetResult Get()
        {
            result = Result.Cancel;
            while (true)
            {
                var s = RhinoApp.ReadLine(prompt + (options.Count == 0 ? "" : " (" + string.Concat(options.Select(o => " " + o.Name + "=" + o.Text)) + " )"));
                if (string.IsNullOrEmpty(s)) return GetResult.Cancel;
                var option = options.FirstOrDefault(o => o.Name.Equals(s, StringComparison.OrdinalIgnoreCase));
                if (option != null)
                {
                    optionIndex = options.IndexOf(option) + 1;
                    if (option.Value is OptionToggle t) t.CurrentValue = !t.CurrentValue;
                    else if (!option.Set(RhinoApp.ReadLine(option.Name + " <" + option.Text + ">")))
                        RhinoApp.WriteLine(option.Name + " stays " + option.Text + ": give " + (option.List == null ? "a number in its range." : string.Join(" or ", option.List) + "."));
                    result = Result.Success;
                    return GetResult.Option;
                }
                var xyz = s.Split(',').Select(w => CommandLineOption.Number(w, double.MinValue, double.MaxValue)).ToList();
                if (xyz.Count is 2 or 3 && xyz.All(v => v != null))
                {
                    point = new Point3d(xyz[0].Value, xyz[1].Value, xyz.Count == 3 ? xyz[2].Value : 0);
                    // The cursor stands at the point before the click: the preview is drawn there once.
                    var e = new GetPointDrawEventArgs(point, new DisplayPipeline());
                    DynamicDraw?.Invoke(this, e);
                    if (e.Display.Ends.Count > 0)
                    {
                        var box = new BoundingBox(e.Display.Ends);
                        RhinoApp.WriteLine("Preview: " + e.Display.Ends.Count / 2 + " lines, box " + box.Min + " to " + box.Max);
                    }
                    result = Result.Success;
                    return GetResult.Point;
                }
                RhinoApp.WriteLine("Not a point or an option: " + s);
            }
        }
    }
}
