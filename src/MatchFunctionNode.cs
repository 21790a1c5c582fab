/*
 * Shows the match functions held by UtilMatch as a one-column report in an MMC result pane, and
 * lets the user add, delete and reload them. Initialize registers the New and Refresh task menu
 * items and builds the first table, loading UtilMatch only if it is not loaded yet. Deletion works
 * over a multiple selection: UtilMatch.DeleteMatch is called for each selected row before that row
 * leaves the table and the view. New hands a detached row to the MatchView dialog and adds the row
 * only when the dialog returns OK.
 */
using System;
using System.Runtime.InteropServices;
using Ironring.Management.MMC;
using Common;
using System.Windows.Forms;
using System.Data;
using MenuItem = Ironring.Management.MMC.MenuItem;

namespace MMCLinkAlgorithm
{
    [GuidAttribute("CDF41A35-9045-41B4-A6A9-8A3605E40DA8")]
    public class MatchFunctionNode : ReportNode
    {
        public MatchFunctionNode(SnapinBase snapin)
            : base(snapin)
        {  }

        public MatchFunctionNode(SnapinBase snapin, BaseNode node)
            : base(snapin, node)
        { }


        /// <summary>
        /// Turns on multiple selection in the result pane, which the OnDelete loop depends on, and
        /// returns an empty view type string.
        /// </summary>
        public override string GetResultViewType(ref int pViewOptions)
        {
            pViewOptions = (int)tagMMC_VIEW_OPTIONS.MMC_VIEW_OPTIONS_MULTISELECT;
            return string.Empty;
        }

        public override Guid Guid
        {
            get
            {
                // Reads the node's GUID from the GuidAttribute on the runtime type; if none is
                // found, it throws SnapinException.
                object[] attributes = this.GetType().GetCustomAttributes(typeof(GuidAttribute), true);
                if (attributes.Length == 0)
                    throw new SnapinException("Failed ot find GuidAttribute on MyReportBase class");
                return new Guid(((GuidAttribute)attributes[0]).Value);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            base.AddTaskMenuItem(new MenuItem("New", "", new MenuCommandHandler(MenuHandlerNew)));
            base.AddTaskMenuItem(new MenuItem("Refresh", "", new MenuCommandHandler(MenuHandlerRefresh)));
            SetReportTable();
        }

        #region functions
        public void RefreshReportTable()
        {
            SetReportTable();
            this.RefreshResultView();
        }
        /// <summary>
        /// Builds a new DataTable and assigns it to the base Table. The single Match Function
        /// column gets one row per string from UtilMatch.Match, and a null or empty list leaves the
        /// table empty.
        /// </summary>
        private void SetReportTable()
        {
            DataTable table = new DataTable("Match");
            table.Columns.Add("Match Function", typeof(String));

            if (!MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.IsMatchLoaded)
                MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.LoadMatch();

            if (MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match != null
                && MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match.Count > 0)
            {
                foreach (String str in MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match)
                {
                    DataRow row = table.NewRow();
                    row["Match Function"] = str;
                    table.Rows.Add(row);
                    // Accepting each row marks it Unchanged. A later row.Delete then marks it
                    // Deleted and keeps it in Rows instead of removing it, so row indices stay
                    // stable while OnDelete runs.
                    row.AcceptChanges();
                }
            }
            base.Table = table;
        }

        /// <summary>
        /// Returns the row of the current selected result item
        /// </summary>
        private DataRow GetCurrentDataRow()
        {
            RESULTDATAITEM resItem = GetSelectedItem();
            // An nIndex of -1 means no item is selected; otherwise lParam is mapped to the table
            // row index.
            if (resItem.nIndex != -1)
                return base.Table.Rows[GetTableRowID(resItem.lParam)];
            return null;
        }
        #endregion

        #region events handling
        public override void OnSelectResult()
        {
            // Enables the Delete verb whenever a result item is selected.
            base.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE, MMC_BUTTON_STATE.ENABLED, true);
            base.Snapin.ResultViewConsole.SetStatusText("To delete multiple items selected them and press del");
            base.OnSelectResult();
        }

        public override void OnDelete()
        {
            if (MessageBox.Show("Are you sure you want to delete selected rows?",
                "Confirm delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.No)
                return;

            RESULTDATAITEM resItem = GetSelectedItem();
            // GetSelectedItem is asked again after every removal, so the loop takes the selected
            // items one at a time until it gets an nIndex of -1.
            while (resItem.nIndex != -1)
            {
                int index = GetTableRowID(resItem.lParam);
                DataRow row = base.Table.Rows[index];

                Boolean bResult = MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.DeleteMatch((string)row["Match Function"]);
                // If the service rejects a deletion, the loop stops at once: that row and the
                // remaining selected rows stay, and base.OnDelete is not called.
                if (!bResult) return;
                
                // The row is marked Deleted and its item removed from the view only after the
                // service call succeeded.
                row.Delete();
                DeleteItem(resItem.lParam);
                resItem = GetSelectedItem();
            }
            base.OnDelete();
        }

        public override void OnShowHeader(IHeaderCtrl2 header)
        {
            try
            {
                // One header column is inserted per DataColumn, at its ordinal and with its
                // caption; when m_table is null, no column is inserted.
                if (m_table != null)
                {
                    foreach (DataColumn col in m_table.Columns)
                        header.InsertColumn(col.Ordinal, col.Caption,
                            0, -1);
                }
            }
            catch (COMException e)
            {
                // Both catches write the message to debug output and pass the exception, wrapped
                // as a thread exception, to CustomExceptionHandler, so no exception leaves this
                // callback.
                System.Diagnostics.Debug.WriteLine(e.Message);
                CustomExceptionHandler.OnThreadException(this, 
                    new System.Threading.ThreadExceptionEventArgs(e));
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                CustomExceptionHandler.OnThreadException(this,
                    new System.Threading.ThreadExceptionEventArgs(e));
            }
        }
        #endregion

        #region MenuHandler
        private void MenuHandlerNew(Object o, BaseNode node)
        {
            // The new row takes the table schema but is not added yet. MatchView receives it, and
            // on Cancel the row is simply dropped.
            DataRow row = base.Table.NewRow();
            MMCLinkAlgorithm.LinkAlgorithm.MatchView dlg = new MMCLinkAlgorithm.LinkAlgorithm.MatchView(row);
            try
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    base.Table.Rows.Add(row);
                    row.AcceptChanges();
                    // Inserted into the view using the new row count as its position.
                    base.InsertItem(row, base.Table.Rows.Count);
                }
            }
            catch (Exception e)
            {
                Util.Show(e);
            }
        }
        private void MenuHandlerRefresh(Object o, BaseNode node)
        {
            // Unlike SetReportTable, this keeps the existing table, empties it, and reloads
            // UtilMatch even when it is already loaded.
            base.Table.Rows.Clear();
            RefreshResultView();
            MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.LoadMatch();
            if (MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match != null
                && MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match.Count > 0)
            {
                foreach (String str in MMCLinkAlgorithm.LinkAlgorithm.UtilMatch.Match)
                {
                    DataRow row = base.Table.NewRow();
                    row["Match Function"] = str;
                    base.Table.Rows.Add(row);
                    row.AcceptChanges();
                }
            }
            // This second refresh shows the refilled rows; the first one showed the emptied table
            // before the reload.
            RefreshResultView();
        }
        #endregion
        public override int GetViewType()
        {
            return (int)eMMC_LV_CONTENT_TYPE.MMC_LV_CONTENT_TYPE_REPORT;
        }
    }
}
