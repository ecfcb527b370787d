namespace Port
{
	/// <summary>
	/// Le type de port pour le choix de ses éditeurs : (int)TypePortParam est l'indice de ParamPort.OptionPort.Assembly.
	/// </summary>
	public enum TypePortParam
	{
		/// <summary>
		/// Values are explicit because each one indexes ParamPort.OptionPort.Assembly. A new member
		/// would take the next index, 2.
		/// </summary>
		Usb = 0,
		Printer = 1,
	}
}
