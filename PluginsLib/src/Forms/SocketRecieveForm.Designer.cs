namespace PluginsLib.Forms
{
	partial class SocketRecieveForm
	{
		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.DestinationFolderLabel = new System.Windows.Forms.Label();
			this.DestinationFolderTextBox = new System.Windows.Forms.TextBox();
			this.IPAdressLabel = new System.Windows.Forms.Label();
			this.IPAdressTextBox = new System.Windows.Forms.TextBox();
			this.PortLabel = new System.Windows.Forms.Label();
			this.PortTextBox = new System.Windows.Forms.TextBox();
			this.ContainerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// DestinationFolderLabel
			// 
			this.DestinationFolderLabel.AutoSize = true;
			this.DestinationFolderLabel.Location = new System.Drawing.Point(4, 7);
			this.DestinationFolderLabel.Name = "DestinationFolderLabel";
			this.DestinationFolderLabel.Text = "DestinationFolder";
			// 
			// DestinationFolderTextBox
			// 
			this.DestinationFolderTextBox.Location = new System.Drawing.Point(130, 4);
			this.DestinationFolderTextBox.Name = "DestinationFolderTextBox";
			this.DestinationFolderTextBox.Size = new System.Drawing.Size(400, 20);
			this.DestinationFolderTextBox.TabIndex = 0;
			// 
			// IPAdressLabel
			// 
			this.IPAdressLabel.AutoSize = true;
			this.IPAdressLabel.Location = new System.Drawing.Point(4, 36);
			this.IPAdressLabel.Name = "IPAdressLabel";
			this.IPAdressLabel.Text = "IPAdress";
			// 
			// IPAdressTextBox
			// 
			this.IPAdressTextBox.Location = new System.Drawing.Point(130, 33);
			this.IPAdressTextBox.Name = "IPAdressTextBox";
			this.IPAdressTextBox.Size = new System.Drawing.Size(200, 20);
			this.IPAdressTextBox.TabIndex = 1;
			// 
			// PortLabel
			// 
			this.PortLabel.AutoSize = true;
			this.PortLabel.Location = new System.Drawing.Point(4, 65);
			this.PortLabel.Name = "PortLabel";
			this.PortLabel.Text = "Port";
			// 
			// PortTextBox
			// 
			this.PortTextBox.Location = new System.Drawing.Point(130, 62);
			this.PortTextBox.Name = "PortTextBox";
			this.PortTextBox.Size = new System.Drawing.Size(100, 20);
			this.PortTextBox.TabIndex = 2;
			// 
			// ContainerPanel
			// 
			this.ContainerPanel.Controls.Add(this.DestinationFolderLabel);
			this.ContainerPanel.Controls.Add(this.DestinationFolderTextBox);
			this.ContainerPanel.Controls.Add(this.IPAdressLabel);
			this.ContainerPanel.Controls.Add(this.IPAdressTextBox);
			this.ContainerPanel.Controls.Add(this.PortLabel);
			this.ContainerPanel.Controls.Add(this.PortTextBox);
			// 
			// SocketRecieveForm
			// 
			this.Name = "SocketRecieveForm";
			this.ContainerPanel.ResumeLayout(false);
			this.ContainerPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label DestinationFolderLabel;
		public System.Windows.Forms.TextBox DestinationFolderTextBox;
		private System.Windows.Forms.Label IPAdressLabel;
		public System.Windows.Forms.TextBox IPAdressTextBox;
		private System.Windows.Forms.Label PortLabel;
		public System.Windows.Forms.TextBox PortTextBox;
	}
}
