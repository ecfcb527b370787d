// Remplaçant du composant de filtres des éditions (Filters) : il ne lit pas la base, il garde les critères
// donnés pour que le moteur de rapports (VReport) les écrive dans le document.
using System;
using System.Collections.Generic;
using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace Filters
{
	/// <summary>
	/// Les critères d'une édition sur les ventes (entvte) : période, magasins et caisses.
	/// </summary>
	public class FilterComponent
	{
		public DateTime DateDeb { get; private set; }
		public DateTime DateFin { get; private set; }
		public bool ToutesCaisses { get; private set; }
		public int CaisseDeb { get; private set; }
		public int CaisseFin { get; private set; }
		public List<string> Magasins { get; private set; }

		/// <summary>
		/// Le filtre des ventes de la période, des magasins donnés et de toutes les caisses ou de caisseDeb à
		/// caisseFin ; les connexions et les paramètres de l'utilisateur sont ceux où le vrai composant lit les ventes.
		/// </summary>
		public static FilterComponent CreateForEntvte(List<Pool> connexions, IParamsValues paramsUtilisateur, DateTime dateDeb, DateTime dateFin,
			bool toutesCaisses, int caisseDeb, int caisseFin, List<string> magasins)
		{
			return new FilterComponent
			{
				DateDeb = dateDeb,
				DateFin = dateFin,
				ToutesCaisses = toutesCaisses,
				CaisseDeb = caisseDeb,
				CaisseFin = caisseFin,
				Magasins = magasins == null ? new List<string>() : new List<string>(magasins)
			};
		}
	}
}
