using System;

namespace TemplateObjet
{
	/// <summary>
	/// Erreur d'un traitement, rapportée à l'utilisateur par son message ; l'erreur d'origine est l'exception interne.
	/// </summary>
	public class UEG_Exception : Exception
	{
		/// <summary>
		/// message reaches the user as given, without translation, unlike LException.
		/// </summary>
		public UEG_Exception(Exception innerException, int code, string message)
			: base(message, innerException)
		{
		}
	}
}
