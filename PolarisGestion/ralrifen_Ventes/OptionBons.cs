namespace ralrifen_Ventes
{
	/// <summary>
	/// L'impression d'étiquettes de bons, transmise telle quelle à l'éditeur d'étiquettes du port.
	/// </summary>
	public class OptionBons
	{
	}
}
