namespace SerialDevMan
{
  partial class MainForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.devicesListBox = new System.Windows.Forms.ListBox();
      this.refreshButton = new System.Windows.Forms.Button();
      this.propertiesButton = new System.Windows.Forms.Button();
      this.testButton = new System.Windows.Forms.Button();
      this.testModeCheckBox = new System.Windows.Forms.CheckBox();
      this.commandLabel = new System.Windows.Forms.Label();
      this.commandTextBox = new System.Windows.Forms.TextBox();
      this.lengthLabel = new System.Windows.Forms.Label();
      this.lengthUpDown = new System.Windows.Forms.NumericUpDown();
      this.sendButton = new System.Windows.Forms.Button();
      this.footerPictureBox = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.lengthUpDown)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.footerPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // devicesListBox
      // 
      this.devicesListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.devicesListBox.FormattingEnabled = true;
      this.devicesListBox.Location = new System.Drawing.Point(12, 12);
      this.devicesListBox.Name = "devicesListBox";
      this.devicesListBox.Size = new System.Drawing.Size(456, 238);
      this.devicesListBox.TabIndex = 0;
      // 
      // refreshButton
      // 
      this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.refreshButton.Location = new System.Drawing.Point(480, 12);
      this.refreshButton.Name = "refreshButton";
      this.refreshButton.Size = new System.Drawing.Size(108, 25);
      this.refreshButton.TabIndex = 1;
      this.refreshButton.Text = "Refresh";
      this.refreshButton.UseVisualStyleBackColor = true;
      this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
      // 
      // propertiesButton
      // 
      this.propertiesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.propertiesButton.Location = new System.Drawing.Point(480, 43);
      this.propertiesButton.Name = "propertiesButton";
      this.propertiesButton.Size = new System.Drawing.Size(108, 25);
      this.propertiesButton.TabIndex = 2;
      this.propertiesButton.Text = "Properties";
      this.propertiesButton.UseVisualStyleBackColor = true;
      this.propertiesButton.Click += new System.EventHandler(this.propertiesButton_Click);
      // 
      // testButton
      // 
      this.testButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.testButton.Location = new System.Drawing.Point(480, 74);
      this.testButton.Name = "testButton";
      this.testButton.Size = new System.Drawing.Size(108, 25);
      this.testButton.TabIndex = 3;
      this.testButton.Text = "Test";
      this.testButton.UseVisualStyleBackColor = true;
      this.testButton.Click += new System.EventHandler(this.testButton_Click);
      // 
      // testModeCheckBox
      // 
      this.testModeCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.testModeCheckBox.AutoSize = true;
      this.testModeCheckBox.Location = new System.Drawing.Point(480, 109);
      this.testModeCheckBox.Name = "testModeCheckBox";
      this.testModeCheckBox.Size = new System.Drawing.Size(76, 17);
      this.testModeCheckBox.TabIndex = 4;
      this.testModeCheckBox.Text = "Test mode";
      this.testModeCheckBox.UseVisualStyleBackColor = true;
      this.testModeCheckBox.CheckedChanged += new System.EventHandler(this.testModeCheckBox_CheckedChanged);
      // 
      // commandLabel
      // 
      this.commandLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.commandLabel.AutoSize = true;
      this.commandLabel.Location = new System.Drawing.Point(12, 267);
      this.commandLabel.Name = "commandLabel";
      this.commandLabel.Size = new System.Drawing.Size(83, 13);
      this.commandLabel.TabIndex = 5;
      this.commandLabel.Text = "Command (hex):";
      // 
      // commandTextBox
      // 
      this.commandTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.commandTextBox.Location = new System.Drawing.Point(101, 264);
      this.commandTextBox.Name = "commandTextBox";
      this.commandTextBox.Size = new System.Drawing.Size(255, 20);
      this.commandTextBox.TabIndex = 6;
      // 
      // lengthLabel
      // 
      this.lengthLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.lengthLabel.AutoSize = true;
      this.lengthLabel.Location = new System.Drawing.Point(362, 267);
      this.lengthLabel.Name = "lengthLabel";
      this.lengthLabel.Size = new System.Drawing.Size(43, 13);
      this.lengthLabel.TabIndex = 7;
      this.lengthLabel.Text = "Length:";
      // 
      // lengthUpDown
      // 
      this.lengthUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.lengthUpDown.Location = new System.Drawing.Point(411, 264);
      this.lengthUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
      this.lengthUpDown.Name = "lengthUpDown";
      this.lengthUpDown.Size = new System.Drawing.Size(57, 20);
      this.lengthUpDown.TabIndex = 8;
      // 
      // sendButton
      // 
      this.sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.sendButton.Location = new System.Drawing.Point(480, 261);
      this.sendButton.Name = "sendButton";
      this.sendButton.Size = new System.Drawing.Size(108, 25);
      this.sendButton.TabIndex = 9;
      this.sendButton.Text = "Send";
      this.sendButton.UseVisualStyleBackColor = true;
      this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
      // 
      // footerPictureBox
      // 
      this.footerPictureBox.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.footerPictureBox.Image = global::SerialDevMan.Properties.Resources.Cyvinix_rodape;
      this.footerPictureBox.Location = new System.Drawing.Point(0, 296);
      this.footerPictureBox.Name = "footerPictureBox";
      this.footerPictureBox.Size = new System.Drawing.Size(600, 40);
      this.footerPictureBox.TabIndex = 10;
      this.footerPictureBox.TabStop = false;
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(600, 336);
      this.Controls.Add(this.footerPictureBox);
      this.Controls.Add(this.sendButton);
      this.Controls.Add(this.lengthUpDown);
      this.Controls.Add(this.lengthLabel);
      this.Controls.Add(this.commandTextBox);
      this.Controls.Add(this.commandLabel);
      this.Controls.Add(this.testModeCheckBox);
      this.Controls.Add(this.testButton);
      this.Controls.Add(this.propertiesButton);
      this.Controls.Add(this.refreshButton);
      this.Controls.Add(this.devicesListBox);
      this.Name = "MainForm";
      this.Text = "SerialDevMan";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.Load += new System.EventHandler(this.MainForm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.lengthUpDown)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.footerPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ListBox devicesListBox;
    private System.Windows.Forms.Button refreshButton;
    private System.Windows.Forms.Button propertiesButton;
    private System.Windows.Forms.Button testButton;
    private System.Windows.Forms.CheckBox testModeCheckBox;
    private System.Windows.Forms.Label commandLabel;
    private System.Windows.Forms.TextBox commandTextBox;
    private System.Windows.Forms.Label lengthLabel;
    private System.Windows.Forms.NumericUpDown lengthUpDown;
    private System.Windows.Forms.Button sendButton;
    private System.Windows.Forms.PictureBox footerPictureBox;
  }
}
