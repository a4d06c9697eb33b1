namespace FolderWatcherPluginLib
{
    partial class FolderWatcherForm
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SourceFolderLabel = new System.Windows.Forms.Label();
            this.SourceFolderTextBox = new System.Windows.Forms.TextBox();
            this.FileExtensionsLabel = new System.Windows.Forms.Label();
            this.FileExtensionsTextBox = new System.Windows.Forms.TextBox();
            this.NameStartsWithFilterLabel = new System.Windows.Forms.Label();
            this.NameStartsWithFilterTextBox = new System.Windows.Forms.TextBox();
            this.NameEndsWithFilterLabel = new System.Windows.Forms.Label();
            this.NameEndsWithFilterTextBox = new System.Windows.Forms.TextBox();
            this.OnCreatedCheckBox = new System.Windows.Forms.CheckBox();
            this.OnDeletedCheckBox = new System.Windows.Forms.CheckBox();
            this.OnRenamedCheckBox = new System.Windows.Forms.CheckBox();
            this.FunctionNameLabel = new System.Windows.Forms.Label();
            this.FunctionNameComboBox = new System.Windows.Forms.ComboBox();
            this.FunctionParamsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.ContainerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // SourceFolderLabel
            // 
            this.SourceFolderLabel.AutoSize = true;
            this.SourceFolderLabel.Location = new System.Drawing.Point(4, 7);
            this.SourceFolderLabel.Name = "SourceFolderLabel";
            this.SourceFolderLabel.Text = "SourceFolder";
            // 
            // SourceFolderTextBox
            // 
            this.SourceFolderTextBox.Location = new System.Drawing.Point(130, 4);
            this.SourceFolderTextBox.Name = "SourceFolderTextBox";
            this.SourceFolderTextBox.Size = new System.Drawing.Size(400, 20);
            this.SourceFolderTextBox.TabIndex = 0;
            // 
            // FileExtensionsLabel
            // 
            this.FileExtensionsLabel.AutoSize = true;
            this.FileExtensionsLabel.Location = new System.Drawing.Point(4, 34);
            this.FileExtensionsLabel.Name = "FileExtensionsLabel";
            this.FileExtensionsLabel.Text = "FileExtensions";
            // 
            // FileExtensionsTextBox
            // 
            this.FileExtensionsTextBox.Location = new System.Drawing.Point(130, 31);
            this.FileExtensionsTextBox.Name = "FileExtensionsTextBox";
            this.FileExtensionsTextBox.Size = new System.Drawing.Size(400, 20);
            this.FileExtensionsTextBox.TabIndex = 1;
            // 
            // NameStartsWithFilterLabel
            // 
            this.NameStartsWithFilterLabel.AutoSize = true;
            this.NameStartsWithFilterLabel.Location = new System.Drawing.Point(4, 61);
            this.NameStartsWithFilterLabel.Name = "NameStartsWithFilterLabel";
            this.NameStartsWithFilterLabel.Text = "NameStartsWithFilter";
            // 
            // NameStartsWithFilterTextBox
            // 
            this.NameStartsWithFilterTextBox.Location = new System.Drawing.Point(130, 58);
            this.NameStartsWithFilterTextBox.Name = "NameStartsWithFilterTextBox";
            this.NameStartsWithFilterTextBox.Size = new System.Drawing.Size(400, 20);
            this.NameStartsWithFilterTextBox.TabIndex = 2;
            // 
            // NameEndsWithFilterLabel
            // 
            this.NameEndsWithFilterLabel.AutoSize = true;
            this.NameEndsWithFilterLabel.Location = new System.Drawing.Point(4, 88);
            this.NameEndsWithFilterLabel.Name = "NameEndsWithFilterLabel";
            this.NameEndsWithFilterLabel.Text = "NameEndsWithFilter";
            // 
            // NameEndsWithFilterTextBox
            // 
            this.NameEndsWithFilterTextBox.Location = new System.Drawing.Point(130, 85);
            this.NameEndsWithFilterTextBox.Name = "NameEndsWithFilterTextBox";
            this.NameEndsWithFilterTextBox.Size = new System.Drawing.Size(400, 20);
            this.NameEndsWithFilterTextBox.TabIndex = 3;
            // 
            // OnCreatedCheckBox
            // 
            this.OnCreatedCheckBox.AutoSize = true;
            this.OnCreatedCheckBox.Location = new System.Drawing.Point(130, 112);
            this.OnCreatedCheckBox.Name = "OnCreatedCheckBox";
            this.OnCreatedCheckBox.TabIndex = 4;
            this.OnCreatedCheckBox.Text = "OnCreated";
            // 
            // OnDeletedCheckBox
            // 
            this.OnDeletedCheckBox.AutoSize = true;
            this.OnDeletedCheckBox.Location = new System.Drawing.Point(130, 139);
            this.OnDeletedCheckBox.Name = "OnDeletedCheckBox";
            this.OnDeletedCheckBox.TabIndex = 5;
            this.OnDeletedCheckBox.Text = "OnDeleted";
            // 
            // OnRenamedCheckBox
            // 
            this.OnRenamedCheckBox.AutoSize = true;
            this.OnRenamedCheckBox.Location = new System.Drawing.Point(130, 166);
            this.OnRenamedCheckBox.Name = "OnRenamedCheckBox";
            this.OnRenamedCheckBox.TabIndex = 6;
            this.OnRenamedCheckBox.Text = "OnRenamed";
            // 
            // FunctionNameLabel
            // 
            this.FunctionNameLabel.AutoSize = true;
            this.FunctionNameLabel.Location = new System.Drawing.Point(4, 196);
            this.FunctionNameLabel.Name = "FunctionNameLabel";
            this.FunctionNameLabel.Text = "FunctionName";
            // 
            // FunctionNameComboBox
            // 
            this.FunctionNameComboBox.Location = new System.Drawing.Point(130, 193);
            this.FunctionNameComboBox.Name = "FunctionNameComboBox";
            this.FunctionNameComboBox.Size = new System.Drawing.Size(400, 20);
            this.FunctionNameComboBox.TabIndex = 7;
            this.FunctionNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FunctionNameComboBox.SelectedIndexChanged += new System.EventHandler(this.FunctionNameComboBox_SelectedIndexChanged);
            // 
            // FunctionParamsPanel
            // 
            this.FunctionParamsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.FunctionParamsPanel.Location = new System.Drawing.Point(4, 220);
            this.FunctionParamsPanel.Name = "FunctionParamsPanel";
            this.FunctionParamsPanel.Size = new System.Drawing.Size(560, 216);
            this.FunctionParamsPanel.TabIndex = 8;
            // 
            // ContainerPanel
            // 
            this.ContainerPanel.Controls.Add(this.SourceFolderLabel);
            this.ContainerPanel.Controls.Add(this.SourceFolderTextBox);
            this.ContainerPanel.Controls.Add(this.FileExtensionsLabel);
            this.ContainerPanel.Controls.Add(this.FileExtensionsTextBox);
            this.ContainerPanel.Controls.Add(this.NameStartsWithFilterLabel);
            this.ContainerPanel.Controls.Add(this.NameStartsWithFilterTextBox);
            this.ContainerPanel.Controls.Add(this.NameEndsWithFilterLabel);
            this.ContainerPanel.Controls.Add(this.NameEndsWithFilterTextBox);
            this.ContainerPanel.Controls.Add(this.OnCreatedCheckBox);
            this.ContainerPanel.Controls.Add(this.OnDeletedCheckBox);
            this.ContainerPanel.Controls.Add(this.OnRenamedCheckBox);
            this.ContainerPanel.Controls.Add(this.FunctionNameLabel);
            this.ContainerPanel.Controls.Add(this.FunctionNameComboBox);
            this.ContainerPanel.Controls.Add(this.FunctionParamsPanel);
            // 
            // FolderWatcherForm
            // 
            this.Name = "FolderWatcherForm";
            this.ContainerPanel.ResumeLayout(false);
            this.ContainerPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label SourceFolderLabel;
        public System.Windows.Forms.TextBox SourceFolderTextBox;
        private System.Windows.Forms.Label FileExtensionsLabel;
        public System.Windows.Forms.TextBox FileExtensionsTextBox;
        private System.Windows.Forms.Label NameStartsWithFilterLabel;
        public System.Windows.Forms.TextBox NameStartsWithFilterTextBox;
        private System.Windows.Forms.Label NameEndsWithFilterLabel;
        public System.Windows.Forms.TextBox NameEndsWithFilterTextBox;
        public System.Windows.Forms.CheckBox OnCreatedCheckBox;
        public System.Windows.Forms.CheckBox OnDeletedCheckBox;
        public System.Windows.Forms.CheckBox OnRenamedCheckBox;
        private System.Windows.Forms.Label FunctionNameLabel;
        public System.Windows.Forms.ComboBox FunctionNameComboBox;
        public System.Windows.Forms.FlowLayoutPanel FunctionParamsPanel;
    }
}
