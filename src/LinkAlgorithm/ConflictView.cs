/*
 * A modal dialog that shows one conflict row (an existing and a conflicting entity of the same
 * entity type) and lets the administrator link them or keep them apart. The constructor fills
 * read-only text boxes from the row's columns, and GetEntity rebuilds each side from the same
 * columns for UtilConflict.ResolveConflict. The Resolve handler always sets DialogResult to OK,
 * which starts the close. FormClosing cancels that close whenever cancelClose was set by a missing
 * choice or a failed resolve, so the dialog ends with OK only after ResolveConflict returned true.
 */
namespace MMCLinkAlgorithm.LinkAlgorithm
{
  using System;
  using System.Data;
  using System.Windows.Forms;
  using MinoTia.HL7.ITS.Extension.EIS;

  /// <summary>Conflict resolving form</summary>
  public class ConflictView : Form
  {
    /// <summary>Required designer variable</summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label labelEntityTypeId;
    private System.Windows.Forms.TextBox textBoxEntityTypeId;
    private System.Windows.Forms.Label labelExisting;
    private System.Windows.Forms.TextBox textBoxExisting;
    private System.Windows.Forms.Label labelConflicting;
    private System.Windows.Forms.TextBox textBoxConflicting;
    private System.Windows.Forms.RadioButton radioButtonLink;
    private System.Windows.Forms.RadioButton radioButtonKeepApart;
    private System.Windows.Forms.Button buttonResolve;
    private System.Windows.Forms.Button buttonCancel;

    /// <summary>The cancel close</summary>
    /// <remarks>Indicates if the close operation has been cancel</remarks>
    private bool cancelClose = false;

    /// <summary>The row of the conflict</summary>
    private DataRow conflictRow;

    /// <summary>Initializes a new instance of the <see cref="ConflictView"/> class.</summary>
    /// <param name="row">The row of the conflict</param>
    public ConflictView(DataRow row)
    {
      this.conflictRow = row;

      this.InitializeComponent();
      // The cast throws if the column holds DBNull, whereas the concatenations below render DBNull
      // as empty text. A name "Smith", domain "D1" and identifier "42" show as "Smith (D1 42)".
      this.textBoxEntityTypeId.Text = (string)row["Entity Type Identifier"];
      this.textBoxExisting.Text = row["Existing Entity Name"] + " (" + row["Existing Domain"] + " " + row["Existing Identifier"] + ")";
      this.textBoxConflicting.Text = row["Conflicting Entity Name"] + " (" + row["Conflicting Domain"] + " " + row["Conflicting Identifier"] + ")";
    }

