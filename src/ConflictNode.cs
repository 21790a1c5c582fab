/*
 * Shows entity conflicts in a multi-select report view and lets the user resolve them one at a
 * time. Initialize wires double-click and the Resolve and Refresh menu items, then SetReportTable
 * builds a DataTable from UtilConflict.Conflicts, with one row per existing entity and the entity
 * it conflicts with. OnShowHeader turns that table's columns into view columns and hides the two
 * identifier columns. Resolving the selected row opens a ConflictView dialog, and on OK that row
 * is removed from the table and the view is redrawn.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Ironring.Management.MMC;
using Common;
using MMCLinkAlgorithm.LinkAlgorithm;

namespace MMCLinkAlgorithm
{
	[System.Runtime.InteropServices.GuidAttribute("111764C8-BB0A-47AE-8F0C-611D8F824B3E")]
	public class ConflictNode : ReportNode
	{
		/// <summary>
		/// Width given to InsertColumn for the identifier columns so they are hidden in the view,
		/// though their data stays in the table.
		/// </summary>
		private const int HideColumnWidth = -4;

		public ConflictNode(SnapinBase snapin) : base(snapin)
		{
		}

		public ConflictNode(SnapinBase snapin, BaseNode node) : base(snapin, node)
		{
		}

		public override string GetResultViewType(ref int pViewOptions)
		{
			// Turns on multi-select for the result view.
			pViewOptions = (int)MMC_VIEW_OPTIONS.MMC_VIEW_OPTIONS_MULTISELECT;
			return string.Empty;
		}

		public override int GetViewType()
		{
			return (int)eMMC_LV_CONTENT_TYPE.MMC_LV_CONTENT_TYPE_REPORT;
		}
	
		public override Guid Guid 
		{
			get 
			{
				// Find the GuidAttribute defined on this class and return it instead
				object[] attributes = this.GetType().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute),true);
				// A missing attribute throws here instead of failing later at the index.
				if (attributes.Length==0)
					throw new SnapinException("Failed ot find GuidAttribute on MyReportBase class");
			
				return new Guid(((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value);
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			this.OnDblClickEvent += new NodeNotificationHandler(ConflictNode_OnDblClickEvent);

			// Assign commands to menu items.
			base.AddTopMenuItem(new Ironring.Management.MMC.MenuItem("Resolve", "", new MenuCommandHandler(this.MenuHandlerResolve)));
			base.AddTopMenuItem(new Ironring.Management.MMC.MenuItem("Refresh", "", new MenuCommandHandler(this.MenuHandlerRefresh)));

			// The table is built once at initialization, which loads the caches if they are not
			// loaded yet.
			SetReportTable();
		}

		public void RefreshReportTable()
		{
			SetReportTable();
			// The table is rebuilt first so that the redraw shows the new rows.
			RefreshResultView();
		}

		private void SetReportTable()
		{
			DataTable dataTable = new DataTable("Conflicts");

			dataTable.Columns.Add("Entity Type Identifier", typeof(string));
			dataTable.Columns.Add("Existing Domain", typeof(string));
			dataTable.Columns.Add("Existing Identifier", typeof(string));
			dataTable.Columns.Add("Existing Entity Name", typeof(string));
			dataTable.Columns.Add("Conflicting Domain", typeof(string));
			dataTable.Columns.Add("Conflicting Identifier", typeof(string));
			dataTable.Columns.Add("Conflicting Entity Name", typeof(string));

			// The query cache is loaded first because GetEntityName reads UtilQuery.Traits for
			// every row.
			if (!UtilQuery.IsQueryCacheLoaded)
				UtilQuery.LoadQueryCache();

			if (!UtilConflict.IsConflictListLoaded)
				UtilConflict.LoadConflicts();

			// Conflicts maps each existing entity to its conflicting entity, so each key gives one
			// row holding both sides.
			if (UtilConflict.Conflicts != null)
			{
				foreach (MinoTia.HL7.ITS.Extension.EIS.Entity entity in UtilConflict.Conflicts.Keys)
				{
					DataRow dataRow = dataTable.NewRow();

					dataRow["Entity Type Identifier"] = entity.EntityTypeIdentifier;
					dataRow["Existing Domain"] = entity.DomainIdentifier;
					dataRow["Existing Identifier"] = entity.Identifier;
					dataRow["Existing Entity Name"] = this.GetEntityName(entity);
					dataRow["Conflicting Domain"] = UtilConflict.Conflicts[entity].DomainIdentifier;
					dataRow["Conflicting Identifier"] = UtilConflict.Conflicts[entity].Identifier;
					dataRow["Conflicting Entity Name"] = this.GetEntityName(UtilConflict.Conflicts[entity]);

					dataTable.Rows.Add(dataRow);

					// Marks the new row as unchanged, so the table holds no pending additions.
					dataRow.AcceptChanges();
				}
			}

			base.Table = dataTable;
		}

		/// <summary>
		/// The entity's name: the value of its trait whose definition has the person name data
		/// type (PN); empty when it has none.
		/// </summary>
		private string GetEntityName(MinoTia.HL7.ITS.Extension.EIS.Entity entity)
		{
			// Checks each entity trait against each supported trait and returns the first trait
			// whose definition has the PN data type.
			if (entity.Traits != null && UtilQuery.Traits != null)
			{
				foreach (MinoTia.HL7.ITS.Extension.EIS.EntityTrait entityTrait in entity.Traits)
				{
					foreach (MinoTia.HL7.ITS.Extension.EIS.SupportedTrait supTrait in UtilQuery.Traits)
					{
						if (supTrait.trait.Identifier == entityTrait.TraitIdentifier && supTrait.trait.DataType.code == "PN")
							return entityTrait.Value;
					}
				}
			}
			return string.Empty;
		}

		private DataRow GetCurrentDataRow()
		{
			return this.GetDataRow(this.GetSelectedItem());
		}

		private DataRow GetDataRow(RESULTDATAITEM rdi)
		{
			// An nIndex of -1 means nothing is selected. Otherwise lParam is mapped to a table row
			// position through GetTableRowID.
			if (rdi.nIndex != -1)
				return base.Table.Rows[GetTableRowID(rdi.lParam)];
			else
				return null;
		}

		public override void OnSelectResult()
		{
			this.Snapin.ResultViewConsole.SetStatusText("Double click item to view conflict resolving options");
			base.OnSelectResult ();
		}

		public override void OnRefresh()
		{
			// Unlike SetReportTable, which loads conflicts only when they are not loaded yet, this
			// always reloads them before rebuilding.
			UtilConflict.LoadConflicts();
			this.RefreshReportTable();
			base.OnRefresh();
		}


		public override void OnShowHeader(IHeaderCtrl2 header)
		{
			try
			{
				if (m_table != null)
				{
					foreach(DataColumn dataColumn in m_table.Columns)
					{
						string text = dataColumn.Caption;
						int columnWidth = -1;
						int nFormat = (int)HDF.LEFT;

						// The identifier columns are hidden but stay in the row that is later
						// handed to ConflictView.
						if ((dataColumn.Caption == "Conflicting Identifier") || (dataColumn.Caption == "Existing Identifier"))
							columnWidth = HideColumnWidth;

						header.InsertColumn(dataColumn.Ordinal, text, nFormat, columnWidth);
					}
				}
			}
			catch(System.Runtime.InteropServices.COMException e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				// COM errors and other errors are handled the same way: they are written to debug
				// output and passed to the shared handler.
				CustomExceptionHandler.OnThreadException(this, new System.Threading.ThreadExceptionEventArgs(e));
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				CustomExceptionHandler.OnThreadException(this, new System.Threading.ThreadExceptionEventArgs(e));
			}
		}

		private void ConflictNode_OnDblClickEvent(object sender, NodeEventArgs args)
		{
			OpenItem();
		}

		private void MenuHandlerResolve(object o, BaseNode node)
		{
			OpenItem();
		}

		private void MenuHandlerRefresh(object o, BaseNode node)
		{
			this.OnRefresh();
		}
    
		private void OpenItem()
		{
			RESULTDATAITEM rdi = this.GetSelectedItem();
			OpenItem(rdi);
		}

		private void OpenItem(RESULTDATAITEM rdi)
		{
			DataRow dataRow = this.GetDataRow(rdi);

			if (dataRow != null)
			{
				try
				{
					ConflictView conflictView = new ConflictView(dataRow);

					if (conflictView.ShowDialog() == DialogResult.OK)
					{
						//delete the item
						dataRow.Delete();
						// Delete followed by AcceptChanges removes the row from the table at once.
						// This method does not touch UtilConflict, so a later refresh takes its
						// rows from the reloaded conflict list.
						dataRow.AcceptChanges();

						this.RefreshResultView();
					}
				}
				catch (Exception e)
				{
					// On any error from the dialog, the row stays in the table and the error is
					// shown to the user.
					Util.Show(e);
				}
			}
		}
	}
}
