/*
 * Declares an empty public utility class beside AutoCAD COM interop imports.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace AceMgdUtils
{
    public class InfoCenterUtil
    {

    }
}
