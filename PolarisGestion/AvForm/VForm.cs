using System;
using System.Windows.Forms;

namespace AvForm
{
	/// <summary>
	/// Fenêtre de base du produit : une bulle d'aide partagée par ses contrôles, et l'affichage en fenêtre
	/// possédée qui prévient, une fois fermée, que sa fenêtre propriétaire a repris la main.
	/// </summary>
	public class VForm : Form
	{
		/// <summary>
		/// Bulle d'aide des contrôles de la fenêtre (SetToolTip dans InitializeComponent).
		/// </summary>
		protected ToolTip vToolTip;

		/// <summary>
		/// Levé quand la fenêtre affichée par ShowOwned est fermée et que sa propriétaire est de nouveau active.
		/// </summary>
		public event EventHandler ApresParentReactive;

		/// <summary>
		/// The tooltip is created here so every derived form can call SetToolTip on it, and Dispose
		/// releases it.
		/// </summary>
		public VForm()
		{
			vToolTip = new ToolTip();
		}

		/// <summary>
		/// Affiche la fenêtre sans bloquer, possédée par Parent (au-dessus d'elle) ; ApresParentReactive est levé
		/// quand elle est fermée et que Parent a repris la main.
		/// </summary>
		public void ShowOwned(Form Parent)
		{
			// Subscribed at each call and removed in the handler, so one display raises
			// ApresParentReactive once; two calls before closing subscribe twice.
			FormClosed += VForm_FormClosed;
			if (Parent == null)
				Show();
			else
				Show(Parent);
		}

		private void VForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			FormClosed -= VForm_FormClosed;
			Form parent = Owner;
			// With no live owner there is nothing to reactivate, so the event is raised at once.
			if (parent == null || parent.IsDisposed || !parent.IsHandleCreated)
			{
				OnApresParentReactive();
				return;
			}
			// La propriétaire reprend la main ; l'événement part après les messages de la fermeture.
			parent.Activate();
			parent.BeginInvoke(new MethodInvoker(OnApresParentReactive));
		}

		private void OnApresParentReactive()
		{
			if (ApresParentReactive != null)
				ApresParentReactive(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			// Set to null after disposal, so a second Dispose does not dispose the tooltip again.
			if (disposing && vToolTip != null)
			{
				vToolTip.Dispose();
				vToolTip = null;
			}
			base.Dispose(disposing);
		}
	}
}
