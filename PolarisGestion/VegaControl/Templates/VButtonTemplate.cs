using System.Windows.Forms;

namespace VegaControl.Templates
{
	/// <summary>
	/// Bouton des fenêtres du produit, fait sur un modèle (Ok, Annuler…). Aucun pack d'icônes n'est livré :
	/// l'icône (ImageFromIconPack, IconSize) et le libellé sur plusieurs lignes sont retenus sans effet sur
	/// le dessin, le bouton montre son Text et son Image.
	/// </summary>
	public class VButtonTemplate : Button
	{
		/// <summary>
		/// A plain property: setting it changes neither Text nor DialogResult here.
		/// </summary>
		public VButtonTemplateType ButtonTemplate { get; set; }

		public int IconSize { get; set; }

		public string ImageFromIconPack { get; set; }

		public bool MultiLineLabel { get; set; }
	}
}
