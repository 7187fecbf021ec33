/*
 * Converts between the host's lisp values and the catalog browser's lookup types. getCatalogFile
 * asks the host's lisp for the catalog file through Application.Invoke. processCatLookupInput
 * copies the lookup command's arguments into a CatLkupData. createLookupReturnBuf turns the chosen
 * row back into a list of strings for lisp.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical.SharedControl;
using AceCommonWrapper;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    internal static class LispUtil
    {
        /// <summary>The primary catalog file, as the host's lisp resolves it.</summary>
        public static string getCatalogFile()
        {
            ResultBuffer rb = new ResultBuffer(new TypedValue((int)AcLisType.LT_STRING, "wd_get_cat_lukup_fnam"));
            // A null result from Invoke becomes an empty array, so the method returns "" instead
            // of throwing.
            TypedValue[] rtn = Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(rb)?.AsArray() ?? new TypedValue[0];
            // Only a string in the first position counts: a nil answer, a number or an empty
            // result all give "".
            return rtn.Length > 0 && rtn[0].TypeCode == (int)AcLisType.LT_STRING ? (string)rtn[0].Value : "";
        }

        /// <summary>(AECatLkup family manufacturer catalog assemblycode): a nil or missing argument searches any value.</summary>
        public static void processCatLookupInput(ResultBuffer args, CatLkupData data)
        {
            string[] fields = new string[4];
            TypedValue[] values = args != null ? args.AsArray() : new TypedValue[0];
            // Arguments past the fourth are ignored, and a non-string argument such as nil leaves
            // its field null. For example, ("PB" nil "800T") gives Family "PB", Mfg null,
            // CatalogNum "800T" and AssemblyCode null.
            for (int i = 0; i < values.Length && i < fields.Length; i++)
            {
                if (values[i].TypeCode == (int)AcLisType.LT_STRING)
                {
                    fields[i] = (string)values[i].Value;
                }
            }
            data.Family = fields[0];
            data.Mfg = fields[1];
            data.CatalogNum = fields[2];
            data.AssemblyCode = fields[3];
        }

        /// <summary>The chosen row for lisp: (manufacturer catalog assemblycode family catalogfile), nil when none was chosen.</summary>
        public static ResultBuffer createLookupReturnBuf(CatLkupData data, RowInfo row)
        {
            if (row == null)
            {
                return null;
            }
            ResultBuffer rb = new ResultBuffer();
            // The order is fixed (manufacturer, catalog, assembly code, family, catalog file), and
            // each null becomes "", so lisp always gets five strings.
            foreach (string value in new[] { row.Mfg, row.CatalogNum, row.AssemblyCode, row.FamilyName, data.DBFileName })
            {
                rb.Add(new TypedValue((int)AcLisType.LT_STRING, value ?? ""));
            }
            return rb;
        }
    }
}
