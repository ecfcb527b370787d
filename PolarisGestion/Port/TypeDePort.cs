namespace Port
{
	/// <summary>
	/// La sorte de port d'impression d'un poste (TOptionPort.TypeDePort).
	/// </summary>
	public enum TypeDePort
	{
		/// <summary>
		/// USB is 0 and Printer is 1 by position. Inserting or reordering members changes the
		/// numbers of the later ones.
		/// </summary>
		USB,
		Printer,
	}
}
