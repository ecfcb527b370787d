namespace Port
{
    partial class SaisieParamUSB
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
            this.vAnnule = new VegaControl.Templates.VButtonTemplate();
            this.vOk = new VegaControl.Templates.VButtonTemplate();
            this.vGroupBox1 = new VegaControl.VGroupBox();
            this.vComboBox1 = new VegaControl.VComboBox();
            this.vLabel1 = new VegaControl.VLabel();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vAnnule
            // 
            this.vAnnule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vAnnule.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Annuler;
            this.vAnnule.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.vAnnule.IconSize = 32;
            this.vAnnule.Image = null;
            this.vAnnule.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vAnnule.ImageFromIconPack = "Annuler";
            this.vAnnule.Location = new System.Drawing.Point(347, 61);
            this.vAnnule.MultiLineLabel = true;
            this.vAnnule.Name = "vAnnule";
            this.vAnnule.Size = new System.Drawing.Size(75, 23);
            this.vAnnule.TabIndex = 2;
            this.vAnnule.Text = "&Annuler";
            this.vToolTip.SetToolTip(this.vAnnule, "Annule la modification des données et revient aux valeurs précédentes");
            this.vAnnule.UseVisualStyleBackColor = true;
            this.vAnnule.Click += new System.EventHandler(this.vAnnule_Click);
            // 
            // vOk
            // 
            this.vOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vOk.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Ok;
            this.vOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.vOk.IconSize = 32;
            this.vOk.Image = null;
            this.vOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vOk.ImageFromIconPack = "Ok";
            this.vOk.Location = new System.Drawing.Point(266, 61);
            this.vOk.MultiLineLabel = true;
            this.vOk.Name = "vOk";
            this.vOk.Size = new System.Drawing.Size(75, 23);
            this.vOk.TabIndex = 1;
            this.vOk.Text = "&Valider";
            this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
            this.vOk.UseVisualStyleBackColor = true;
            this.vOk.Click += new System.EventHandler(this.vOk_Click);
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vComboBox1);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Location = new System.Drawing.Point(12, 12);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(410, 43);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            this.vToolTip.SetToolTip(this.vGroupBox1, "");
            // 
            // vComboBox1
            // 
            this.vComboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vComboBox1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vComboBox1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vComboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.vComboBox1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vComboBox1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vComboBox1.FormattingEnabled = true;
            this.vComboBox1.Location = new System.Drawing.Point(133, 13);
            this.vComboBox1.Name = "vComboBox1";
            this.vComboBox1.Size = new System.Drawing.Size(271, 21);
            this.vComboBox1.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vComboBox1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(6, 16);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(58, 13);
            this.vLabel1.TabIndex = 0;
            this.vLabel1.Text = "&Pilote USB";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // SaisieParamUSB
            // 
            this.AcceptButton = this.vOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.vAnnule;
            this.ClientSize = new System.Drawing.Size(434, 96);
            this.Controls.Add(this.vGroupBox1);
            this.Controls.Add(this.vOk);
            this.Controls.Add(this.vAnnule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SaisieParamUSB";
            this.Text = "Paramétrage du port USB";
            this.vToolTip.SetToolTip(this, "");
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private VegaControl.Templates.VButtonTemplate vAnnule;
        private VegaControl.Templates.VButtonTemplate vOk;
        private VegaControl.VGroupBox vGroupBox1;
        private VegaControl.VComboBox vComboBox1;
        private VegaControl.VLabel vLabel1;
    }
}
