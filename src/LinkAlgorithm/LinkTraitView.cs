/*
 * A dialog for editing one link-trait row of a DataTable: trait identifier, optional detail,
 * entity type, match function, link type and condition operator. The constructors build the
 * controls, fill the combo lists from the UtilQuery and UtilMatch caches and, for Modify, copy the
 * row's columns into the controls. Choosing an entity type narrows the trait list to traits
 * assigned to it. Choosing a trait enables the detail box only for "UID" and locks the operator to
 * AND when the trait's data type is not in orSupportedTypes. Save checks the input, tests the OR
 * rule against the previous condition in the same table, calls UtilLinkAlgorithm to insert or
 * modify, and then writes the values back into linkRow; any failure sets cancelClose so
 * FormClosing keeps the dialog open.
 */
namespace MMCLinkAlgorithm.LinkAlgorithm
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Windows.Forms;
  using MinoTia.HL7.ITS.Extension.EIS;

  /// <summary>Link trait edit form</summary>
  public class LinkTraitView : Form
  {
    /// <summary>Required designer variable</summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label labelLinkTraitId;
    private System.Windows.Forms.TextBox textBoxLinkTraitId;
    private System.Windows.Forms.Label labelTraitId;
    private System.Windows.Forms.ComboBox comboBoxTraitId;
    private System.Windows.Forms.Label labelDetail;
    private System.Windows.Forms.TextBox textBoxDetail;
    private System.Windows.Forms.Label labelEntityTypeId;
    private System.Windows.Forms.ComboBox comboBoxEntityTypeId;
    private System.Windows.Forms.Label labelMatch;
    private System.Windows.Forms.ComboBox comboBoxMatch;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonCancel;
    /// <summary>
    /// Holds the link type; its two items, LINK and CONFLICT, are fixed in InitializeComponent,
    /// while SetDataToControls fills the other combos.
    /// </summary>
    private System.Windows.Forms.ComboBox comboBoxType;
    private System.Windows.Forms.Label labelLinkType;
    private System.Windows.Forms.ComboBox comboBoxOperator;
    private System.Windows.Forms.Label labelOperator;

    /// <summary>The cancel close</summary>
    /// <remarks>Indicates if the close operation has been cancel</remarks>
    private bool cancelClose = false;

    /// <summary>The row uper link trait view</summary>
    public DataRow linkRow;

    /// <summary>The operation type on this form</summary>
    private Operation op;

    /// <summary>Initializes a new instance of the <see cref="LinkTraitView"/> class.</summary>
    public LinkTraitView()
    {
      // The row constructor chains to this one and overwrites op afterwards, so New is only the
      // default.
      this.op = Operation.New;

      // Controls must exist before SetDataToControls adds items to them.
      this.InitializeComponent();
      this.SetDataToControls();
    }

    /// <summary>Initializes a new instance of the <see cref="LinkTraitView"/> class.</summary>
    /// <param name="row">The row on this edit</param>
    /// <param name="operation">The operation type</param>
    public LinkTraitView(DataRow row, Operation operation) : this()
    {
      // By now : this() has built and filled every combo, so the selections below can match
      // existing items.
      this.op = operation;
      this.linkRow = row;

      if (operation == Operation.Modify)
      {
        // The text box is read-only, and Save parses this text back with int.Parse to identify the
        // row to modify.
        this.textBoxLinkTraitId.Text = ((int)row["Link Trait ID"]).ToString();

        // Setting the trait first matters: setting the entity type below fires FilterTraits, which
        // keeps this trait only if it is assigned to that entity type, otherwise clears it.
        this.comboBoxTraitId.SelectedItem = row["Trait Identifier"];
        if ((string)row["Trait Identifier"] == "UID")
        {
          this.labelDetail.Enabled = true;
          this.textBoxDetail.Enabled = true;
        }

        // Detail may be DBNull, in which case the text box stays empty.
        if (row["Detail"] != DBNull.Value)
          this.textBoxDetail.Text = (string)row["Detail"];

        this.comboBoxMatch.SelectedItem = row["Match"];
        this.comboBoxEntityTypeId.SelectedItem = row["Entity Type Identifier"];
        this.comboBoxType.SelectedItem = row["Link Type"];
        // Set last, but EnableOperatorCombo has already run from the entity type change and may
        // have disabled the combo.
        this.comboBoxOperator.SelectedItem = row["Operator"];
      }
      else if (operation == Operation.New)
      {
        // Defaults for a new row; AND always passes ValidateLinkTrait.
        this.comboBoxType.SelectedItem = "LINK";
        this.comboBoxOperator.SelectedItem = "AND";
      }
    }

    /// <summary>Clean up any resources being used.</summary>
    /// <param name="disposing">true if managed resources should be disposed</param>
    protected override void Dispose(bool disposing)
    {
      // components is only disposed when called from Dispose(), not from a finalizer.
      if (disposing && this.components != null)
        this.components.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>Required method for designer support</summary>
    private void InitializeComponent()
    {
      this.labelLinkTraitId = new System.Windows.Forms.Label();
      this.textBoxLinkTraitId = new System.Windows.Forms.TextBox();
      this.labelTraitId = new System.Windows.Forms.Label();
      this.comboBoxTraitId = new System.Windows.Forms.ComboBox();
      this.labelDetail = new System.Windows.Forms.Label();
      this.textBoxDetail = new System.Windows.Forms.TextBox();
      this.labelEntityTypeId = new System.Windows.Forms.Label();
      this.comboBoxEntityTypeId = new System.Windows.Forms.ComboBox();
      this.labelMatch = new System.Windows.Forms.Label();
      this.comboBoxMatch = new System.Windows.Forms.ComboBox();
      this.buttonSave = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.comboBoxType = new System.Windows.Forms.ComboBox();
      this.labelLinkType = new System.Windows.Forms.Label();
      this.comboBoxOperator = new System.Windows.Forms.ComboBox();
      this.labelOperator = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // labelLinkTraitId
      // 
      this.labelLinkTraitId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelLinkTraitId.AutoSize = true;
      this.labelLinkTraitId.Location = new System.Drawing.Point(16, 47);
      this.labelLinkTraitId.Name = "labelLinkTraitId";
      this.labelLinkTraitId.Size = new System.Drawing.Size(94, 13);
      this.labelLinkTraitId.TabIndex = 0;
      this.labelLinkTraitId.Text = "Link Trait Identifier";
      // 
      // textBoxLinkTraitId
      // 
      this.textBoxLinkTraitId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxLinkTraitId.Location = new System.Drawing.Point(129, 42);
      this.textBoxLinkTraitId.Name = "textBoxLinkTraitId";
      this.textBoxLinkTraitId.ReadOnly = true;
      this.textBoxLinkTraitId.Size = new System.Drawing.Size(310, 20);
      this.textBoxLinkTraitId.TabIndex = 1;
      // 
      // labelTraitId
      // 
      this.labelTraitId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelTraitId.AutoSize = true;
      this.labelTraitId.Location = new System.Drawing.Point(16, 105);
      this.labelTraitId.Name = "labelTraitId";
      this.labelTraitId.Size = new System.Drawing.Size(71, 13);
      this.labelTraitId.TabIndex = 2;
      this.labelTraitId.Text = "Trait Identifier";
      // 
      // comboBoxTraitId
      // 
      this.comboBoxTraitId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.comboBoxTraitId.DropDownHeight = 200;
      this.comboBoxTraitId.FormattingEnabled = true;
      this.comboBoxTraitId.IntegralHeight = false;
      this.comboBoxTraitId.Location = new System.Drawing.Point(129, 99);
      this.comboBoxTraitId.Name = "comboBoxTraitId";
      this.comboBoxTraitId.Size = new System.Drawing.Size(310, 21);
      this.comboBoxTraitId.TabIndex = 3;
      this.comboBoxTraitId.SelectedIndexChanged += new System.EventHandler(this.comboBoxTraitId_SelectedIndexChanged);
      // 
      // labelDetail
      // 
      this.labelDetail.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelDetail.AutoSize = true;
      this.labelDetail.Enabled = false;
      this.labelDetail.Location = new System.Drawing.Point(16, 134);
      this.labelDetail.Name = "labelDetail";
      this.labelDetail.Size = new System.Drawing.Size(34, 13);
      this.labelDetail.TabIndex = 4;
      this.labelDetail.Text = "Detail";
      // 
      // textBoxDetail
      // 
      this.textBoxDetail.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxDetail.Enabled = false;
      this.textBoxDetail.Location = new System.Drawing.Point(129, 128);
      this.textBoxDetail.Name = "textBoxDetail";
      this.textBoxDetail.Size = new System.Drawing.Size(310, 20);
      this.textBoxDetail.TabIndex = 4;
      // 
      // labelEntityTypeId
      // 
      this.labelEntityTypeId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelEntityTypeId.AutoSize = true;
      this.labelEntityTypeId.Location = new System.Drawing.Point(16, 76);
      this.labelEntityTypeId.Name = "labelEntityTypeId";
      this.labelEntityTypeId.Size = new System.Drawing.Size(103, 13);
      this.labelEntityTypeId.TabIndex = 6;
      this.labelEntityTypeId.Text = "Entity Type Identifier";
      // 
      // comboBoxEntityTypeId
      // 
      this.comboBoxEntityTypeId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.comboBoxEntityTypeId.FormattingEnabled = true;
      this.comboBoxEntityTypeId.Location = new System.Drawing.Point(129, 70);
      this.comboBoxEntityTypeId.Name = "comboBoxEntityTypeId";
      this.comboBoxEntityTypeId.Size = new System.Drawing.Size(310, 21);
      this.comboBoxEntityTypeId.TabIndex = 2;
      this.comboBoxEntityTypeId.SelectedIndexChanged += new System.EventHandler(this.comboBoxEntityTypeId_SelectedIndexChanged);
      // 
      // labelMatch
      // 
      this.labelMatch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelMatch.AutoSize = true;
      this.labelMatch.Location = new System.Drawing.Point(16, 163);
      this.labelMatch.Name = "labelMatch";
      this.labelMatch.Size = new System.Drawing.Size(81, 13);
      this.labelMatch.TabIndex = 8;
      this.labelMatch.Text = "Match Function";
      // 
      // comboBoxMatch
      // 
      this.comboBoxMatch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.comboBoxMatch.FormattingEnabled = true;
      this.comboBoxMatch.Location = new System.Drawing.Point(129, 156);
      this.comboBoxMatch.Name = "comboBoxMatch";
      this.comboBoxMatch.Size = new System.Drawing.Size(310, 21);
      this.comboBoxMatch.TabIndex = 5;
      // 
      // buttonSave
      // 
      this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonSave.Location = new System.Drawing.Point(274, 236);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(82, 23);
      this.buttonSave.TabIndex = 7;
      this.buttonSave.Text = "&Save";
      this.buttonSave.UseVisualStyleBackColor = true;
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(362, 236);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(77, 23);
      this.buttonCancel.TabIndex = 8;
      this.buttonCancel.Text = "&Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // comboBoxType
      // 
      this.comboBoxType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.comboBoxType.FormattingEnabled = true;
      this.comboBoxType.Items.AddRange(new object[] { "LINK", "CONFLICT" });
      this.comboBoxType.Location = new System.Drawing.Point(129, 13);
      this.comboBoxType.Name = "comboBoxType";
      this.comboBoxType.Size = new System.Drawing.Size(310, 21);
      this.comboBoxType.TabIndex = 0;
      // 
      // labelLinkType
      // 
      this.labelLinkType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelLinkType.AutoSize = true;
      this.labelLinkType.Location = new System.Drawing.Point(16, 18);
      this.labelLinkType.Name = "labelLinkType";
      this.labelLinkType.Size = new System.Drawing.Size(54, 13);
      this.labelLinkType.TabIndex = 12;
      this.labelLinkType.Text = "Link Type";
      // 
      // comboBoxOperator
      // 
      this.comboBoxOperator.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.comboBoxOperator.FormattingEnabled = true;
      this.comboBoxOperator.Location = new System.Drawing.Point(129, 185);
      this.comboBoxOperator.Name = "comboBoxOperator";
      this.comboBoxOperator.Size = new System.Drawing.Size(310, 21);
      this.comboBoxOperator.TabIndex = 6;
      // 
      // labelOperator
      // 
      this.labelOperator.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.labelOperator.AutoSize = true;
      this.labelOperator.Location = new System.Drawing.Point(16, 190);
      this.labelOperator.Name = "labelOperator";
      this.labelOperator.Size = new System.Drawing.Size(93, 13);
      this.labelOperator.TabIndex = 14;
      this.labelOperator.Text = "Condition operator";
      // 
      // LinkTraitView
      // 
      this.AcceptButton = this.buttonSave;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(451, 273);
      this.Controls.Add(this.comboBoxOperator);
      this.Controls.Add(this.labelOperator);
      this.Controls.Add(this.comboBoxType);
      this.Controls.Add(this.labelLinkType);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonSave);
      this.Controls.Add(this.comboBoxMatch);
      this.Controls.Add(this.labelMatch);
      this.Controls.Add(this.comboBoxEntityTypeId);
      this.Controls.Add(this.labelEntityTypeId);
      this.Controls.Add(this.textBoxDetail);
      this.Controls.Add(this.labelDetail);
      this.Controls.Add(this.comboBoxTraitId);
      this.Controls.Add(this.labelTraitId);
      this.Controls.Add(this.textBoxLinkTraitId);
      this.Controls.Add(this.labelLinkTraitId);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.MinimumSize = new System.Drawing.Size(440, 250);
      this.Name = "LinkTraitView";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "LinkTraitView";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LinkTraitView_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>Load and Add controls Data</summary>
    private void SetDataToControls()
    {
      // The caches are static and loaded once; later forms reuse them.
      if (!UtilQuery.IsQueryCacheLoaded)
        UtilQuery.LoadQueryCache();

      if (!UtilMatch.IsMatchLoaded)
        UtilMatch.LoadMatch();

      // Starts with every trait; selecting an entity type later narrows this list.
      foreach (SupportedTrait trait in UtilQuery.Traits)
        this.comboBoxTraitId.Items.Add(trait.trait.Identifier);

      foreach (string entityType in UtilQuery.EntityTypes)
        this.comboBoxEntityTypeId.Items.Add(entityType);

      foreach (string match in UtilMatch.Match)
        this.comboBoxMatch.Items.Add(match);

      // Only these two operators exist; ValidateLinkTrait treats anything other than AND as OR.
      string[] operators = { "AND", "OR" };
      foreach (string oper in operators)
        this.comboBoxOperator.Items.Add(oper);
    }

    /// <summary>The on action cancel event handler</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty event args</param>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
    }

    /// <summary>form closing event handler</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty forms closing event args</param>
    private void LinkTraitView_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Save sets DialogResult.OK once its click handler is done, which closes the form.
      // Cancelling here is how a failed save keeps the dialog open. The flag is reset so a later
      // Cancel or close is not blocked too.
      e.Cancel = this.cancelClose;

      // Reset after one use so only the close that follows a failed save is blocked.
      if (this.cancelClose)
        this.cancelClose = false;
    }

    /// <summary>on button save clik</summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">empty event args</param>
    private void buttonSave_Click(object sender, EventArgs e)
    {
      // On success Save has already called Close; on failure it set cancelClose, so the close
      // caused by the next line is cancelled in FormClosing.
      this.Save();
      // Set here and not on the button: Mono closes a dialog as soon as a button sets its result,
      // before Click runs, so the checks in Save could not keep it open.
      this.DialogResult = DialogResult.OK;
    }

    /// <summary>Checks the input and saves the link trait</summary>
    private void Save()
    {
      // Checks run in order and only the first missing field is reported; each failure sets
      // cancelClose.
      if (this.comboBoxTraitId.SelectedItem == null)
      {
        this.cancelClose = true;
        MessageBox.Show("Select a trait identifier");
      }
      else if ((string)this.comboBoxTraitId.SelectedItem == "UID" && (this.textBoxDetail.Text == null || this.textBoxDetail.Text == string.Empty))
      {
        this.cancelClose = true;
        MessageBox.Show("Add a detail");
      }
      else if (this.comboBoxEntityTypeId.SelectedItem == null)
      {
        this.cancelClose = true;
        MessageBox.Show("Select an entity type");
      }
      else if (this.comboBoxType.SelectedItem == null)
      {
        this.cancelClose = true;
        MessageBox.Show("Select a link type");
      }
      else if (this.comboBoxMatch.SelectedItem == null)
      {
        this.cancelClose = true;
        MessageBox.Show("Select a function for match");
      }
      else if (this.comboBoxOperator.SelectedItem == null)
      {
        this.cancelClose = true;
        MessageBox.Show("Select an operator for match");
      }
      else
      {
        LinkTrait linkTrait = new LinkTrait();
        // -1 is the value NewLinkTrait returns on failure.
        int linkTraitId = -1;
        linkTrait.TraitIdentifier = (string)this.comboBoxTraitId.SelectedItem;
        linkTrait.Detail = this.textBoxDetail.Text;
        linkTrait.EntityTypeIdentifier = (string)this.comboBoxEntityTypeId.SelectedItem;
        linkTrait.Match = (string)this.comboBoxMatch.SelectedItem;
        linkTrait.LinkType = (string)this.comboBoxType.SelectedItem;
        linkTrait.ConditionOperator = (string)this.comboBoxOperator.SelectedItem;
        // ValidateLinkTrait shows its own message, so only the flag is set here.
        if (!this.ValidateLinkTrait(linkTrait))
        {
          this.cancelClose = true;
          return;
        }

        if (this.op == Operation.New)
        {
          // The new identifier is written into the row only when the insert succeeds.
          linkTraitId = UtilLinkAlgorithm.NewLinkTrait(linkTrait);
          if (linkTraitId == -1)
          {
            cancelClose = true;
            return;
          }

          this.linkRow["Link Trait ID"] = linkTraitId;
        }
        else
        {
          // Modify keeps the existing identifier, setting it both on the object sent to
          // ModifyLinkTrait and on the row.
          this.linkRow["Link Trait ID"] = linkTrait.LinkTraitIdentifier = int.Parse(this.textBoxLinkTraitId.Text);
          bool result = UtilLinkAlgorithm.ModifyLinkTrait(linkTrait);
          if (!result)
          {
            cancelClose = true;
            return;
          }
        }

        // The row is only updated after the database call has succeeded, so a failed save leaves
        // it unchanged.
        this.linkRow["Trait Identifier"] = linkTrait.TraitIdentifier;
        this.linkRow["Detail"] = linkTrait.Detail;
        this.linkRow["Match"] = linkTrait.Match;
        this.linkRow["Entity Type Identifier"] = linkTrait.EntityTypeIdentifier;
        this.linkRow["Link Type"] = linkTrait.LinkType;
        this.linkRow["Operator"] = linkTrait.ConditionOperator;

        // cancelClose is false on this path, so FormClosing lets the form close.
        this.Close();
      }
    }

    /// <summary>List of datatypes that allow use OR operator</summary>
    private static IList<string> orSupportedTypes = new string[]
                                                      {
        "CS", "CE", "CD", "CV", "ST", "TS", "ED", "BIN", "SC", "BL", 
        "INT"
    };

    /// <summary>Validate a link trait</summary>
    /// <param name="linkTrait">The link trait</param>
    /// <returns>True if valid</returns>
    private bool ValidateLinkTrait(LinkTrait linkTrait)
    {
      try
      {
        // Only OR needs checking; an AND condition is always accepted.
        if (linkTrait.ConditionOperator == "AND")
          return true;

        SupportedTrait supTrait = this.GetSupportedTrait(linkTrait.TraitIdentifier, linkTrait.EntityTypeIdentifier);

        if (!orSupportedTypes.Contains(supTrait.trait.DataType.code))
          throw new Exception(supTrait.trait.DataType.code + " datatype is incompatible with OR operator !");

        // Doubling single quotes escapes them inside the DataView filter literal, e.g. a value A'B
        // becomes 'A''B'.
        string linkTypeFilter = linkTrait.LinkType == null ? null : linkTrait.LinkType.Replace("'", "''");
        string entityTypeFilter = linkTrait.EntityTypeIdentifier == null ? null : linkTrait.EntityTypeIdentifier.Replace("'", "''");

        // For a new row the previous condition is taken to be the row with the highest Link Trait
        // ID among rows with the same link type and entity type.
        if (this.linkRow.RowState == DataRowState.Added || this.linkRow.RowState == DataRowState.Detached)
        {
          DataView view = new DataView(
            this.linkRow.Table, 
            "[Link Type]='" + linkTypeFilter + "' AND [Entity Type Identifier]='" + entityTypeFilter + "'", 
            "[Link Trait ID]", 
            DataViewRowState.CurrentRows);

          // No such rows means this would be the first condition of its algorithm, which must use
          // AND.
          if (view.Count == 0)
            throw new Exception("First condition in algorithm (link type: " + linkTrait.LinkType + ", entity type: " + linkTrait.EntityTypeIdentifier + ") should use AND operator");

          DataRow prevRow = view[view.Count - 1].Row;
          supTrait = this.GetSupportedTrait(prevRow["Trait Identifier"].ToString(), linkTrait.EntityTypeIdentifier);
          if (!orSupportedTypes.Contains(supTrait.trait.DataType.code))
            throw new Exception(supTrait.trait.DataType.code + " datatype (previous condition in this algorithm) is incompatible with OR operator !");
        }
        else
        {
          // The ID clause includes this row even when its stored link type or entity type still
          // holds old values. Sorting by ID gives its position among the conditions of the group.
          DataView view = new DataView(
              this.linkRow.Table,
              "[Link Trait ID]=" + this.linkRow["Link Trait ID"] + " OR ( [Link Type]='" + linkTypeFilter + "' AND [Entity Type Identifier]='" + entityTypeFilter + "' )",
              "[Link Trait ID]",
              DataViewRowState.CurrentRows);

          // Find searches the sort key. Example: group IDs 3, 7, 9 and editing 7 gives pos 1, so
          // the previous condition is 3; editing 3 gives pos 0 and the AND error.
          int pos = view.Find(this.linkRow["Link Trait ID"]);
          if (pos < 0)
            throw new Exception("Bug");

          if (pos == 0)
            throw new Exception("First condition in algorithm (link type: " + linkTrait.LinkType + ", entity type: " + linkTrait.EntityTypeIdentifier + ") should use AND operator");

          DataRow prevRow = view[pos - 1].Row;
          supTrait = this.GetSupportedTrait(prevRow["Trait Identifier"].ToString(), linkTrait.EntityTypeIdentifier);
          if (!orSupportedTypes.Contains(supTrait.trait.DataType.code))
            throw new Exception(supTrait.trait.DataType.code + " datatype (previous condition in this algorithm) is incompatible with OR operator !");
        }

        return true;
      }
      catch (Exception e)
      {
        // Every rule violation arrives here as an exception; returning false makes Save set
        // cancelClose.
        MessageBox.Show(e.Message);
        return false;
      }
    }

    /// <summary>get supported trait</summary>
    /// <param name="traitId">the trait identifier</param>
    /// <param name="entityType">the entity type</param>
    /// <returns>The Supported trait instance</returns>
    private SupportedTrait GetSupportedTrait(string traitId, string entityType)
    {
      // Returns the first trait with this identifier that is assigned to the entity type, or null
      // when none matches.
      foreach (SupportedTrait supTrait in UtilQuery.Traits)
      {
        if (supTrait.trait.Identifier == traitId)
        {
          foreach (AssignedEntityTypeAndDomain aetd in supTrait.AssignedEntityTypes)
          {
            if (aetd.EntityTypeIdentifier == entityType)
              return supTrait;
          }
        }
      }

      return null;
    }

    /// <summary>Indicates whether the trait can use the OR operator</summary>
    /// <param name="traitId"> The trait identifier</param>
    /// <param name="entityType"> The entity type</param>
    /// <returns> true if the OR operator may be applied</returns>
    private bool CanUseOrOperator(string traitId, string entityType)
    {
      // With either combo empty the answer is false, which makes EnableOperatorCombo force AND.
      if (traitId == null || entityType == null)
        return false;

      SupportedTrait supTrait = this.GetSupportedTrait(traitId, entityType);
      return orSupportedTypes.Contains(supTrait.trait.DataType.code);
    }

    /// <summary>Check if an load only AND operator</summary>
    private void EnableOperatorCombo()
    {
      // as string yields null when nothing is selected.
      if (!this.CanUseOrOperator(this.comboBoxTraitId.SelectedItem as string, this.comboBoxEntityTypeId.SelectedItem as string))
      {
        comboBoxOperator.SelectedItem = "AND";
        comboBoxOperator.Enabled = false;
      }
      else
        comboBoxOperator.Enabled = true;
    }

    /// <summary>on selecetd index changed in triat identifier combo box</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty event args</param>
    private void comboBoxTraitId_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Only UID uses the detail; disabling the box does not clear its text.
      if (comboBoxTraitId.SelectedItem.ToString() == "UID")
      {
        labelDetail.Enabled = true;
        textBoxDetail.Enabled = true;
      }
      else
      {
        labelDetail.Enabled = false;
        textBoxDetail.Enabled = false;
      }

      this.EnableOperatorCombo();
    }

    /// <summary>on selected index changed in entity type combo box</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty event args</param>
    private void comboBoxEntityTypeId_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The trait list is filtered first, so the operator check sees the trait that is still
      // selected after filtering.
      this.FilterTraits((string)comboBoxEntityTypeId.SelectedItem);
      this.EnableOperatorCombo();
    }

    /// <summary>Filters the traits</summary>
    /// <param name="entityType">the entity type</param>
    private void FilterTraits(string entityType)
    {
      // The selection is saved before Items.Clear removes it.
      string traitId = null;

      // retrieve current trait
      if (this.comboBoxTraitId != null && this.comboBoxTraitId.SelectedItem != null)
        traitId = (string)this.comboBoxTraitId.SelectedItem;

      this.comboBoxTraitId.Items.Clear();
      // add traits
      foreach (SupportedTrait supTrait in UtilQuery.Traits)
      {
        foreach (AssignedEntityTypeAndDomain aetd in supTrait.AssignedEntityTypes)
        {
          // break adds a trait once even if it is assigned to several matching entries.
          if (aetd.EntityTypeIdentifier == entityType)
          {
            this.comboBoxTraitId.Items.Add(supTrait.trait.Identifier);
            break;
          }
        }
      }

      // select current trait
      if (traitId != null && this.comboBoxTraitId.Items.Contains(traitId))
        this.comboBoxTraitId.SelectedItem = traitId;
      else
      {
        // The previous trait is not assigned to the new entity type, so the combo is cleared, and
        // Save will ask for a trait again.
        this.comboBoxTraitId.Text = null;
        this.comboBoxTraitId.SelectedItem = null;
      }
    }
  }
}
