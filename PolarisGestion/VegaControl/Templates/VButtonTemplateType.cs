namespace VegaControl.Templates
{
	/// <summary>
	/// Modèle d'un bouton des fenêtres du produit.
	/// </summary>
	public enum VButtonTemplateType
	{
		/// <summary>
		/// First member, value 0, so a new button's ButtonTemplate is Annuler.
		/// </summary>
		Annuler,
		Ok,
	}
}
