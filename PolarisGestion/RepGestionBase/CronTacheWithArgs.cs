using TemplateObjet;

namespace RepGestionBase
{
	/// <summary>
	/// Tâche planifiée dont les arguments sont un objet T enregistré en XML.
	/// </summary>
	public abstract class CronTacheWithArgs<T> : CronTache where T : SerializableXml<T>, new()
	{
		protected T _Configuration = new T();

		public override void SetArgs(string xml)
		{
			// A missing or empty XML gives default arguments. An exception raised while loading is
			// kept by the planner as "the task cannot be created".
			_Configuration = string.IsNullOrEmpty(xml) ? new T() : SerializableXml<T>.LoadFromXMLWithError(xml);
		}
	}
}
