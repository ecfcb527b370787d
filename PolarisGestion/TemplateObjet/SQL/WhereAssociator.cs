using System.Collections;
using System.Collections.Generic;

namespace TemplateObjet.SQL
{
	/// <summary>
	/// Conditions d'une requête, toutes exigées ensemble (ET) ; s'écrit en initialiseur de collection.
	/// </summary>
	public class WhereAssociator : IEnumerable<IFilter>
	{
		/// <summary>
		/// Kept in the order added.
		/// </summary>
		private readonly List<IFilter> _Filtres = new List<IFilter>();

		/// <summary>
		/// Ajoute une condition ; une condition nulle est ignorée.
		/// </summary>
		public void Add(IFilter filtre)
		{
			// A null is dropped, so an initialiser can hold entries like cond ? filtre : null.
			if (filtre != null)
				_Filtres.Add(filtre);
		}

		public IEnumerator<IFilter> GetEnumerator()
		{
			return _Filtres.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _Filtres.GetEnumerator();
		}
	}
}
