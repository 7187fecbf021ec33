// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: one drawing session with documents, system variables,
// the command line (standard input and output), the registered .NET commands and the host's lisp functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed)
        {
            Name = name;
            Changed = changed;
        }

        public string Name { get; }
        public bool Changed { get; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        public DocumentLockModeChangedEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class Document
    {
        private readonly Queue<string> _pending = new Queue<string>();
        private bool _running;

        public event CommandEventHandler CommandEnded;

        /// <summary>Queues the text as typed input: it runs when the current command ends, or when the host is idle.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // This stub ignores activate, wrapUpInactiveDoc and echoCommand, unlike AutoCAD; Run
            // echoes every queued line.
            _pending.Enqueue(command);
            if (!_running)
            {
                Core.Application.MainWindow.Post(() => Execute(null));
            }
        }

        /// <summary>Runs a line typed on the command line, then all text queued meanwhile.</summary>
        public void Execute(string line)
        {
            bool outer = !_running;
            _running = true;
            try
            {
                if (line != null)
                {
                    Run(line);
                }
                while (outer && _pending.Count > 0)
                {
                    Run(_pending.Dequeue());
                }
            }
            finally
            {
                _running = !outer;
            }
        }

        public void CloseAndDiscard() => Core.Application.DocumentManager.Remove(this);

        private void Run(string text)
        {
            text = text.Trim();
            if (text.Length == 0)
            {
                return;
            }
            Console.WriteLine("Command: " + text);
            // Unlike AutoCAD, a lisp expression is not evaluated here; it only raises
            // DocumentLockModeChanged with the text after a '#'.
            if (text.StartsWith("("))
            {
                Core.Application.DocumentManager.RaiseLockModeChanged("#" + text);
                return;
            }
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string name = words[0].ToUpperInvariant();
            // Only the form SETVAR name value is handled: a value that parses as a short is stored
            // as a number, and anything else as text.
            if (name == "SETVAR" && words.Length == 3)
            {
                short number;
                Core.Application.SetSystemVariable(words[1], short.TryParse(words[2], out number) ? (object)number : words[2]);
            }
            else if (Core.Application.Commands.ContainsKey(name))
            {
                Core.Application.SetSystemVariable("CMDNAMES", name);
                try
                {
                    Core.Application.Commands[name]();
                }
                finally
                {
                    Core.Application.SetSystemVariable("CMDNAMES", "");
                }
                CommandEnded?.Invoke(this, new CommandEventArgs(name));
            }
            else
            {
                // Unlike AutoCAD, an unknown name prints no error and runs no C: lisp function;
                // only the lock-mode event is raised.
                Core.Application.DocumentManager.RaiseLockModeChanged("#(C:" + name);
            }
        }
    }

    public class DocumentCollection
    {
        private readonly List<Document> _documents = new List<Document>();

        public Document MdiActiveDocument { get; private set; }

        public int Count => _documents.Count;

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        /// <summary>Opens a new drawing and makes it the active one.</summary>
        public Document Add(string templateFileName)
        {
            // The template name is ignored in this stub.
            var document = new Document();
            _documents.Add(document);
            Activate(document);
            return document;
        }

        internal void Remove(Document document)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
            _documents.Remove(document);
            if (MdiActiveDocument == document)
            {
                Activate(_documents.LastOrDefault());
            }
        }

        private void Activate(Document document)
        {
            MdiActiveDocument = document;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(document));
        }

        internal void RaiseLockModeChanged(string globalCommandName) =>
            DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs(globalCommandName));
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

        /// <summary>
        /// This stub opens no help and only prints the file and topic.
        /// </summary>
        public static void InvokeHelp(string helpFile, string helpTopic) => Console.WriteLine("Help: " + helpFile + " " + helpTopic);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>
        {
            { "CMDNAMES", "" }, { "TILEMODE", (short)1 }, { "CLEANSCREENSTATE", (short)0 }
        };

        private static Windows.Window _mainWindow;

        internal static readonly Dictionary<string, Action> Commands = new Dictionary<string, Action>();

        static Application()
        {
            DocumentManager.Add("Drawing1.dwg");
        }

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static Windows.Window MainWindow => _mainWindow ?? (_mainWindow = new Windows.Window());

        /// <summary>The host's settings that its lisp answers with: the active project's .wdp file and the catalog file.</summary>
        public static string ActiveProject { get; set; }
        public static string CatalogFile { get; set; }

        /// <summary>The lisp functions that Invoke calls, by name: those of AutoCAD Electrical that the plug-in calls, and the registered ones.</summary>
        public static Dictionary<string, Func<ResultBuffer, ResultBuffer>> LispFunctions { get; } =
            new Dictionary<string, Func<ResultBuffer, ResultBuffer>>(StringComparer.OrdinalIgnoreCase)
            {
                { "c:AEICONMENU", args => IconMenu() },
                { "wd_pins_luk4_pinlist", args => Nil() },
                { "wd_bomr_do_q_bom", args => { Console.WriteLine("wd_bomr_do_q_bom " + args); return Nil(); } },
                { "ace_getactiveproject", args => Text(ActiveProject) },
                { "wd_get_cat_lukup_fnam", args => Text(CatalogFile) }
            };

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!SystemVariables.TryGetValue(name.ToUpperInvariant(), out value))
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown system variable " + name);
            }
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            // Unlike AutoCAD, which rejects unknown and read-only variables, any name is stored
            // here, CMDNAMES included, and a change is reported even when the value is the same.
            SystemVariables[name.ToUpperInvariant()] = value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant(), true));
        }

        /// <summary>Calls the lisp function named by the first value with the other values.</summary>
        public static ResultBuffer Invoke(ResultBuffer args)
        {
            TypedValue[] values = args.AsArray();
            Func<ResultBuffer, ResultBuffer> function;
            if (values.Length == 0 || !LispFunctions.TryGetValue(values[0].Value as string ?? "", out function))
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "no function definition");
            }
            return function(new ResultBuffer(values.Skip(1).ToArray()));
        }

        public static bool? ShowModalWindow(System.Windows.Window window) => window.ShowDialog();

        /// <summary>Registers the [CommandMethod]s and [LispFunction]s of a loaded plug-in, as AutoCAD does when it loads one.</summary>
        public static void RegisterCommands(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (MethodInfo method in types.SelectMany(t => t.GetMethods()))
            {
                var command = method.GetCustomAttribute<CommandMethodAttribute>();
                var lisp = method.GetCustomAttribute<LispFunctionAttribute>();
                if (command != null)
                {
                    // One instance is made here at registration and shared by all documents,
                    // whereas AutoCAD makes one per document; the command flags are not used.
                    object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
                    Commands[command.GlobalName.ToUpperInvariant()] = () => method.Invoke(target, null);
                }
                if (lisp != null)
                {
                    // Lisp methods are invoked with no target, so only static ones work here,
                    // unlike AutoCAD.
                    LispFunctions[lisp.GlobalName] = args => (ResultBuffer)method.Invoke(null, new object[] { args });
                }
            }
        }

        private static ResultBuffer IconMenu()
        {
            // The icon menu is not shown; the block name is read from the console, and a blank
            // line or end of input gives nil.
            Console.Write("Block name: ");
            string name = Console.ReadLine()?.Trim();
            return string.IsNullOrEmpty(name) ? Nil() : Text(name);
        }

        private static ResultBuffer Nil() => new ResultBuffer(new TypedValue((int)LispDataType.Nil));

        private static ResultBuffer Text(string text) => text == null ? Nil() : new ResultBuffer(new TypedValue((int)LispDataType.Text, text));
    }
}
