namespace RenleVan.Base
{
    partial class FrmException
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmException));
            this.lblMessage = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.btnEnviaMail = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AccessibleDescription = null;
            this.lblMessage.AccessibleName = null;
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Font = null;
            this.lblMessage.Name = "lblMessage";
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Font = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btnEnviaMail
            // 
            this.btnEnviaMail.AccessibleDescription = null;
            this.btnEnviaMail.AccessibleName = null;
            resources.ApplyResources(this.btnEnviaMail, "btnEnviaMail");
            this.btnEnviaMail.BackgroundImage = null;
            this.btnEnviaMail.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnEnviaMail.Font = null;
            this.btnEnviaMail.Name = "btnEnviaMail";
            this.btnEnviaMail.UseVisualStyleBackColor = true;
            this.btnEnviaMail.Click += new System.EventHandler(this.btnEnviaMail_Click);
            // 
            // FrmException
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.btnEnviaMail);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lblMessage);
            this.Font = null;
            this.Name = "FrmException";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnEnviaMail;
    }
}
