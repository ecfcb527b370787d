using System.Text;

namespace TemplateObjet.SQL
{
	/// <summary>
	/// Condition d'une requête de liste : elle complète l'adresse de la requête par ses propres paramètres.
	/// </summary>
	public interface IFilter
	{
		/// <summary>
		/// Ajoute à l'adresse (qui porte déjà des paramètres) ceux de la condition, chacun précédé de « &amp; ».
		/// </summary>
		void CompleteQuery(StringBuilder url);
	}
}
