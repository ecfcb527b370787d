using TemplateObjet.ParamsControl;

namespace PlugIns
{
	/// <summary>
	/// Un plug-in du programme : son nom, ses entrées (tâches planifiées…) et les paramètres qu'il déclare. L'hôte des
	/// plug-ins (PluginHost) charge chaque classe concrète qui en dérive.
	/// </summary>
	public abstract class Plugin
	{
		/// <summary>
		/// Name and Entries call these on every read, so an implementation runs each time, not
		/// once.
		/// </summary>
		protected abstract string GetName();

		protected abstract PluginEntry[] GetEntries();

		/// <summary>
		/// Déclare les paramètres du plug-in et leurs catégories, avec leurs valeurs par défaut.
		/// </summary>
		public virtual void SetParamsList(ParamsSet Params)
		{
		}

		/// <summary>Le nom du plug-in.</summary>
		public string Name
		{
			get { return GetName(); }
		}

		/// <summary>Les entrées du plug-in.</summary>
		public PluginEntry[] Entries
		{
			// PluginHost reads this only after SetParamsList has run for the same plug-in.
			get { return GetEntries(); }
		}
	}
}