    /// <summary>Clean up any resources being used.</summary>
    /// <param name="disposing">true if managed resources should be disposed</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>Required method for designer support</summary>
    private void InitializeComponent()
    {
      this.labelEntityTypeId = new System.Windows.Forms.Label();
      this.textBoxEntityTypeId = new System.Windows.Forms.TextBox();
      this.labelExisting = new System.Windows.Forms.Label();
      this.textBoxExisting = new System.Windows.Forms.TextBox();
      this.labelConflicting = new System.Windows.Forms.Label();
      this.textBoxConflicting = new System.Windows.Forms.TextBox();
      this.radioButtonLink = new System.Windows.Forms.RadioButton();
      this.radioButtonKeepApart = new System.Windows.Forms.RadioButton();
      this.buttonResolve = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelEntityTypeId
      // 
      this.labelEntityTypeId.AutoSize = true;
      this.labelEntityTypeId.Location = new System.Drawing.Point(16, 18);
      this.labelEntityTypeId.Name = "labelEntityTypeId";
      this.labelEntityTypeId.Size = new System.Drawing.Size(103, 13);
      this.labelEntityTypeId.TabIndex = 0;
      this.labelEntityTypeId.Text = "Entity Type Identifier";
      // 
      // textBoxEntityTypeId
      // 
      this.textBoxEntityTypeId.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxEntityTypeId.Location = new System.Drawing.Point(129, 13);
      this.textBoxEntityTypeId.Name = "textBoxEntityTypeId";
      this.textBoxEntityTypeId.ReadOnly = true;
      this.textBoxEntityTypeId.Size = new System.Drawing.Size(310, 20);
      this.textBoxEntityTypeId.TabIndex = 1;
      // 
      // labelExisting
      // 
      this.labelExisting.AutoSize = true;
      this.labelExisting.Location = new System.Drawing.Point(16, 47);
      this.labelExisting.Name = "labelExisting";
      this.labelExisting.Size = new System.Drawing.Size(83, 13);
      this.labelExisting.TabIndex = 2;
      this.labelExisting.Text = "Existing Entity";
      // 
      // textBoxExisting
      // 
      this.textBoxExisting.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxExisting.Location = new System.Drawing.Point(129, 42);
      this.textBoxExisting.Name = "textBoxExisting";
      this.textBoxExisting.ReadOnly = true;
      this.textBoxExisting.Size = new System.Drawing.Size(310, 20);
      this.textBoxExisting.TabIndex = 3;
      // 
      // labelConflicting
      // 
      this.labelConflicting.AutoSize = true;
      this.labelConflicting.Location = new System.Drawing.Point(16, 76);
      this.labelConflicting.Name = "labelConflicting";
      this.labelConflicting.Size = new System.Drawing.Size(95, 13);
      this.labelConflicting.TabIndex = 4;
      this.labelConflicting.Text = "Conflicting Entity";
      // 
      // textBoxConflicting
      // 
      this.textBoxConflicting.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxConflicting.Location = new System.Drawing.Point(129, 71);
      this.textBoxConflicting.Name = "textBoxConflicting";
      this.textBoxConflicting.ReadOnly = true;
      this.textBoxConflicting.Size = new System.Drawing.Size(310, 20);
      this.textBoxConflicting.TabIndex = 5;
      // 
      // radioButtonLink
      // 
      this.radioButtonLink.AutoSize = true;
      this.radioButtonLink.Location = new System.Drawing.Point(19, 105);
      this.radioButtonLink.Name = "radioButtonLink";
      this.radioButtonLink.Size = new System.Drawing.Size(180, 17);
      this.radioButtonLink.TabIndex = 6;
      this.radioButtonLink.Text = "Link the two records as one";
      this.radioButtonLink.UseVisualStyleBackColor = true;
      // 
      // radioButtonKeepApart
      // 
      this.radioButtonKeepApart.AutoSize = true;
      this.radioButtonKeepApart.Location = new System.Drawing.Point(19, 128);
      this.radioButtonKeepApart.Name = "radioButtonKeepApart";
      this.radioButtonKeepApart.Size = new System.Drawing.Size(180, 17);
      this.radioButtonKeepApart.TabIndex = 7;
      this.radioButtonKeepApart.Text = "Keep the two records apart";
      this.radioButtonKeepApart.UseVisualStyleBackColor = true;
      // 
      // buttonResolve
      // 
      this.buttonResolve.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonResolve.Location = new System.Drawing.Point(274, 160);
      this.buttonResolve.Name = "buttonResolve";
      this.buttonResolve.Size = new System.Drawing.Size(82, 23);
      this.buttonResolve.TabIndex = 8;
      this.buttonResolve.Text = "&Resolve";
      this.buttonResolve.UseVisualStyleBackColor = true;
      this.buttonResolve.Click += new System.EventHandler(this.buttonResolve_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(362, 160);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(77, 23);
      this.buttonCancel.TabIndex = 9;
      this.buttonCancel.Text = "&Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // ConflictView
      // 
      this.AcceptButton = this.buttonResolve;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(451, 195);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonResolve);
      this.Controls.Add(this.radioButtonKeepApart);
      this.Controls.Add(this.radioButtonLink);
      this.Controls.Add(this.textBoxConflicting);
      this.Controls.Add(this.labelConflicting);
      this.Controls.Add(this.textBoxExisting);
      this.Controls.Add(this.labelExisting);
      this.Controls.Add(this.textBoxEntityTypeId);
      this.Controls.Add(this.labelEntityTypeId);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Name = "ConflictView";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "ConflictView";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConflictView_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>form closing event handler</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty forms closing event args</param>
    private void ConflictView_FormClosing(object sender, FormClosingEventArgs e)
    {
      // A failed resolve keeps the dialog open; the flag is reset so a later Cancel is not blocked.
      e.Cancel = this.cancelClose;
      this.cancelClose = false;
    }

    /// <summary>Builds an entity of the conflict from the row</summary>
    /// <param name="prefix">Existing or Conflicting</param>
    /// <returns>The entity</returns>
    private Entity GetEntity(string prefix)
    {
      // With prefix "Existing" this reads "Existing Domain" and "Existing Identifier". Both sides
      // take the entity type from the one shared column.
      Entity entity = new Entity();
      entity.EntityTypeIdentifier = (string)this.conflictRow["Entity Type Identifier"];
      entity.DomainIdentifier = (string)this.conflictRow[prefix + " Domain"];
      entity.Identifier = (string)this.conflictRow[prefix + " Identifier"];
      return entity;
    }

    /// <summary>on button resolve click</summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">empty event args</param>
    private void buttonResolve_Click(object sender, EventArgs e)
    {
      // The result is set here and not on the button, so that FormClosing sees cancelClose
      // (LinkTraitView does the same).
      if (!this.radioButtonLink.Checked && !this.radioButtonKeepApart.Checked)
      {
        // The flag must be set before the close that the DialogResult assignment below starts.
        this.cancelClose = true;
        MessageBox.Show("Select a resolving option");
      }
      else if (!UtilConflict.ResolveConflict(this.GetEntity("Existing"), this.GetEntity("Conflicting"), this.radioButtonLink.Checked))
        this.cancelClose = true;

      // DialogResult is set on every path, even after a failure. The close it starts is then
      // cancelled by FormClosing, and the selection stays as it was for another try.
      this.DialogResult = DialogResult.OK;
    }
  }
}
