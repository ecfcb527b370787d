/*
 * Dialog that shows values by their text in a combo box, with an e-mail option. The caller fills
 * Liste, may preset Selected and Email, and subscribes to SelectionChanged. It then reads Selected
 * and Email in the handler. Combo indexes match Liste's positions because the setter adds the
 * items in list order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using VegaControl;
using VegaControl.Templates;

namespace Port
{
	/// <summary>
	/// Choix dans une liste (les imprimantes de TOptionPrinterDriver) et de l'envoi par e-mail. Valider lève
	/// SelectionChanged puis ferme ; Annuler ferme sans rien changer.
	/// </summary>
	public class SaisieParamDriver : VForm
	{
		/// <summary>
		/// Starts empty so that Selected and the combo stay consistent before Liste is set.
		/// </summary>
		private List<Tuple<string, object>> _Liste = new List<Tuple<string, object>>();

		/// <summary>
		/// Levé par Valider quand un élément est choisi : lire Selected et Email.
		/// </summary>
		public event EventHandler SelectionChanged;

		public SaisieParamDriver(string caption)
		{
			InitializeComponent();
			Text = caption;
		}

		/// <summary>
		/// Les éléments proposés : Item1 est le texte montré, Item2 la valeur.
		/// </summary>
		public List<Tuple<string, object>> Liste
		{
			get { return _Liste; }
			set
			{
				// A null list becomes an empty one, so the getter never returns null. Clearing the
				// items also drops any selection.
				_Liste = value ?? new List<Tuple<string, object>>();
				vComboBox1.Items.Clear();
				foreach (Tuple<string, object> element in _Liste)
					vComboBox1.Items.Add(element.Item1);
			}
		}

		/// <summary>
		/// L'élément choisi (null si aucun) ; à l'affectation, l'élément égal de Liste (aucun s'il n'y est pas).
		/// </summary>
		public Tuple<string, object> Selected
		{
			get { return vComboBox1.SelectedIndex >= 0 ? _Liste[vComboBox1.SelectedIndex] : null; }
			// Tuple equality compares items by value, so an equal but separate tuple is found. A
			// tuple not in the list gives -1, which clears the selection.
			set { vComboBox1.SelectedIndex = value == null ? -1 : _Liste.IndexOf(value); }
		}

		/// <summary>
		/// Envoyer par e-mail plutôt qu'imprimer quand le client le demande.
		/// </summary>
		public bool Email
		{
			get { return vEmail.Checked; }
			set { vEmail.Checked = value; }
		}

		private void vOk_Click(object sender, EventArgs e)
		{
			// With nothing chosen, or no subscriber, the form still closes but no event is raised.
			if (Selected != null && SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
			Close();
		}

		private void vAnnule_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			this.vAnnule = new VButtonTemplate();
			this.vOk = new VButtonTemplate();
			this.vGroupBox1 = new VGroupBox();
			this.vComboBox1 = new VComboBox();
			this.vEmail = new CheckBox();
			this.vGroupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// vAnnule
			// 
			this.vAnnule.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.vAnnule.ButtonTemplate = VButtonTemplateType.Annuler;
			this.vAnnule.DialogResult = DialogResult.Cancel;
			this.vAnnule.IconSize = 32;
			this.vAnnule.ImageFromIconPack = "Annuler";
			this.vAnnule.Location = new System.Drawing.Point(347, 84);
			this.vAnnule.MultiLineLabel = true;
			this.vAnnule.Name = "vAnnule";
			this.vAnnule.Size = new System.Drawing.Size(75, 23);
			this.vAnnule.TabIndex = 2;
			this.vAnnule.Text = LoadPack.Translate("&Annuler");
			this.vToolTip.SetToolTip(this.vAnnule, LoadPack.Translate("Annule la modification des données et revient aux valeurs précédentes"));
			this.vAnnule.UseVisualStyleBackColor = true;
			this.vAnnule.Click += new EventHandler(this.vAnnule_Click);
			// 
			// vOk
			// 
			this.vOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.vOk.ButtonTemplate = VButtonTemplateType.Ok;
			this.vOk.DialogResult = DialogResult.OK;
			this.vOk.IconSize = 32;
			this.vOk.ImageFromIconPack = "Ok";
			this.vOk.Location = new System.Drawing.Point(266, 84);
			this.vOk.MultiLineLabel = true;
			this.vOk.Name = "vOk";
			this.vOk.Size = new System.Drawing.Size(75, 23);
			this.vOk.TabIndex = 1;
			this.vOk.Text = LoadPack.Translate("&Valider");
			this.vToolTip.SetToolTip(this.vOk, LoadPack.Translate("Valide les modifications et ferme la fenêtre"));
			this.vOk.UseVisualStyleBackColor = true;
			this.vOk.Click += new EventHandler(this.vOk_Click);
			// 
			// vGroupBox1
			// 
			this.vGroupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.vGroupBox1.Controls.Add(this.vComboBox1);
			this.vGroupBox1.Controls.Add(this.vEmail);
			this.vGroupBox1.Location = new System.Drawing.Point(12, 12);
			this.vGroupBox1.Name = "vGroupBox1";
			this.vGroupBox1.Size = new System.Drawing.Size(410, 66);
			this.vGroupBox1.TabIndex = 0;
			this.vGroupBox1.TabStop = false;
			// 
			// vComboBox1
			// 
			this.vComboBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.vComboBox1.DrawMode = DrawMode.OwnerDrawFixed;
			this.vComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			this.vComboBox1.Location = new System.Drawing.Point(6, 13);
			this.vComboBox1.Name = "vComboBox1";
			this.vComboBox1.Size = new System.Drawing.Size(398, 21);
			this.vComboBox1.TabIndex = 0;
			// 
			// vEmail
			// 
			this.vEmail.AutoSize = true;
			this.vEmail.Location = new System.Drawing.Point(6, 41);
			this.vEmail.Name = "vEmail";
			this.vEmail.TabIndex = 1;
			this.vEmail.Text = LoadPack.Translate("Envoyer par &e-mail quand le client le demande");
			this.vEmail.UseVisualStyleBackColor = true;
			// 
			// SaisieParamDriver
			// 
			this.AcceptButton = this.vOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.vAnnule;
			this.ClientSize = new System.Drawing.Size(434, 119);
			this.Controls.Add(this.vGroupBox1);
			this.Controls.Add(this.vOk);
			this.Controls.Add(this.vAnnule);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "SaisieParamDriver";
			this.vGroupBox1.ResumeLayout(false);
			this.vGroupBox1.PerformLayout();
			this.ResumeLayout(false);
		}

		private VButtonTemplate vAnnule;
		private VButtonTemplate vOk;
		private VGroupBox vGroupBox1;
		private VComboBox vComboBox1;
		private CheckBox vEmail;
	}
}
