/*
 * Shows link traits as rows of a DataTable in an MMC report pane and lets the user create, edit
 * and delete them. Initialize adds the New and Modify task menu items, routes double-click to
 * Modify and builds the table. SetReportTable fills the link trait, query and match caches only
 * when they are not yet loaded, then copies each LinkTrait into a row. Deletes go to the service
 * one selected row at a time. New and Modify open LinkTraitView on a DataRow and commit the row
 * when the dialog returns OK. Result pane items map to table rows through GetTableRowID(lParam).
 */
#region using

using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Ironring.Management.MMC;
using MinoTia.HL7.ITS.Extension.EIS;
using MMCLinkAlgorithm.LinkAlgorithm;
using Common;

#endregion

namespace MMCLinkAlgorithm
{
    /// <summary>
    /// This attribute is the value the Guid property returns.
    /// </summary>
    [Guid("936DA01F-9ABD-4d9d-80C7-02AF85C822A8")]
    public class LinkAlgorithmNode : ReportNode
    {


        #region Constructors

        public LinkAlgorithmNode(SnapinBase snapin) : base(snapin)
        {
        }
        public LinkAlgorithmNode(SnapinBase snapin, BaseNode node) : base(snapin, node)
        {
        }
        #endregion

        #region ReportViewInterface

        /// <summary>
        /// An empty string with the multiselect option asks MMC for its default list view with
        /// several items selectable, which the loop in OnDelete depends on.
        /// </summary>
        public override String GetResultViewType(ref int pViewOptions)
        {
            pViewOptions = (int)tagMMC_VIEW_OPTIONS.MMC_VIEW_OPTIONS_MULTISELECT;
            return String.Empty;
        }

        // Gets node's GUID from attrubutes; useful for extensible nodes
        public override Guid Guid
        {
            get
            {
                // With inherit set to true, a subclass that has no GuidAttribute of its own
                // reports this class's GUID. With no attribute at all, the property throws.
                Object[] attrs = GetType().GetCustomAttributes(typeof(GuidAttribute), true);
                if (attrs.Length == 0)
                    throw new SnapinException("Failed ot find GuidAttribute on MyReportBase class");
                return new Guid(((GuidAttribute)attrs[0]).Value);
            }
        }

        /// <summary>
        /// The base class is initialized first, then handlers are attached and the table is built,
        /// so the table is in place before the result view is shown.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // add task menu items

            AddTaskMenuItem(new Ironring.Management.MMC.MenuItem("New", "", new MenuCommandHandler(MenuHandlerNew)));
            AddTaskMenuItem(new Ironring.Management.MMC.MenuItem("Modify", "", new MenuCommandHandler(MenuHandlerModify)));
            // install event handlers

            OnDblClickEvent += new NodeNotificationHandler(LinkAlgorithmNode_OnDblClickEvent);

            // set report's table

            SetReportTable();
        }

        /// <summary>
        /// Rebuilds the table from the current caches and redraws the pane. Link traits are fetched
        /// again only if their cache is not loaded.
        /// </summary>
        public void RefreshReportTable()
        {
            SetReportTable();
            RefreshResultView();
        }


        // Preferably this method should be called before report view is initialized;
        // replacing table makes all view state (sort on/off, result columns order, grouping, etc) lost.

        void SetReportTable()
        {
            DataTable table = new DataTable("LinkAlgorithm");
            table.Columns.Add("Entity Type Identifier", typeof(string));
            table.Columns.Add("Trait Identifier", typeof(string));
            table.Columns.Add("Detail", typeof(string));
            table.Columns.Add("Match", typeof(string));
            // This is the only int column. OnDelete casts its value straight to int, so its type
            // must not change.
            table.Columns.Add("Link Trait ID", typeof(int));
            table.Columns.Add("Link Type", typeof(string));
            table.Columns.Add("Operator", typeof(string));
           
            // reload cache
            if (!UtilLinkAlgorithm.IsLinkTraitLoaded) UtilLinkAlgorithm.LoadLinkTraits();
            if (!UtilQuery.IsQueryCacheLoaded) UtilQuery.LoadQueryCache();
            if (!UtilMatch.IsMatchLoaded) UtilMatch.LoadMatch();
            // Populate report's table
            if (UtilLinkAlgorithm.LinkTraits != null)
                foreach (LinkTrait linkTrait in UtilLinkAlgorithm.LinkTraits)
                {
                    DataRow newRow = table.NewRow();
                    newRow["Link Trait ID"] = linkTrait.LinkTraitIdentifier;
                    newRow["Trait Identifier"] = linkTrait.TraitIdentifier;
                    newRow["Detail"] = linkTrait.Detail;
                    newRow["Match"] = linkTrait.Match;
                    newRow["Entity Type Identifier"] = linkTrait.EntityTypeIdentifier;
                    newRow["Link Type"] = linkTrait.LinkType;
                    newRow["Operator"] = linkTrait.ConditionOperator;
                    table.Rows.Add(newRow);
                    // Each row is marked Unchanged. Because of this, row.Delete in OnDelete only
                    // flags the row and does not remove it, so the indices of the other rows stay
                    // valid.
                    newRow.AcceptChanges();
                }
            Table = table;
        }

        // node has been selected/expanded
        // performe long lasting data fill operations in this place.

