/*
 * Two static helpers: one splits a semicolon-separated library path list into its non-empty
 * entries, and the other builds a predicate that matches names against a '#'-prefixed command
 * name.
 */
using System;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    internal static class Util
    {
        /// <summary>
        /// Returns null rather than an empty collection when there is nothing to keep: "a;;b;"
        /// gives {"a","b"}, while null, "" or ";;" give null.
        /// </summary>
        public static Collection<string> ParseLibPaths(string libPaths)
        {
            Collection<string> libs = null;
            if (libPaths != null && libPaths.Length > 0)
            {
                string[] libraries = libPaths.Split(';');
                foreach (string libpath in libraries)
                {
                    if (libpath.Length > 0)
                    {
                        if (libs == null)
                        {
                            libs = new Collection<string>();
                        }
                        libs.Add(libpath);
                    }
                }
            }

            return libs;
        }

        public static Predicate<string> ByCommandName(string cmdName)
        {
            return new Predicate<string>(delegate(string name)
            {
                string localname = null;
                // The match is true only when cmdName is '#' plus at least one character and the
                // rest starts with the tested name. With "#INSERT", "INS" matches, but "INSERTX"
                // and a plain "INSERT" command name do not.
                if (cmdName.Length > 1 && cmdName[0] == '#')
                {
                    localname = cmdName.Substring(1);
                }
                return (localname != null && localname.StartsWith(name));
            });
        }
    }
}
