namespace ACheckerClient
{
    partial class FormView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.labelManagerIp = new System.Windows.Forms.Label();
            this.textBoxManagerIp = new System.Windows.Forms.TextBox();
            this.labelMacAddress = new System.Windows.Forms.Label();
            this.comboBoxMacAddress = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelManagerIp
            // 
            this.labelManagerIp.AutoSize = true;
            this.labelManagerIp.Location = new System.Drawing.Point(12, 15);
            this.labelManagerIp.Name = "labelManagerIp";
            this.labelManagerIp.Text = "マネージャーのアドレス";
            // 
            // textBoxManagerIp
            // 
            this.textBoxManagerIp.Location = new System.Drawing.Point(160, 12);
            this.textBoxManagerIp.Name = "textBoxManagerIp";
            this.textBoxManagerIp.Size = new System.Drawing.Size(200, 19);
            // 
            // labelMacAddress
            // 
            this.labelMacAddress.AutoSize = true;
            this.labelMacAddress.Location = new System.Drawing.Point(12, 45);
            this.labelMacAddress.Name = "labelMacAddress";
            this.labelMacAddress.Text = "MACアドレス";
            // 
            // comboBoxMacAddress
            // 
            this.comboBoxMacAddress.Location = new System.Drawing.Point(160, 42);
            this.comboBoxMacAddress.Name = "comboBoxMacAddress";
            this.comboBoxMacAddress.Size = new System.Drawing.Size(200, 20);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(285, 75);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.Text = "保存";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // FormView
            // 
            this.ClientSize = new System.Drawing.Size(374, 111);
            this.Controls.Add(this.labelManagerIp);
            this.Controls.Add(this.textBoxManagerIp);
            this.Controls.Add(this.labelMacAddress);
            this.Controls.Add(this.comboBoxMacAddress);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FormView";
            this.Text = "接続先の設定";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Label labelManagerIp;
        private System.Windows.Forms.TextBox textBoxManagerIp;
        private System.Windows.Forms.Label labelMacAddress;
        private System.Windows.Forms.ComboBox comboBoxMacAddress;
        private System.Windows.Forms.Button buttonSave;
    }
}
