namespace TemplateObjet
{
	/// <summary>
	/// Attribut porté par un membre d'énumération et qui porte une valeur (Tag).
	/// </summary>
	public interface IAttributeEnum
	{
		/// <summary>
		/// Returned as object. AttributeEnum&lt;T&gt;.Return passes it back unchanged.
		/// </summary>
		object Tag { get; }
	}
}
