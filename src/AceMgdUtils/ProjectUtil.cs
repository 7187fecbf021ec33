/*
 * Reads numbered settings from the active project's file. It asks the host for the active project
 * through a LISP-callable function, then returns the rest of the first line starting with +[N].
 * The integer overload reuses the string one and parses its result.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;


using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace AceMgdUtils
{
    public class ProjectUtil
    {
        /// <summary>Setting N of the active project: the text after +[N] in its .wdp file.</summary>
        public static bool GetProjectSetting(int index, ref string value)
        {
            ResultBuffer rb = new ResultBuffer(new TypedValue((int)LispDataType.Text, "ace_getactiveproject"));
            // A null result from Invoke, an empty array, or a first item that is not a string all
            // lead to false below.
            TypedValue[] project = Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(rb)?.AsArray() ?? new TypedValue[0];
            string wdpFile = project.Length > 0 ? project[0].Value as string : null;
            if (string.IsNullOrEmpty(wdpFile) || !System.IO.File.Exists(wdpFile))
            {
                return false;
            }
            // The prefix ends with ], so index 1 never matches a +[10] line.
            string prefix = "+[" + index + "]";
            foreach (string line in System.IO.File.ReadLines(wdpFile))
            {
                if (line.StartsWith(prefix))
                {
                    // For index 3 and the line +[3]ABC, value becomes ABC. Whenever false is
                    // returned, value is left unchanged.
                    value = line.Substring(prefix.Length);
                    return true;
                }
            }
            return false;
        }

        public static bool GetProjectSetting(int index, ref int value)
        {
            string text = null;
            int number;
            // Surrounding whitespace is trimmed before parsing. Text that is not an integer
            // returns false and leaves value untouched.
            if (!GetProjectSetting(index, ref text) || !int.TryParse(text.Trim(), out number))
            {
                return false;
            }
            value = number;
            return true;
        }
    }
}
