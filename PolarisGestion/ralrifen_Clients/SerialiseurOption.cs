using System.Xml.Serialization;
using TemplateObjet;

namespace ralrifen_Clients
{
	/// <summary>
	/// Options d'un type de carte de fidélité (typecarte.paramobject, XML).
	/// </summary>
	public class SerialiseurOption : SerializableXml<SerialiseurOption>
	{
		/// <summary>
		/// Only a TRemise element is read into OptionCarte. Its XML element is named after the
		/// type.
		/// </summary>
		[XmlElement(typeof(TRemise))]
		public object OptionCarte;
	}

	/// <summary>
	/// Carte de remise : le pourcentage accordé par défaut, imposé ou non.
	/// </summary>
	public class TRemise
	{
		public decimal PourcentageDefaut;
		public bool ForcerPourcentageDefaut;
	}
}
