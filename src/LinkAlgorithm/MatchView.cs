namespace MMCLinkAlgorithm.LinkAlgorithm
{
  using System;
  using System.Data;
  using System.Windows.Forms;

  /// <summary>New match function form</summary>
  public class MatchView : Form
  {
    /// <summary>Required designer variable</summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label labelMatch;
    private System.Windows.Forms.TextBox textBoxMatch;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonCancel;

    /// <summary>The cancel close</summary>
    /// <remarks>Indicates if the close operation has been cancel</remarks>
    private bool cancelClose = false;

    /// <summary>The row filled with the new match function</summary>
    private DataRow matchRow;

    /// <summary>Initializes a new instance of the <see cref="MatchView"/> class.</summary>
    /// <param name="row">The row to fill</param>
    public MatchView(DataRow row)
    {
      this.matchRow = row;
      this.InitializeComponent();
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
      this.labelMatch = new System.Windows.Forms.Label();
      this.textBoxMatch = new System.Windows.Forms.TextBox();
      this.buttonSave = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelMatch
      // 
      this.labelMatch.AutoSize = true;
      this.labelMatch.Location = new System.Drawing.Point(16, 18);
      this.labelMatch.Name = "labelMatch";
      this.labelMatch.Size = new System.Drawing.Size(81, 13);
      this.labelMatch.TabIndex = 0;
      this.labelMatch.Text = "Match Function";
      // 
      // textBoxMatch
      // 
      this.textBoxMatch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxMatch.Location = new System.Drawing.Point(129, 13);
      this.textBoxMatch.Name = "textBoxMatch";
      this.textBoxMatch.Size = new System.Drawing.Size(250, 20);
      this.textBoxMatch.TabIndex = 1;
      // 
      // buttonSave
      // 
      this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonSave.Location = new System.Drawing.Point(214, 50);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(82, 23);
      this.buttonSave.TabIndex = 2;
      this.buttonSave.Text = "&Save";
      this.buttonSave.UseVisualStyleBackColor = true;
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(302, 50);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(77, 23);
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "&Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // MatchView
      // 
      this.AcceptButton = this.buttonSave;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(391, 85);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonSave);
      this.Controls.Add(this.textBoxMatch);
      this.Controls.Add(this.labelMatch);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Name = "MatchView";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "MatchView";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MatchView_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>form closing event handler</summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">empty forms closing event args</param>
    private void MatchView_FormClosing(object sender, FormClosingEventArgs e)
    {
      // A failed save keeps the dialog open; the flag is reset so a later Cancel is not blocked.
      e.Cancel = this.cancelClose;
      this.cancelClose = false;
    }

    /// <summary>on button save clik</summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">empty event args</param>
    private void buttonSave_Click(object sender, EventArgs e)
    {
      // The row is filled only after the service registered the function. The result is set here
      // and not on the button, so that FormClosing sees cancelClose (LinkTraitView does the same).
      if (UtilMatch.NewFunction(this.textBoxMatch.Text))
        this.matchRow["Match Function"] = this.textBoxMatch.Text;
      else
        this.cancelClose = true;

      this.DialogResult = DialogResult.OK;
    }
  }
}
