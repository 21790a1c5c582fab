// The short example that does MMC's part for the snap-in here (MMC is not on Linux); not MMC.
// It creates the class whose ProgId is MMCLibrary.TestSnapin from MMCLinkAlgorithm.dll beside it
// and relays typed commands (one a line on stdin) to it through the stand-in library
// (stubs/Ironring.Management.MMC), printing the scope tree and the result pane. Dialogs the
// snap-in opens are real WinForms windows; when it calls Application.Exit the host ends.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ironring.Management.MMC;
using MenuItem = Ironring.Management.MMC.MenuItem;

namespace MmcHost
{
    /// <summary>The list header: collects the columns the node inserts.</summary>
    internal class Header : IHeaderCtrl2
    {
        public readonly List<Column> Columns = new List<Column>();

        public void InsertColumn(int nCol, string title, int nFormat, int nWidth)
        {
            Columns.Add(new Column { Col = nCol, Title = title, Width = nWidth });
        }
    }

    internal class Column
    {
        public int Col, Width;
        public string Title;
    }

    internal static class Program
    {
        private const string ProgId = "MMCLibrary.TestSnapin";
        private const int HiddenColumn = -4, MultiSelect = 0x0002;

        private static Assembly assembly;
        private static SnapinBase snapin;
        private static BaseNode selected;
        private static bool quitting;

        [STAThread]
        private static int Main()
        {
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            assembly = Assembly.LoadFrom(Path.Combine(dir, "MMCLinkAlgorithm.dll"));
            Type type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                .Cast<ProgIdAttribute>().Any(a => a.Value == ProgId));
            if (type == null)
            {
                Console.WriteLine("no class with ProgId " + ProgId);
                return 1;
            }
            // Unlike MMC, which creates a snap-in through COM from the CLSID it finds registered,
            // this host finds the class by its ProgIdAttribute through reflection and builds it
            // with Activator, so no registration is involved.
            snapin = (SnapinBase)Activator.CreateInstance(type);
            snapin.Refreshed += delegate { PrintTree(); };
            Application.ApplicationExit += delegate
            {
                if (!quitting)
                    Console.WriteLine("the snap-in closed the console");
            };
            PrintTree();

            // Mono raises ApplicationExit only when a message loop ends, so the commands run from
            // one: each tick reads and runs one command; Application.Exit ends the loop after it.
            Timer prompt = new Timer { Interval = 1 };
            prompt.Tick += delegate
            {
                prompt.Stop();
                quitting = !ReadAndRun();
                if (quitting)
                    Application.ExitThread();
                else
                    prompt.Start();
            };
            prompt.Start();
            // Unlike the MMC console, the host opens no window of its own: only the snap-in's
            // dialogs appear, and input arrives as text lines on stdin.
            Application.Run();
            return 0;
        }

