using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TemplateObjet
{
	/// <summary>
	/// Le texte d'une valeur d'énumération, lu sur son attribut [Description].
	/// </summary>
	public static class EnumDescriptionExtension
	{
		/// <summary>
		/// La description du membre (son nom s'il n'en a pas) ; pour une combinaison d'indicateurs ([Flags]) qui n'est
		/// pas un membre, les descriptions des indicateurs qu'elle contient, séparées par des virgules.
		/// </summary>
		public static string ReturnDescription(this Enum value)
		{
			Type type = value.GetType();
			// An undefined value of a non-flags enum goes to DescriptionMembre and comes back as
			// its number via ToString.
			if (Enum.IsDefined(type, value) || !type.IsDefined(typeof(FlagsAttribute), false))
				return DescriptionMembre(value);

			ulong bits = Convert.ToUInt64(value);
			List<string> descriptions = new List<string>();
			foreach (Enum membre in Enum.GetValues(type))
			{
				ulong bit = Convert.ToUInt64(membre);
				// Only single-bit members count, so zero and composite members are skipped.
				// Example: Read=1, Write=2, value 3 gives "Read, Write".
				if (bit != 0 && (bit & (bit - 1)) == 0 && (bits & bit) == bit)
					descriptions.Add(DescriptionMembre(membre));
			}
			// When no named bit matches, the raw ToString is returned.
			return descriptions.Count > 0 ? string.Join(", ", descriptions) : value.ToString();
		}

		private static string DescriptionMembre(Enum value)
		{
			DescriptionAttribute description = EnumDescription.ReturnAttribute(typeof(DescriptionAttribute), value) as DescriptionAttribute;
			return description != null ? description.Description : value.ToString();
		}
	}
}
