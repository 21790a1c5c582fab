/*
 * A modal dialog that edits the four connection strings of a BO in place. The constructor copies
 * the BO's values into the text boxes once InitializeComponent has created them. Only the OK
 * handler writes back, so Cancel or closing the window leaves the BO as it was. On OK the server
 * and port must form an absolute http address; then Restart is worked out from the old STS values
 * before all four properties are overwritten, and setting DialogResult closes the form.
 */
namespace Common
{
  using System;
  using System.Windows.Forms;

  /// <summary>Connection settings form: service endpoint and STS</summary>
  public class ConnectionConfigurationView : Form
  {
    /// <summary>Required designer variable</summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label labelServer;
    private System.Windows.Forms.TextBox textBoxServer;
    private System.Windows.Forms.Label labelPort;
    private System.Windows.Forms.TextBox textBoxPort;
    private System.Windows.Forms.Label labelStsServer;
    private System.Windows.Forms.TextBox textBoxStsServer;
    private System.Windows.Forms.Label labelStsPort;
    private System.Windows.Forms.TextBox textBoxStsPort;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;

    /// <summary>The settings edited, written back on OK</summary>
    private BO bo;

    /// <summary>Initializes a new instance of the <see cref="ConnectionConfigurationView"/> class.</summary>
    /// <param name="bo">The settings to edit</param>
    public ConnectionConfigurationView(BO bo)
    {
      this.bo = bo;

      // Must come before the text boxes are filled, because the control fields are null until it
      // creates them.
      this.InitializeComponent();
      this.textBoxServer.Text = bo.Server;
      this.textBoxPort.Text = bo.Port;
      this.textBoxStsServer.Text = bo.StsServer;
      this.textBoxStsPort.Text = bo.StsPort;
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
      this.labelServer = new System.Windows.Forms.Label();
      this.textBoxServer = new System.Windows.Forms.TextBox();
      this.labelPort = new System.Windows.Forms.Label();
      this.textBoxPort = new System.Windows.Forms.TextBox();
      this.labelStsServer = new System.Windows.Forms.Label();
      this.textBoxStsServer = new System.Windows.Forms.TextBox();
      this.labelStsPort = new System.Windows.Forms.Label();
      this.textBoxStsPort = new System.Windows.Forms.TextBox();
      this.buttonOk = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelServer
      // 
      this.labelServer.AutoSize = true;
      this.labelServer.Location = new System.Drawing.Point(16, 18);
      this.labelServer.Name = "labelServer";
      this.labelServer.Size = new System.Drawing.Size(38, 13);
      this.labelServer.TabIndex = 0;
      this.labelServer.Text = "Server";
      // 
      // textBoxServer
      // 
      this.textBoxServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxServer.Location = new System.Drawing.Point(129, 13);
      this.textBoxServer.Name = "textBoxServer";
      this.textBoxServer.Size = new System.Drawing.Size(250, 20);
      this.textBoxServer.TabIndex = 1;
      // 
      // labelPort
      // 
      this.labelPort.AutoSize = true;
      this.labelPort.Location = new System.Drawing.Point(16, 47);
      this.labelPort.Name = "labelPort";
      this.labelPort.Size = new System.Drawing.Size(26, 13);
      this.labelPort.TabIndex = 2;
      this.labelPort.Text = "Port";
      // 
      // textBoxPort
      // 
      this.textBoxPort.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxPort.Location = new System.Drawing.Point(129, 42);
      this.textBoxPort.Name = "textBoxPort";
      this.textBoxPort.Size = new System.Drawing.Size(250, 20);
      this.textBoxPort.TabIndex = 3;
      // 
      // labelStsServer
      // 
      this.labelStsServer.AutoSize = true;
      this.labelStsServer.Location = new System.Drawing.Point(16, 76);
      this.labelStsServer.Name = "labelStsServer";
      this.labelStsServer.Size = new System.Drawing.Size(62, 13);
      this.labelStsServer.TabIndex = 4;
      this.labelStsServer.Text = "STS Server";
      // 
      // textBoxStsServer
      // 
      this.textBoxStsServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxStsServer.Location = new System.Drawing.Point(129, 71);
      this.textBoxStsServer.Name = "textBoxStsServer";
      this.textBoxStsServer.Size = new System.Drawing.Size(250, 20);
      this.textBoxStsServer.TabIndex = 5;
      // 
      // labelStsPort
      // 
      this.labelStsPort.AutoSize = true;
      this.labelStsPort.Location = new System.Drawing.Point(16, 105);
      this.labelStsPort.Name = "labelStsPort";
      this.labelStsPort.Size = new System.Drawing.Size(50, 13);
      this.labelStsPort.TabIndex = 6;
      this.labelStsPort.Text = "STS Port";
      // 
      // textBoxStsPort
      // 
      this.textBoxStsPort.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxStsPort.Location = new System.Drawing.Point(129, 100);
      this.textBoxStsPort.Name = "textBoxStsPort";
      this.textBoxStsPort.Size = new System.Drawing.Size(250, 20);
      this.textBoxStsPort.TabIndex = 7;
      // 
      // buttonOk
      // 
      this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonOk.Location = new System.Drawing.Point(214, 140);
      this.buttonOk.Name = "buttonOk";
      this.buttonOk.Size = new System.Drawing.Size(82, 23);
      this.buttonOk.TabIndex = 8;
      this.buttonOk.Text = "&OK";
      this.buttonOk.UseVisualStyleBackColor = true;
      this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(302, 140);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(77, 23);
      this.buttonCancel.TabIndex = 9;
      this.buttonCancel.Text = "&Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // ConnectionConfigurationView
      // 
      this.AcceptButton = this.buttonOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(391, 175);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOk);
      this.Controls.Add(this.textBoxStsPort);
      this.Controls.Add(this.labelStsPort);
      this.Controls.Add(this.textBoxStsServer);
      this.Controls.Add(this.labelStsServer);
      this.Controls.Add(this.textBoxPort);
      this.Controls.Add(this.labelPort);
      this.Controls.Add(this.textBoxServer);
      this.Controls.Add(this.labelServer);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConnectionConfigurationView";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Connection Configuration";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>on button OK click: writes the settings back and closes with OK; a changed STS asks
    /// for a restart. A server and port that make no address keep the dialog open, unsaved.</summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">empty event args</param>
    private void buttonOk_Click(object sender, EventArgs e)
    {
      Uri address;
      if (!Uri.TryCreate("http://" + this.textBoxServer.Text + ":" + this.textBoxPort.Text + "/", UriKind.Absolute, out address))
      {
        Util.Show("Enter a valid server and port");
        return;
      }
      // This is evaluated before the StsServer and StsPort assignments below, because it needs the
      // old values. The comparison is ordinal, so "8443" against " 8443" counts as a change.
      this.bo.Restart = this.textBoxStsServer.Text != this.bo.StsServer || this.textBoxStsPort.Text != this.bo.StsPort;
      this.bo.Server = this.textBoxServer.Text;
      this.bo.Port = this.textBoxPort.Text;
      this.bo.StsServer = this.textBoxStsServer.Text;
      this.bo.StsPort = this.textBoxStsPort.Text;
      this.DialogResult = DialogResult.OK;
    }
  }
}
