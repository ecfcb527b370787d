using System;

namespace TemplateObjet
{
	/// <summary>
	/// Décrit une famille d'étiquettes : colonne clé, nom, tables lues et variantes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EtiquetteTypeAttribute : Attribute
	{
		public readonly string Cle;
		public readonly string Nom;
		public readonly string[] Tables;
		public readonly string[] Variantes;

		/// <summary>
		/// Allowed on fields only, which means enum members here. The arrays are kept as passed.
		/// </summary>
		public EtiquetteTypeAttribute(string cle, string nom, string[] tables, string[] variantes)
		{
			Cle = cle;
			Nom = nom;
			Tables = tables;
			Variantes = variantes;
		}
	}
}
