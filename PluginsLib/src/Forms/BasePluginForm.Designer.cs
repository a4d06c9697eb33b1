namespace PluginsLib.Forms
{
    partial class BasePluginForm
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SaveParamsButton = new System.Windows.Forms.Button();
            this.TestRunButton = new System.Windows.Forms.Button();
            this.TestStopButton = new System.Windows.Forms.Button();
            this.ContainerPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // SaveParamsButton
            // 
            this.SaveParamsButton.Location = new System.Drawing.Point(13, 467);
            this.SaveParamsButton.Name = "SaveParamsButton";
            this.SaveParamsButton.Size = new System.Drawing.Size(75, 23);
            this.SaveParamsButton.TabIndex = 0;
            this.SaveParamsButton.Text = "Snimi";
            this.SaveParamsButton.UseVisualStyleBackColor = true;
            this.SaveParamsButton.Click += new System.EventHandler(this.SaveParamsButton_Click);
            // 
            // TestRunButton
            // 
            this.TestRunButton.Location = new System.Drawing.Point(103, 467);
            this.TestRunButton.Name = "TestRunButton";
            this.TestRunButton.Size = new System.Drawing.Size(75, 23);
            this.TestRunButton.TabIndex = 1;
            this.TestRunButton.Text = "Test RUN";
            this.TestRunButton.UseVisualStyleBackColor = true;
            this.TestRunButton.Click += new System.EventHandler(this.TestRunButton_Click);
            // 
            // TestStopButton
            // 
            this.TestStopButton.Location = new System.Drawing.Point(195, 467);
            this.TestStopButton.Name = "TestStopButton";
            this.TestStopButton.Size = new System.Drawing.Size(75, 23);
            this.TestStopButton.TabIndex = 2;
            this.TestStopButton.Text = "Test STOP";
            this.TestStopButton.UseVisualStyleBackColor = true;
            this.TestStopButton.Click += new System.EventHandler(this.TestStopButton_Click);
            // 
            // ContainerPanel
            // 
            this.ContainerPanel.AutoScroll = true;
            this.ContainerPanel.Location = new System.Drawing.Point(13, 14);
            this.ContainerPanel.Name = "ContainerPanel";
            this.ContainerPanel.Size = new System.Drawing.Size(589, 440);
            this.ContainerPanel.TabIndex = 3;
            // 
            // BasePluginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ContainerPanel);
            this.Controls.Add(this.TestStopButton);
            this.Controls.Add(this.TestRunButton);
            this.Controls.Add(this.SaveParamsButton);
            this.Name = "BasePluginForm";
            this.Size = new System.Drawing.Size(618, 503);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button SaveParamsButton;
        private System.Windows.Forms.Button TestRunButton;
        private System.Windows.Forms.Button TestStopButton;
        public System.Windows.Forms.Panel ContainerPanel;
    }
}
