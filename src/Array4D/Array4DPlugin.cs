/*
 * Rhino plug-in class whose constructor stores the new instance in the static Instance property.
 */
using Rhino.PlugIns;

namespace Array4D
{
    public class Array4DPlugin : PlugIn
    {
        public Array4DPlugin()
        {
            Instance = this;
        }

        public static Array4DPlugin Instance { get; private set; }
    }
}
