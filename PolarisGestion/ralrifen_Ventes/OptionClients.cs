namespace ralrifen_Ventes
{
	/// <summary>
	/// L'impression d'étiquettes de clients, transmise telle quelle à l'éditeur d'étiquettes du port.
	/// </summary>
	public class OptionClients
	{
	}
}
