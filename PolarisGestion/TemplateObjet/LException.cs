using System;

namespace TemplateObjet
{
	/// <summary>
	/// Exception dont le message est un format traduit et ses arguments.
	/// </summary>
	public class LException : Exception
	{
		/// <summary>
		/// The format is translated before string.Format, so the translation must keep the same {n}
		/// placeholders. An index with no argument throws FormatException.
		/// </summary>
		public LException(string format, params object[] args)
			: base(string.Format(LoadResources.LoadPack.Translate(format), args))
		{
		}

		public LException(Exception innerException, string format, params object[] args)
			: base(string.Format(LoadResources.LoadPack.Translate(format), args), innerException)
		{
		}
	}
}
