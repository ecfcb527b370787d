namespace Port
{
	/// <summary>
	/// Le port physique sur lequel un éditeur (IEditPort) écrit ce qu'il imprime.
	/// </summary>
	public interface IPort
	{
		/// <summary>
		/// Envoie les octets à l'appareil.
		/// </summary>
		void Write(byte[] donnees);
	}
}
