using System.Collections.Generic;

namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Les paramètres déclarés (par les plug-ins) et leurs catégories ; une catégorie ou un paramètre déclaré de nouveau
	/// remplace le précédent de même identifiant ou de même clé.
	/// </summary>
	public class ParamsSet
	{
		private readonly Dictionary<string, ParamCategory> _Categories = new Dictionary<string, ParamCategory>();
		private readonly Dictionary<string, Param> _Params = new Dictionary<string, Param>();

		public void AddCategory(ParamCategory categorie)
		{
			// Indexer assignment replaces a previous category with the same Id, where Add would
			// throw. A null Id throws.
			_Categories[categorie.Id] = categorie;
		}

		public void AddParam(Param param)
		{
			_Params[param.Cle] = param;
		}

		/// <summary>
		/// Le paramètre déclaré sous cette clé ; null s'il n'y en a pas.
		/// </summary>
		public Param GetParam(string cle)
		{
			Param param;
			// A null key throws in TryGetValue rather than returning null.
			return _Params.TryGetValue(cle, out param) ? param : null;
		}
	}
}
