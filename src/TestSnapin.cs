/*
 * Builds the MMC snap-in: a root node labelled with the current service endpoint, and three child
 * nodes for link algorithms, match functions and conflicts, added in that fixed order. The
 * constructor loads icons, sets the result-pane image list shared by all nodes, and attaches
 * select and delete handlers and a Connection Configuration task to the root.
 * ConnectionConfiguration lets the user edit the service and STS endpoints, stores them in
 * UtilLinkAlgorithm and the config, refreshes the proxies, and rebuilds every child table, relying
 * on the child order. TestAbout supplies the text and icons for the snap-in's About information.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Ironring.Management.MMC;
using MinoTia.EIS.Proxy;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MinoTia.DllConfig;
using System.Configuration;
using Common;
using MinoTia.EIS.FaultContracts;
using MenuItem = Ironring.Management.MMC.MenuItem;
using ImageList = Ironring.Management.MMC.ImageList;
#endregion

namespace MMCLinkAlgorithm
{
    [Guid("5A4E31F3-818B-481E-9DFD-39AC7AEE75E6")]
    [SnapinIn("EIS Link Algorithm Management", "MinoTia", "1.0.0.1")]
    [ProgId("MMCLibrary.TestSnapin")]
    public class TestSnapin : SnapinBase
    {
        /// <summary>
        /// nome della console
        /// </summary>
        string ConsoleName = "EIS Link Algorithm Management ";
        /// <summary>
        /// visualizzazione del nome della console nel TreeView
        /// </summary>
        private string DisplayName
        {
            // Computed on every read, so it always shows the current settings. For example, server
            // "srv" and port 8000 give "EIS Link Algorithm Management (srv:8000) ".
            get
            {
                return (ConsoleName + "(" + UtilLinkAlgorithm.ServiceEndpointServer + ":" + 
                    UtilLinkAlgorithm.ServiceEndpointPort + ") ");
            }
        }
        protected ImageList m_SharedResultViewImages;

        #region Constructors

        public TestSnapin()
        {
            // The whole constructor is inside the try block, so any failure is only written to
            // debug output and leaves the snap-in partly built.
            try
            {
                // adds icons for nodes
                AddImage("MMCLinkAlgorithm.images.Closed.ico");
                AddImage("MMCLinkAlgorithm.images.Open.ico");
                AddImage("MMCLinkAlgorithm.images.Happy.ico");
                AddImage("MMCLinkAlgorithm.images.snapin.Ico");

                // Image list which is shared with all node's views
                m_SharedResultViewImages = new ImageList();
                m_SharedResultViewImages.Add("MMCLinkAlgorithm.images.Open.ico");
                m_SharedResultViewImages.Add("MMCLinkAlgorithm.images.Happy.ico");
                m_SharedResultViewImages.Add("MMCLinkAlgorithm.images.snapin.Ico");

                // This is a static default, so every node created after this line uses these
                // images in its result pane.
                BaseNode.DefaultResultPaneImages = m_SharedResultViewImages;

                // The scope pane root node
                BaseNode rootNode = new BaseNode(this);
                // Root nodes can be pasted
                rootNode.Pasteable = true;
                rootNode.DisplayName = DisplayName;
                // Event handlers
                rootNode.OnSelectScopeEvent += new NodeNotificationHandler(RootNode_OnSelect);
                rootNode.OnDeleteEvent += new NodeNotificationHandler(RootNode_OnDelete);

                // Scope pane task menu
                MenuItem connectionConfigurationMenu = new MenuItem("Connection Configuration", "Connection Configuration", 
                    new MenuCommandHandler(ConnectionConfiguration));
                rootNode.AddTaskMenuItem(connectionConfigurationMenu);

                // Add the root node to the snapin
                RootNode = rootNode;
                // The order of creation fixes the Children indices 0, 1 and 2 that
                // ConnectionConfiguration casts to node types.
                CreateLinkAlgorithmNode();
                CreateMatchFunctionNode();
                CreateConflictNode();

                // Builds a client from the "RuntimeLinkAlgorithmManagement" endpoint
                // configuration, with an explicit address and DNS identity, inside a DllConfig
                // scope for the DLL's config file.
                LinkAlgorithmManagementClient client = null;
                using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, 
                    "MMCLinkAlgorithm.dll.config"))
                    client = new LinkAlgorithmManagementClient(
                                    "RuntimeLinkAlgorithmManagement",
                                    new EndpointAddress(new Uri("http://linkalgorithm-host.example:11000/LinkAlgorithmAdministration/win"),
                                    EndpointIdentity.CreateDnsIdentity("IWHM3Services"),
                                    new AddressHeaderCollection()));
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Initialization exception - " + ex.ToString());
            }

        }

        /// <summary>
        /// Creazione del nodo LinkAlgorithm
        /// </summary>
        protected void CreateLinkAlgorithmNode()
        {
            LinkAlgorithmNode node = new LinkAlgorithmNode(this);
            node.DisplayName = "Link Algorithm";
            RootNode.AddChild(node);
        }

        /// <summary>
        /// Creazione del nodo MatchFunction
        /// </summary>
        protected void CreateMatchFunctionNode()
        {
            MatchFunctionNode node = new MatchFunctionNode(this);
            node.DisplayName = "Match";
            RootNode.AddChild(node);
        }

        /// <summary>
        /// Creazione del nodo Conflict
        /// </summary>
        protected void CreateConflictNode()
        {
            ConflictNode node = new ConflictNode(this);
            node.DisplayName = "Conflicts";
            RootNode.AddChild(node);
        }
        #endregion

        /// <summary>
        /// Bottone di connessione/configurazione della console MMC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        protected void ConnectionConfiguration(object sender, BaseNode arg)
        {
            // BO carries the current endpoint and STS settings into the dialog, and its properties
            // are read back after OK.
            BO Bo = new BO(UtilLinkAlgorithm.ServiceEndpointServer,
                UtilLinkAlgorithm.ServiceEndpointPort, UtilLinkAlgorithm.STSServer, 
                UtilLinkAlgorithm.STSPort);
            ConnectionConfigurationView ccc = new ConnectionConfigurationView(Bo);
            if (ccc.ShowDialog() == DialogResult.OK)
            {
                UtilLinkAlgorithm.ServiceEndpointServer = Bo.Server;
                UtilLinkAlgorithm.ServiceEndpointPort = Bo.Port;
                UtilLinkAlgorithm.STSServer = Bo.StsServer;
                UtilLinkAlgorithm.STSPort = Bo.StsPort;
                // The STS settings are written to the config of MMCLinkAlgorithm.dll under
                // DllPath, and the service proxies are then rebuilt with the new values.
                Util.SetConfigSTS(UtilLinkAlgorithm.STSServer, UtilLinkAlgorithm.STSPort, 
                    UtilLinkAlgorithm.DllPath, "MMCLinkAlgorithm.dll");
                UtilLinkAlgorithm.RefreshProxies();

                // When a restart is requested, the application exits before any node is refreshed.
                if (Bo.Restart)
                    Application.Exit();

                ccc.Close();
                // Relabels the root with the new endpoint through DisplayName.
                RootNode.UpdateThisNode(DisplayName, null);
                this.Refresh();
                // Each child then rebuilds its table. The casts that follow fail if the child
                // order from the constructor changes.
                RootNode.Snapin.Refresh();
                ((LinkAlgorithmNode)RootNode.Children[0]).RefreshReportTable();
                ((MatchFunctionNode)RootNode.Children[1]).RefreshReportTable();
                ((ConflictNode)RootNode.Children[2]).RefreshReportTable();
            }
            // The dialog is disposed whether the user pressed OK or Cancel.
            ccc.Dispose();
        }

        protected void RootNode_OnSelect(Object sender, NodeEventArgs args)
        {
            // With a sender that is not a BaseNode, node is null and the next call throws.
            BaseNode node = sender as BaseNode;

            IConsoleVerb consoleVerb;
            node.Snapin.ResultViewConsole.QueryConsoleVerb(out consoleVerb);

            // Enables Refresh, Properties and Delete for the root and sets its status bar text.
            consoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_REFRESH, MMC_BUTTON_STATE.ENABLED, 1);
            consoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_PROPERTIES, MMC_BUTTON_STATE.ENABLED, 1);
            consoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE, MMC_BUTTON_STATE.ENABLED, 1);

            node.Snapin.ResultViewConsole.SetStatusText("The windows service to host remoting objects based on their configuration in the config file.");
        }
        // sent if delete scope pane menu item selected
        protected void RootNode_OnDelete(Object sender, NodeEventArgs e) {
            BaseNode node = sender as BaseNode;
            // Removes the node that raised the delete event.
            node.Remove(false);
        }

        // first time set toolbar event arrived; create toolbar if missing

        protected void RootNode_OnSetToolbar(Object sender, NodeEventArgs args) {

        // Nothing happens when no toolbar exists. Otherwise the toolbar is attached when the node
        // is selected and detached when it is deselected.
        BaseNode node = (BaseNode) sender;
        SetToolbarArgs sArgs = (SetToolbarArgs)args;

        // Is toolbar created?
        if (sArgs.Toolbar == null)
            return;

        // Now attach toolbar object pointer and toolbar handler to
        // make node work as a toolbar client.
        if (sArgs.bSelect) 
            sArgs.ControlBar.Attach(MMC_CONTROL_TYPE.TOOLBAR, sArgs.Toolbar);
        else
            sArgs.ControlBar.Detach(sArgs.Toolbar);

        }

        // sent if toolbar command has been performed
        protected void RootNode_OnToolbarCommand(Object sender, NodeEventArgs args) {
        
            // Shows the number of the pressed toolbar button in a message box.
            BaseNode node = (BaseNode) sender;
            ToolbarCommandArgs commandArgs = (ToolbarCommandArgs)args;

            MessageBox.Show(String.Format("Toolbar button ¹ {0} pressed!",
                Convert.ToString(commandArgs.verb)),"Node_OnToolbarCommandEvent");
        }

    }

    /// <summary>
    /// The attribute links this About information to TestSnapin. The constructor sets its
    /// description and the resource names of its icons.
    /// </summary>
    [Guid("836106B4-5D4E-4142-B261-344EA1D7DD60")]
    [AboutSnapinAttribute(typeof(TestSnapin))]
    public class TestAbout: About {

        public TestAbout() {
            Description = "MMC Link Algorithm Management";
            MainIconName = "MMCLinkAlgorithm.images.Main.ico";
            SmallOpenImageName = "MMCLinkAlgorithm.images.Open.ico";
            SmallClosedImageName = "MMCLinkAlgorithm.images.Closed.ico";
            LargeImageName = "MMCLinkAlgorithm.images.Main.ico";
        }
    }
}
