namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Un paramètre déclaré : sa catégorie, sa clé (celle de params_utilisateur), son libellé, son type, sa valeur par
	/// défaut (celle qu'il a tant qu'il n'est pas enregistré), où il se règle et sa description.
	/// </summary>
	public class Param
	{
		public readonly string Categorie;
		public readonly string Cle;
		public readonly string Libelle;
		public readonly ParamType Type;
		/// <summary>
		/// Defaut is kept as given, as an object.
		/// </summary>
		public readonly object Defaut;
		public readonly ParamLocation Emplacement;
		public readonly string Description;

		public Param(string categorie, string cle, string libelle, ParamType type, object defaut, ParamLocation emplacement, string description)
		{
			Categorie = categorie;
			Cle = cle;
			Libelle = libelle;
			// Cle is the key ParamsSet indexes by. A later Param with the same Cle replaces this
			// one.
			Type = type;
			Defaut = defaut;
			Emplacement = emplacement;
			Description = description;
		}
	}
}
