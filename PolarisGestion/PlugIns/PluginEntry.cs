namespace PlugIns
{
	/// <summary>
	/// Une entrée qu'un plug-in apporte au programme (PluginCronTache : une tâche planifiée).
	/// </summary>
	public abstract class PluginEntry
	{
	}
}
