namespace RepGestionBase
{
	/// <summary>
	/// Les paramètres que lit un traitement, là où ils sont enregistrés : ceux des pays sont dans leur ligne (pays).
	/// </summary>
	public class ParamsUtilisateur
	{
		private readonly ContexteMetier _Contexte;

		internal ParamsUtilisateur(ContexteMetier contexte)
		{
			_Contexte = contexte;
		}

		/// <summary>
		/// Formats des numéros de portable du pays (pays.format_tel_mobile) ; "" quand le pays n'en a pas.
		/// </summary>
		public string GetFormatTelMobile(long noPays)
		{
			return _Contexte.SqlQueryScalar("SELECT format_tel_mobile FROM pays WHERE no_pays = " + noPays, "");
		}
	}
}
