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

    }
}