        public override void OnRefresh()
        {
            // An unconditional reload, so the refresh verb picks up changes made on the server.
            // The query and match caches still load only when they are not already loaded.
            UtilLinkAlgorithm.LoadLinkTraits();
            RefreshReportTable();
            base.OnRefresh();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Returns null when nothing is selected (nIndex is -1). Otherwise it returns the table row
        /// of the first selected result item.
        /// </summary>
        private DataRow GetCurrentDataRow()
        {
            RESULTDATAITEM item = GetSelectedItem();
            if (item.nIndex == -1)
                return null;
            else
                return Table.Rows[GetTableRowID(item.lParam)];
        }

        public override void OnSelectResult()
        {
            // Enabling the delete verb is what lets MMC call OnDelete for the selected rows.
            SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_REFRESH, MMC_BUTTON_STATE.ENABLED, true);
            SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE, MMC_BUTTON_STATE.ENABLED, true);
            Snapin.ResultViewConsole.SetStatusText("To delete multiple items selected them and press del");
            base.OnSelectResult();
        }

        public override void OnDelete()
        {
            // Answering No returns before anything is changed.
            if (MessageBox.Show("Are you sure you want to delete selected rows?", "Confirm delete", 
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.No)
                return;
            // delete the selected rows in the result pane
            RESULTDATAITEM item = GetSelectedItem();
            // GetSelectedItem returns the next selected item that is still in the pane, and -1
            // once none remain, which ends the loop.
            while (item.nIndex != -1)
            {
                int tableRowID = GetTableRowID(item.lParam);
                // delete the corresponding row from the table
                DataRow row = Table.Rows[tableRowID];
                // Cancello dalla base dati il LinkTrait
                if (UtilLinkAlgorithm.DeleteLinkTrait((int)row["Link Trait ID"]))
                    row.Delete();
                else return;
                // Removing the item from the pane stops GetSelectedItem from returning it again.
                DeleteItem(item.lParam);
                // get the next selected item (if there is no it returns -1)
                item = GetSelectedItem();
            }
            base.OnDelete();
        }

        public override void OnShowHeader(IHeaderCtrl2 header)
        {
            try
            {
                // Columns are inserted in table order, and each column's caption is used as its
                // header text.
                if (m_table != null)
                    foreach (DataColumn column in m_table.Columns)
                    {
                        string description = column.Caption;
                        int col = column.Ordinal;

                        int width = -1;
                        // Only the Link Trait ID column gets a width value other than -1. The
                        // column still exists in the table, so delete and edit can read it from
                        // rows.
                        if(column.Caption == "Link Trait ID")
                            width = -4;

                        header.InsertColumn(col, description, 0, width);
                    }
            }
            catch (COMException e)
            {
                Debug.WriteLine(e.Message);
                // COM errors and all other errors are handled the same way: they are written to
                // debug output and passed to CustomExceptionHandler, so they never reach MMC.
                CustomExceptionHandler.OnThreadException(this, new ThreadExceptionEventArgs(e));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                CustomExceptionHandler.OnThreadException(this, new ThreadExceptionEventArgs(e));
            }
        }
        #endregion
        #region Node Action
        // Method corresponding to subscribed OnDblClickEvent;
        // in this case the modify dialog box is invoked.
        private void LinkAlgorithmNode_OnDblClickEvent(Object sender, NodeEventArgs args)
        {
            // Both arguments are ignored by MenuHandlerModify, which acts on the current
            // selection, so passing null is harmless.
            MenuHandlerModify(sender, null);
        }

        // Task menu event handlers

        /// <summary>
        /// funzione di gestione del pulsante /NEW
        /// </summary>
        private void MenuHandlerNew(Object o, BaseNode node)
        {
            // The new row is detached and has the table's schema. It joins the table only when the
            // dialog returns OK, so Cancel leaves the table unchanged.
            DataRow linkTrait = Table.NewRow();
            // invoca la form di visualizzazione della linktrait
            LinkTraitView linkTraitView = new LinkTraitView(linkTrait, Operation.New);
            try
            {
                if (linkTraitView.ShowDialog() == DialogResult.OK)
                {
                    // Aggiunto il linktrait alla collezione dei LinkTrait
                    Table.Rows.Add(linkTrait);
                    linkTrait.AcceptChanges();
                    InsertItem(linkTrait, Table.Rows.Count);
                }
            }
            catch (Exception exc)
            {
                Util.Show(exc);
            }
        }

        /// <summary>
        /// funzione di gestione del pulsante /MODIFY
        /// </summary>
        private void MenuHandlerModify(Object o, BaseNode node)
        {
            // With no selection this is null and the handler does nothing.
            DataRow linkTrait = GetCurrentDataRow();
            if (linkTrait != null)
            {
                try
                {
                    // invoca la finestra di visualizzazione del linktrait
                    LinkTraitView linkTraitView = new LinkTraitView(linkTrait ,Operation.Modify);
                    if (linkTraitView.ShowDialog() == DialogResult.OK)
                    {
                        // The dialog edits the row in place. Accepting the changes commits them,
                        // and UpdateItem redraws the selected result item.
                        linkTrait.AcceptChanges();
                        RESULTDATAITEM item = GetSelectedItem();
                        UpdateItem(item.lParam);
                    }
                }
                catch (Exception exc)
                {
                    Util.Show(exc);
                }
            }
        }

        #endregion

        public override int GetViewType()
        {
            // Tells MMC to show the node's content as a report (detail) list.
            return (int)eMMC_LV_CONTENT_TYPE.MMC_LV_CONTENT_TYPE_REPORT;
        }
    }
}
