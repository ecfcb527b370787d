namespace sydaZo.IPSIO
{
	/// <summary>
	/// Requêtes d'un pusher : par numéros (ID) ou depuis une révision (REV).
	/// </summary>
	public enum IPSIOQueryType
	{
		/// <summary>
		/// REV reads rows after a revision, paged by LIMIT; ID reads the keys listed in an IN list.
		/// </summary>
		ID = 0,
		REV = 1
	}
}
