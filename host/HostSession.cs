using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.Host
{
    /// <summary>
    /// Plays Excel for the add-in: loads Connect as Excel loads a COM add-in, shows its ribbon, and runs a user's
    /// commands (one a line) on a WinForms message loop, so that the dialogs the add-in opens take input too.
    /// </summary>
    public class HostSession
    {
        private readonly TextWriter m_out;
        private readonly ConcurrentQueue<string> m_queue = new ConcurrentQueue<string>();
        /// <summary>
        /// A hidden control whose handle is created in the constructor, on the thread that later
        /// calls Run. Other threads post Pump onto the message loop through its BeginInvoke.
        /// </summary>
        private readonly Control m_waker = new Control();
        private readonly List<XElement> m_ribbonControls = new List<XElement>();
        /// <summary>
        /// How many commands are on the stack. A command that opens a modal dialog stays inside
        /// ShowDialog while the next command runs in that dialog's loop.
        /// </summary>
        private int m_depth;
        private bool m_inputEnded;
        private bool m_quit;

        public Excel.ApplicationClass App { get; private set; }
        public Connect AddIn { get; private set; }
        public RibbonUI Ribbon { get; private set; }

        public HostSession(TextWriter output)
        {
            m_out = output;
            m_waker.CreateControl();
        }

        /// <summary>Copies the sample workspace for this run unless LORRINOR_WORKSPACE names one.</summary>
        public static string PrepareWorkspace()
        {
            string folder = Environment.GetEnvironmentVariable("LORRINOR_WORKSPACE");
            if (!string.IsNullOrEmpty(folder))
            {
                return folder;
            }
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            // Each run gets a fresh folder named from the first 8 hex digits of a new GUID, so the
            // shipped sample is never written to.
            folder = Path.Combine(Path.GetTempPath(), "lorrinor-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Keeps the part of the path below the sample folder, so "...\sample\data\a.xml"
                // becomes "data\a.xml" under the new folder.
                string target = Path.Combine(folder, file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Later calls in this process find the variable set and reuse the same copy.
            Environment.SetEnvironmentVariable("LORRINOR_WORKSPACE", folder);
            return folder;
        }

        /// <summary>Starts Excel with a blank workbook and loads the add-in as Excel does.</summary>
        public void Load()
        {
            App = new Excel.ApplicationClass();
            App.Workbooks.Add(Type.Missing);
            AddIn = new Connect();
            Array custom = new object[0];
            AddIn.OnConnection(App, ext_ConnectMode.ext_cm_Startup, new COMAddInClass(), ref custom);
            AddIn.OnStartupComplete(ref custom);
            XElement ui = XElement.Parse(((IRibbonExtensibility)AddIn).GetCustomUI("Microsoft.Excel.Workbook"));
            // Tabs and groups only hold controls, so they are left out of the listing and cannot
            // be clicked.
            m_ribbonControls.AddRange(ui.Descendants().Where(e => e.Attribute("id") != null && e.Name.LocalName != "tab" && e.Name.LocalName != "group"));
            Ribbon = new RibbonUI();
            // The add-in gets its IRibbonUI through the callback named by onLoad, before any
            // command runs.
            Callback((string)ui.Attribute("onLoad"), Ribbon);
        }

        /// <summary>Unloads the add-in as Excel does when it closes.</summary>
        public void Unload()
        {
            Array custom = new object[0];
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        private object Callback(string name, params object[] args)
        {
            // Callbacks are looked up by name among Connect's public methods. They must be public
            // and not overloaded, or GetMethod fails.
            return typeof(Connect).GetMethod(name).Invoke(AddIn, args);
        }

        // ---------- the message loop ----------

        /// <summary>Queues a command; it runs on the message loop, inside an open dialog's loop when one is open.</summary>
        public void Enqueue(string line)
        {
            m_queue.Enqueue(line);
            Wake();
        }

        /// <summary>No more commands will come: the session quits once those queued have run.</summary>
        public void EndInput()
        {
            m_inputEnded = true;
            Wake();
        }

        private void Wake()
        {
            try
            {
                // This throws once Run has disposed the control; a command queued that late is
                // dropped.
                m_waker.BeginInvoke((MethodInvoker)Pump);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>Runs the message loop until the commands have run and the session has quit.</summary>
        public void Run()
        {
            // Pump also runs whenever the loop goes idle, so it must return without effect when
            // there is nothing to do.
            EventHandler idle = delegate { Pump(); };
            Application.Idle += idle;
            Wake();
            Application.Run();
            Application.Idle -= idle;
            // The control is disposed only after the loop ends, so every Wake during the run still
            // reaches it.
            m_waker.Dispose();
        }

        /// <summary>Loads the add-in, runs these commands as a user types them, unloads it; returns what was printed.</summary>
        public static string RunScript(params string[] lines)
        {
            StringWriter output = new StringWriter();
            HostSession session = new HostSession(output);
            session.Load();
            foreach (string line in lines)
            {
                session.Enqueue(line);
            }
            session.EndInput();
            session.Run();
            return output.ToString();
        }

        private void Pump()
        {
            if (m_quit)
            {
                return;
            }
            // a command runs inside the loop of the dialog that the command below it opened: once that dialog is closed,
            // its loop has to end (and that command go on) before the next command runs
            if (Application.OpenForms.Cast<Form>().Count(f => f.Visible && f.Modal) < m_depth)
            {
                return;
            }
            string line;
            if (!m_queue.TryDequeue(out line))
            {
                Form dialog = OpenDialog();
                if (m_inputEnded && dialog != null)
                {
                    // no command is left to answer it: the user closes it
                    m_out.WriteLine("closing the dialog that was left open: " + DialogDriver.Describe(dialog));
                    dialog.DialogResult = DialogResult.Cancel;
                }
                else if (m_inputEnded && m_depth == 0)
                {
                    // Quit runs only when no command is on the stack, so every dialog and the
                    // command that opened it have finished.
                    Execute("quit");
                }
                return;
            }
            // Raised before the command runs, so a Pump reached inside a dialog this command opens
            // counts it.
            m_depth++;
            try
            {
                Execute(line);
            }
            finally
            {
                m_depth--;
            }
            // Once input has ended, one more pass is needed to close a leftover dialog or to quit,
            // even with the queue empty.
            if (!m_queue.IsEmpty || m_inputEnded)
            {
                Wake();
            }
        }

        // ---------- commands ----------

        private static readonly string[] DIALOGCOMMANDS = { "dialog", "choose", "set", "press", "quit" };

        /// <summary>Runs one command and prints what it shows.</summary>
        public void Execute(string line)
        {
            List<string> words = Split(line);
            // Blank lines and lines starting with "#" are skipped without being echoed.
            if (words.Count == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            m_out.WriteLine("> " + line);
            Form dialog = OpenDialog();
            // The first word is compared lower-cased, so "Press" counts as a dialog command too.
            if (dialog != null && !DIALOGCOMMANDS.Contains(words[0].ToLowerInvariant()))
            {
                // Excel takes nothing else while a dialog is open
                m_out.WriteLine("answer the open dialog first: " + DialogDriver.Describe(dialog));
                return;
            }
            try
            {
                Run(words[0].ToLowerInvariant(), words.Skip(1).ToList());
            }
            catch (Exception e)
            {
                // Reflection wraps the add-in's exception in TargetInvocationException. It is
                // unwrapped so the printed type and message are the add-in's own.
                Exception inner = e;
                while (inner is TargetInvocationException && inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }
                m_out.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
                // Any value prints the whole outer exception with its stack trace.
                if (Environment.GetEnvironmentVariable("LORRINOR_TRACE") != null)
                {
                    m_out.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// A command given too few words fails on args[n] with ArgumentOutOfRangeException, which
        /// Execute prints as an error.
        /// </summary>
        private void Run(string command, List<string> args)
        {
            switch (command)
            {
                case "ribbon": ListRibbon(); break;
                case "click": ClickRibbon(args[0]); break;
                case "menus": ListBars(args.Count > 0 ? args[0] : null); break;
                case "menu": ClickMenu(args[0], args[1]); break;
                case "select": App.UserSelect(ParseRange(args[0])); break;
                case "type": TypeInto(ParseRange(args[0]), args.Count > 1 ? string.Join(" ", args.Skip(1)) : ""); break;
                case "dblclick": m_out.WriteLine("cancel: " + App.UserDoubleClick(ParseRange(args[0]))); break;
                case "rclick": App.UserRightClick(ParseRange(args[0])); ListBars("Cell"); break;
                case "rclicktab": App.UserActivate(Sheet(args[0])); ListBars("Ply"); break;
                case "activate": App.UserActivate(Sheet(args[0])); break;
                case "workbook": App.UserActivate(Book(args[0])); break;
                case "close": m_out.WriteLine(App.UserCloseWorkbook(Book(args[0])) ? "closed" : "not closed"); break;
                case "key": PressKey(args[0]); break;
                case "call": CallAddIn(args[0], args.Skip(1).ToList()); break;
                case "show": ShowSheet(args.Count > 0 ? Sheet(args[0]) : (Excel.Worksheet)App.ActiveSheet); break;
                case "workbooks": ListWorkbooks(); break;
                case "status": m_out.WriteLine("status bar: " + App.StatusBar); break;
                // The escapes \t and \n become a tab and CR LF, as in text copied from cells. For
                // example, "a\tb\nc" gives two rows.
                case "clipboard": Clipboard.SetText(string.Join(" ", args).Replace("\\t", "\t").Replace("\\n", "\r\n")); break;
                case "shapes": ListShapes((Excel.Worksheet)App.ActiveSheet); break;
                case "textbox": ChangeTextBox(args[0], args[1], args.Skip(2).ToList()); break;
                case "printed": App.PrintLog.ForEach(m_out.WriteLine); break;
                case "dialog": DescribeDialog(); break;
                case "choose": DialogDriver.Choose(NeedDialog(), args[0], args.Skip(1).ToArray()); break;
                case "set": DialogDriver.Set(NeedDialog(), args[0], args.Count > 1 ? string.Join(" ", args.Skip(1)) : ""); break;
                case "press": DialogDriver.Press(NeedDialog(), args[0]); break;
                case "quit": Quit(); break;
                default: m_out.WriteLine("unknown command; commands: ribbon, click, menus, menu, select, type, dblclick, rclick, rclicktab, activate, workbook, close, key, call, show, workbooks, status, printed, clipboard, shapes, textbox, dialog, choose, set, press, quit"); break;
            }
        }

        private void Quit()
        {
            // Cancelling the innermost dialog lets its ShowDialog return. The rest of the shutdown
            // comes from Pump once the loops have unwound.
            Form dialog = OpenDialog();
            if (dialog != null)
            {
                // the dialogs close first, and what opened them ends; then the add-in unloads, as when the input ends
                string rest;
                // Commands still queued are dropped, since quit ends the session.
                while (m_queue.TryDequeue(out rest))
                {
                }
                m_inputEnded = true;
                dialog.DialogResult = DialogResult.Cancel;
                return;
            }
            // Set before unloading, so no Pump reached while the add-in unloads runs another
            // command.
            m_quit = true;
            Unload();
            m_out.WriteLine("add-in unloaded");
            Application.ExitThread();
        }

        private void ListRibbon()
        {
            foreach (XElement control in m_ribbonControls)
            {
                RibbonControl rc = new RibbonControl((string)control.Attribute("id"), (string)control.Attribute("tag"));
                string enabledBy = (string)control.Attribute("getEnabled");
                // A control without getEnabled is always enabled. With it, the add-in decides on
                // every listing.
                bool enabled = enabledBy == null || (bool)Callback(enabledBy, rc);
                string labelBy = (string)control.Attribute("getLabel");
                string label = labelBy != null ? (string)Callback(labelBy, rc) : (string)control.Attribute("label");
                // Each line holds the id padded to 16, the state padded to 8, then the label.
                // Label controls show "label" in place of a state.
                m_out.WriteLine(string.Format("{0,-16} {1,-8} {2}", rc.Id, control.Name.LocalName == "labelControl" ? "label" : enabled ? "enabled" : "disabled", label));
            }
        }

        private void ClickRibbon(string id)
        {
            // An unknown id throws from First and is printed as an error.
            XElement control = m_ribbonControls.First(c => (string)c.Attribute("id") == id);
            RibbonControl rc = new RibbonControl(id, (string)control.Attribute("tag"));
            string enabledBy = (string)control.Attribute("getEnabled");
            if (enabledBy != null && !(bool)Callback(enabledBy, rc))
            {
                m_out.WriteLine(id + " is disabled");
                return;
            }
            Callback((string)control.Attribute("onAction"), rc);
        }

        private void ListBars(string only)
        {
            foreach (CommandBar bar in (CommandBarsClass)App.CommandBars)
            {
                string name = ((CommandBarClass)bar).Name;
                if (only != null && !string.Equals(only, name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                m_out.WriteLine(name + ":");
                // The full listing shows only controls the add-in added. Naming a bar shows its
                // built-in controls as well, and nested popups are always listed in full.
                ListControls(bar.Controls, "  ", only == null);
            }
        }

        private void ListControls(CommandBarControls controls, string indent, bool ownOnly)
        {
            foreach (CommandBarControl control in controls)
            {
                CommandBarControlBase c = (CommandBarControlBase)control;
                if ((ownOnly && c.BuiltIn) || !c.Visible)
                {
                    continue;
                }
                m_out.WriteLine(indent + c.Caption + (c.Enabled ? "" : " (disabled)"));
                if (control is CommandBarPopup)
                {
                    ListControls(((CommandBarPopup)control).Controls, indent + "  ", false);
                }
            }
        }

        private void ClickMenu(string barName, string path)
        {
            CommandBarControls controls = App.CommandBars[barName].Controls;
            CommandBarControl found = null;
            foreach (string caption in path.Split('/'))
            {
                // Ampersands are dropped on both sides, so "Tools" matches "&Tools". Each "/" step
                // goes one popup deeper.
                found = controls.Cast<CommandBarControl>().First(c => c.Caption.Replace("&", "") == caption.Replace("&", ""));
                if (found is CommandBarPopup)
                {
                    controls = ((CommandBarPopup)found).Controls;
                }
            }
            // Only the control named by the last step is checked and run. It must be a button, or
            // the cast throws and an error is printed.
            if (!found.Enabled)
            {
                m_out.WriteLine(path + " is disabled");
                return;
            }
            ((CommandBarButtonClass)found).Execute();
        }

        // a user selects the cell, then types into it
        private void TypeInto(Excel.Range cell, string text)
        {
            // Selecting first lets the add-in see the selection change before the edit, in the
            // order a user causes them.
            App.UserSelect(cell);
            App.UserType(cell, text);
        }

        private void PressKey(string key)
        {
            if (!KeyboardHook.Press(key))
            {
                m_out.WriteLine("the add-in did not take " + key);
            }
        }

        private void CallAddIn(string name, List<string> args)
        {
            // The method is chosen by name and argument count only, taking the first match in
            // reflection order.
            MethodInfo method = typeof(Connect).GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Count);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                Type type = parameters[i].ParameterType;
                // "1,2,3" becomes an int[], and "$moniker" is replaced by the add-in's workspace
                // moniker. Any other word goes through Convert.ChangeType, which uses the current
                // culture.
                values[i] = type == typeof(int[]) ? args[i].Split(',').Select(int.Parse).ToArray()
                    : args[i] == "$moniker" ? AddIn.getWorkspaceMoniker()
                    : Convert.ChangeType(args[i], type);
            }
            object result = method.Invoke(AddIn, values);
            if (method.ReturnType != typeof(void))
            {
                m_out.WriteLine("returned: " + result);
            }
        }

        // the pictures and text boxes (annotations, markups) of a sheet
        private void ListShapes(Excel.Worksheet sheet)
        {
            // Shapes are numbered from 1.
            for (int p = 1; p <= sheet.Shapes.Count; p++)
            {
                Excel.Shape shape = sheet.Shapes.Item(p);
                m_out.WriteLine(string.Format("picture {0} at {1},{2}", shape.Name, shape.Left, shape.Top));
            }
            int i = 0;
            foreach (Excel.TextBox box in TextBoxes(sheet))
            {
                // Numbered from 1, the same numbers ChangeTextBox takes.
                m_out.WriteLine(string.Format("textbox {0} at {1},{2}: {3}", ++i, box.Left, box.Top, box.Text));
            }
        }

        private static Excel.TextBox[] TextBoxes(Excel.Worksheet sheet)
        {
            Excel.TextBoxes boxes = (Excel.TextBoxes)sheet.TextBoxes(Type.Missing);
            // Yields an empty array when the sheet has no text boxes.
            return Enumerable.Range(1, boxes.Count).Select(i => (Excel.TextBox)boxes.Item(i)).ToArray();
        }

        /// <summary>What a user does to a text box (its number in "shapes", or "last"): types its text, drags it, deletes it.</summary>
        private void ChangeTextBox(string which, string action, List<string> args)
        {
            Excel.TextBox[] boxes = TextBoxes((Excel.Worksheet)App.ActiveSheet);
            // "last" on a sheet with no boxes throws from Last. A number is the 1-based one
            // printed by shapes.
            Excel.TextBox box = which == "last" ? boxes.Last() : boxes[int.Parse(which) - 1];
            switch (action)
            {
                case "text": box.Text = string.Join(" ", args); break;
                // Offsets in points, added to the current position.
                case "move": box.Left += double.Parse(args[0]); box.Top += double.Parse(args[1]); break;
                case "delete": box.Delete(); break;
            }
        }

        private void ListWorkbooks()
        {
            foreach (Excel.Workbook book in App.Workbooks)
            {
                string sheets = string.Join(", ", book.Worksheets.Cast<Excel.Worksheet>().Select(s => s.Name));
                m_out.WriteLine((book == App.ActiveWorkbook ? "* " : "  ") + book.Name + ": " + sheets);
            }
        }

        private void ShowSheet(Excel.Worksheet sheet)
        {
            m_out.WriteLine("[" + ((Excel.Workbook)sheet.Parent).Name + "]" + sheet.Name + ":");
            Excel.Range used = sheet.UsedRange;
            // UsedRange need not begin at A1, so the loops start at 1 and end at its last cell.
            // For example, B3:D5 gives rows 5 and columns 4.
            int rows = used.Row + used.Rows.Count - 1, columns = used.Column + used.Columns.Count - 1;
            for (int row = 1; row <= rows; row++)
            {
                StringBuilder cells = new StringBuilder();
                for (int column = 1; column <= columns; column++)
                {
                    Excel.Range cell = sheet.Cells[row, column];
                    object value = cell.Value2;
                    // Empty cells and cells holding an empty string are left out.
                    if (value != null && value.ToString().Length > 0)
                    {
                        cells.Append("  " + cell.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing) + "=" + value);
                    }
                }
                if (cells.Length > 0)
                {
                    // Drops the two spaces in front of the first cell.
                    m_out.WriteLine(cells.ToString().Substring(2));
                }
            }
        }

        private Excel.Workbook Book(string name)
        {
            // Returns the first workbook whose name starts with the text, ignoring case, so "book"
            // finds "Book1".
            return App.Workbooks.Cast<Excel.Workbook>().First(b => b.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        }

        private Excel.Worksheet Sheet(string name)
        {
            // Sheets are looked up in the active workbook only.
            return (Excel.Worksheet)App.ActiveWorkbook.Worksheets[name];
        }

        /// <summary>"B3", "B3:D3", "Field12" or any of them behind "Sheet!", on the active sheet otherwise.</summary>
        private Excel.Range ParseRange(string text)
        {
            // A quoted sheet name loses its quotes, so "'My Sheet'!B3" reads B3 on My Sheet. With
            // no "!", Substring(0) keeps the whole text.
            int bang = text.LastIndexOf('!');
            Excel.Worksheet sheet = bang < 0 ? (Excel.Worksheet)App.ActiveSheet : Sheet(text.Substring(0, bang).Trim('\''));
            return sheet.Range[text.Substring(bang + 1), Type.Missing];
        }

        // ---------- dialogs ----------

        private static Form OpenDialog()
        {
            return DialogDriver.Find();
        }

        private Form NeedDialog()
        {
            Form form = OpenDialog();
            if (form == null)
            {
                throw new InvalidOperationException("no dialog is open");
            }
            return form;
        }

        private void DescribeDialog()
        {
            Form form = OpenDialog();
            m_out.WriteLine(form == null ? "no dialog is open" : DialogDriver.Describe(form));
        }

        /// <summary>
        /// Splits at whitespace outside double quotes. The quote marks are dropped, and a quote
        /// left open runs to the end of the line.
        /// </summary>
        private static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    // A word starts at a quote, so "" yields an empty word rather than none.
                    word = word ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                    }
                    word = null;
                }
                else
                {
                    (word = word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }
    }

    /// <summary>The ribbon as the add-in sees it: the host asks for the controls' states each time it lists them, so a refresh has nothing to do.</summary>
    public class RibbonUI : IRibbonUI
    {
        /// <summary>
        /// The host asks the add-in for every state on each listing, so there is nothing to
        /// refresh.
        /// </summary>
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
    }

    /// <summary>A ribbon control handed to the add-in's callbacks.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag) { Id = id; Tag = tag; }
        public string Id { get; private set; }
        public object Context { get { return null; } }
        public string Tag { get; private set; }
    }
}
