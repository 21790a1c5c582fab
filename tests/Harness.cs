/*
 * Gives each test a snap-in joined to a live in-process server, and a way to answer the windows
 * the snap-in opens. The static constructor of SnapinTest writes a free loopback port into
 * MMCLinkAlgorithm.dll's config once, before any test object exists. Each test object then starts
 * a LinkAlgorithmService host on that port from seed.txt, invokes the non-public static
 * RefreshProxies of UtilLinkAlgorithm, and only then constructs TestSnapin; Dispose closes the
 * host. Ui.Run lets a WinForms timer answer message boxes and pass other dialogs to queued
 * handlers while the action's modal loops pump messages. Parallel runs are off because the port,
 * the config file and UtilLinkAlgorithm's statics are shared by every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using Ironring.Management.MMC;
using LinkAlgorithmServer;
using MMCLinkAlgorithm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MMCLinkAlgorithm.Tests
{
    /// <summary>
    /// A test of the snap-in as the console joins it: a fresh server replacement on a loopback port
    /// (the port the dll's config names), the snap-in's caches dropped, and a new TestSnapin.
    /// </summary>
    public abstract class SnapinTest : IDisposable
    {
        protected static readonly string Dir = Path.GetDirectoryName(typeof(TestSnapin).Assembly.Location);
        protected static readonly Type UtilLinkAlgorithm = typeof(TestSnapin).Assembly.GetType("MMCLinkAlgorithm.UtilLinkAlgorithm");
        protected static readonly int Port = FreePort();
        /// <summary>
        /// Not readonly: a test may close this host and put another in its place, and Dispose
        /// closes whichever host is held last.
        /// </summary>
        protected ServiceHost Server;
        protected readonly TestSnapin Snapin;

        static SnapinTest()
        {
            // Runs before the first test object, so the snap-in built in the constructor below
            // already sees this port.
            Common.Util.SetConfigSetting("ServiceEndpointPort", Port.ToString(), Dir, "MMCLinkAlgorithm.dll");
        }

        protected SnapinTest()
        {
            Server = LinkAlgorithmService.Start(Port, Path.Combine(Dir, "seed.txt"));
            UtilLinkAlgorithm.GetMethod("RefreshProxies", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Snapin = new TestSnapin();
        }

        public void Dispose()
        {
            Server.Close();
        }

        protected static int FreePort()
        {
            // Port 0 asks the system for any free port; the listener is stopped at once, so only
            // the number is kept.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected LinkAlgorithmService Service
        {
            // The host's singleton instance, so tests can read and change the server's data
            // directly, without going through the snap-in.
            get { return (LinkAlgorithmService)Server.SingletonInstance; }
        }

        /// <summary>Selects the child node at index as the console does and shows its list.</summary>
        protected ReportNode Select(int index)
        {
            ReportNode node = (ReportNode)Snapin.RootNode.Children[index];
            node.Select();
            node.RefreshResultView();
            return node;
        }

        /// <summary>The text the result pane shows in one column.</summary>
        protected static string[] Column(ReportNode node, string column)
        {
            // Looks the column up by name in the node's table and uses its ordinal to index each
            // item's Text, so Text must follow the table's column order.
            int ordinal = node.Table.Columns[column].Ordinal;
            return node.Items.Select(item => item.Text[ordinal]).ToArray();
        }

        protected static void Menu(BaseNode node, string name)
        {
            // Single throws unless exactly one menu item has this name, so a missing or doubled
            // item fails the test.
            node.MenuItems.Single(item => item.Name == name).Run(node);
        }

        protected static void Pick(ReportNode node, params int[] positions)
        {
            // Positions count from 0, and every item not named is cleared, so each pick replaces
            // the last one: Pick(node, 5, 6) marks only the sixth and seventh rows.
            for (int i = 0; i < node.Items.Count; i++)
                node.Items[i].Selected = positions.Contains(i);
            node.OnSelectResult();
        }
    }

    /// <summary>
    /// Runs an action of the snap-in while a timer answers the windows it opens: message boxes
    /// are answered Yes or OK and their text kept; each other dialog goes to the next handler.
    /// </summary>
    public static class Ui
    {
        public static List<string> Run(Action action, params Action<Form>[] dialogs)
        {
            List<string> messages = new List<string>();
            Queue<Action<Form>> handlers = new Queue<Action<Form>>(dialogs);
            HashSet<Form> seen = new HashSet<Form>();
            Exception error = null;
            Timer timer = new Timer();
            // The ticks fire only while a message loop pumps, and the modal dialogs and message
            // boxes opened by the action supply that loop.
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The seen set makes each form handled once, even though it stays in OpenForms
                    // across later ticks.
                    if (!form.Visible || !seen.Add(form))
                        continue;
                    // Message boxes are recognised by type name and read through their private
                    // fields msgbox_text and msgbox_buttons; YesNo boxes get Yes, all others get
                    // OK.
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(Get<string>(form, "msgbox_text"));
                        bool yesNo = Get<MessageBoxButtons>(form, "msgbox_buttons") == MessageBoxButtons.YesNo;
                        // BeginInvoke queues the answer to run after this tick returns; setting
                        // DialogResult on a modal form closes it.
                        form.BeginInvoke((Action)(() => form.DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK));
                    }
                    else
                    {
                        Action<Form> handler = handlers.Count > 0 ? handlers.Dequeue() : (f => f.Close());
                        form.BeginInvoke((Action)delegate
                        {
                            try
                            {
                                handler(form);
                                // A handler must close the form or give it a DialogResult;
                                // otherwise the form is closed and the run fails with this error.
                                if (form.Visible && form.DialogResult == DialogResult.None)
                                    throw new InvalidOperationException(form.Name + " left open");
                            }
                            catch (Exception e)
                            {
                                // Stored rather than thrown inside the message loop; only the last
                                // stored error is rethrown, after the action returns.
                                error = e;
                                form.Close();
                            }
                        });
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            if (error != null)
                throw error;
            // Every handler given must have been used, so a dialog that never opened fails the
            // test.
            Assert.Empty(handlers);
            return messages;
        }

        public static T Get<T>(Form form, string field)
        {
            return (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Set(Form form, string control, object value)
        {
            Control c = Get<Control>(form, control);
            // A ComboBox takes value as its SelectedItem, so null clears the choice; a RadioButton
            // ignores value and is checked; any other control takes value as its Text, which must
            // be a string.
            if (c is ComboBox)
                ((ComboBox)c).SelectedItem = value;
            else if (c is RadioButton)
                ((RadioButton)c).Checked = true;
            else
                c.Text = (string)value;
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }
    }
}