        /// <summary>Reads and runs one command; false at quit or end of input.</summary>
        private static bool ReadAndRun()
        {
            Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null)
                return false;
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            string arg = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                return Run(words[0].ToLowerInvariant(), arg, words);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message.Replace('\r', ' ').Replace('\n', ' '));
                return true;
            }
        }

        private static bool Run(string command, string arg, string[] words)
        {
            switch (command)
            {
                case "tree":
                    PrintTree();
                    return true;
                case "about":
                    ShowAbout();
                    return true;
                case "quit":
                    return false;
                case "select":
                    Select(arg);
                    break;
                case "menu":
                    if (arg.Length == 0)
                    {
                        Console.WriteLine("menu: " + string.Join(", ", Selected().MenuItems.Select(m => m.Name)));
                        return true;
                    }
                    MenuItem item = Selected().MenuItems.Find(m => string.Equals(m.Name, arg, StringComparison.OrdinalIgnoreCase));
                    if (item == null)
                        throw new ArgumentException("no menu item '" + arg + "'");
                    item.Run(selected);
                    break;
                case "pick":
                    if (!Pick(words.Skip(1).Select(int.Parse).ToList()))
                        return true;
                    break;
                case "open":
                    Selected().DoubleClick();
                    break;
                case "delete":
                    Delete();
                    break;
                case "refresh":
                    Selected().OnRefresh();
                    break;
                default:
                    Console.WriteLine("commands: tree, select <name>, menu [<name>], pick <n> [<n> ...], open, delete, refresh, about, quit");
                    return true;
            }
            ShowResultPane();
            return true;
        }

        private static BaseNode Selected()
        {
            if (selected == null)
                throw new InvalidOperationException("no node selected (select <name>)");
            return selected;
        }

        private static IEnumerable<BaseNode> Nodes(BaseNode node)
        {
            return node == null ? Enumerable.Empty<BaseNode>()
                : new[] { node }.Concat(node.Children.ToList().SelectMany(Nodes));
        }

        private static void PrintTree()
        {
            if (snapin.RootNode == null)
                Console.WriteLine("(empty tree)");
            PrintTree(snapin.RootNode, 0);
        }

        private static void PrintTree(BaseNode node, int depth)
        {
            if (node == null)
                return;
            Console.WriteLine((node == selected ? "* " : "  ") + new string(' ', 2 * depth) + node.DisplayName.Trim());
            foreach (BaseNode child in node.Children)
                PrintTree(child, depth + 1);
        }

        private static void Select(string name)
        {
            List<BaseNode> nodes = Nodes(snapin.RootNode).ToList();
            BaseNode node = nodes.FirstOrDefault(n => string.Equals(n.DisplayName.Trim(), name, StringComparison.OrdinalIgnoreCase))
                ?? nodes.FirstOrDefault(n => n.DisplayName.Trim().StartsWith(name, StringComparison.OrdinalIgnoreCase));
            if (node == null)
                throw new ArgumentException("no node '" + name + "'");
            selected = node;
            snapin.ResultViewConsole.Verbs.Enabled.Clear();
            node.Select();
            if (node is ReportNode)
                ((ReportNode)node).RefreshResultView();
        }

        private static bool Pick(List<int> positions)
        {
            ReportNode report = Selected() as ReportNode;
            if (report == null || report.Items.Count == 0)
                throw new InvalidOperationException("no result items to pick");
            if (positions.Count == 0 || positions.Any(p => p < 1 || p > report.Items.Count))
                throw new ArgumentException("pick positions 1 to " + report.Items.Count);
            int options = 0;
            report.GetResultViewType(ref options);
            if (positions.Count > 1 && (options & MultiSelect) == 0)
            {
                Console.WriteLine("this list picks one item at a time");
                return false;
            }
            for (int i = 0; i < report.Items.Count; i++)
                report.Items[i].Selected = positions.Contains(i + 1);
            report.OnSelectResult();
            return true;
        }

        private static void Delete()
        {
            BaseNode node = Selected();
            ReportNode report = node as ReportNode;
            if (report != null && report.Items.Any(i => i.Selected))
                report.OnDelete();
            else
                node.Delete();
            if (!Nodes(snapin.RootNode).Contains(node))
            {
                Console.WriteLine("'" + node.DisplayName.Trim() + "' was removed from the tree");
                selected = null;
            }
        }

        private static void ShowResultPane()
        {
            if (selected == null)
            {
                Console.WriteLine("(nothing selected)");
                return;
            }
            Console.WriteLine("[" + selected.DisplayName.Trim() + "]");
            Header header = new Header();
            selected.OnShowHeader(header);
            List<Column> columns = header.Columns.Where(c => c.Width != HiddenColumn).ToList();
            if (columns.Count > 0)
                Console.WriteLine("    " + string.Join(" | ", columns.Select(c => c.Title)));
            ReportNode report = selected as ReportNode;
            if (report != null)
            {
                for (int i = 0; i < report.Items.Count; i++)
                {
                    ResultItem item = report.Items[i];
                    Console.WriteLine("{0,3}{1} {2}", i + 1, item.Selected ? "*" : " ",
                        string.Join(" | ", columns.Select(c => c.Col < item.Text.Length ? item.Text[c.Col] : "")));
                }
                if (report.Items.Count == 0)
                    Console.WriteLine("    (no items)");
            }
            Console.WriteLine("status: " + snapin.ResultViewConsole.StatusText);
            Console.WriteLine("verbs: " + string.Join(", ", snapin.ResultViewConsole.Verbs.Enabled
                .Where(v => v.Value).Select(v => v.Key.ToString().Replace("MMC_VERB_", "").ToLowerInvariant())));
        }

        private static void ShowAbout()
        {
            Type type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(AboutSnapinAttribute), false)
                .Cast<AboutSnapinAttribute>().Any(a => a.SnapinType == snapin.GetType()));
            if (type == null)
                throw new InvalidOperationException("no about class for " + snapin.GetType().Name);
            About about = (About)Activator.CreateInstance(type);
            Console.WriteLine(about.Description);
            Console.WriteLine(about.LoadImages().Count + " icons loaded");
        }
    }
}
