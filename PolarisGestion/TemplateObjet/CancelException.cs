using System;

namespace TemplateObjet
{
	/// <summary>
	/// Le traitement a été annulé.
	/// </summary>
	public class CancelException : Exception
	{
		/// <summary>
		/// The message is translated through LoadPack every time one is created.
		/// </summary>
		public CancelException()
			: base(LoadResources.LoadPack.Translate("Traitement annulé"))
		{
		}
	}
}
