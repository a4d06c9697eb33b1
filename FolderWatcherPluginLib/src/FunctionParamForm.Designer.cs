namespace FolderWatcherPluginLib
{
    partial class FunctionParamForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ParamName = new System.Windows.Forms.Label();
            this.ParamValueTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // ParamName
            // 
            this.ParamName.AutoSize = true;
            this.ParamName.Location = new System.Drawing.Point(4, 7);
            this.ParamName.Name = "ParamName";
            this.ParamName.Size = new System.Drawing.Size(64, 13);
            this.ParamName.TabIndex = 0;
            this.ParamName.Text = "paramName";
            // 
            // ParamValueTextBox
            // 
            this.ParamValueTextBox.Location = new System.Drawing.Point(105, 4);
            this.ParamValueTextBox.Name = "ParamValueTextBox";
            this.ParamValueTextBox.Size = new System.Drawing.Size(300, 20);
            this.ParamValueTextBox.TabIndex = 1;
            // 
            // FunctionParamForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ParamValueTextBox);
            this.Controls.Add(this.ParamName);
            this.Name = "FunctionParamForm";
            this.Size = new System.Drawing.Size(408, 29);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label ParamName;
        private System.Windows.Forms.TextBox ParamValueTextBox;
    }
}
