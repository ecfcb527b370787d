using System.Collections.Generic;

namespace ralrifen_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// L'édition d'une saisie par codes barres : les numéros des entêtes saisis, le type de la saisie et la présentation.
	/// </summary>
	public class OptionSaisieBarre
	{
		/// <summary>
		/// Starts empty and is never null, like OptionsEdition, so callers can add to it directly.
		/// </summary>
		public List<string> No_Entetes = new List<string>();
		public TypeSaisie TypeSaisie;
		public ParametrageEditionSaisieBarre OptionsEdition = new ParametrageEditionSaisieBarre();
	}
}
