namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Une catégorie de paramètres, dans l'arbre des catégories ("" comme parent : à la racine).
	/// </summary>
	public class ParamCategory
	{
		/// <summary>
		/// La disposition des paramètres de la catégorie.
		/// </summary>
		public enum Layout
		{
			/// <summary>
			/// Starts at 1, which leaves 0 for the default layout held in the int Disposition.
			/// </summary>
			MULTI_COLUMN_LAYOUT = 1
		}

		public readonly string Parent;
		public readonly string Id;
		public readonly string Libelle;
		/// <summary>La disposition (Layout) ; 0 : celle par défaut.</summary>
		public readonly int Disposition;
		/// <summary>
		/// Stays "" unless the five-argument constructor sets it.
		/// </summary>
		public readonly string Description = "";
		/// <summary>L'étiquette de la catégorie (« EditionPrivee » pour les rapports personnalisés) ; "" sans étiquette.</summary>
		public readonly string Tag = "";

		public ParamCategory(string parent, string id, string libelle)
		{
			Parent = parent;
			Id = id;
			Libelle = libelle;
		}

		public ParamCategory(string parent, string id, string libelle, string tag)
			: this(parent, id, libelle)
		{
			// Runs after the chained constructor, so Tag overrides its "" default.
			Tag = tag;
		}

		public ParamCategory(string parent, string id, int disposition, string libelle, string description)
			: this(parent, id, libelle)
		{
			Disposition = disposition;
			Description = description;
		}
	}
}
