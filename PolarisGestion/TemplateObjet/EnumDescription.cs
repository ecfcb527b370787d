using System;
using System.Reflection;

namespace TemplateObjet
{
	/// <summary>
	/// Lit les attributs posés sur les membres d'énumération.
	/// </summary>
	public static class EnumDescription
	{
		/// <summary>
		/// L'attribut du type demandé posé sur le membre, null s'il n'en porte pas.
		/// </summary>
		public static object ReturnAttribute(Type attributeType, Enum value)
		{
			// As in AttributeEnum, a value that is no named member finds no field and gives null.
			FieldInfo field = value.GetType().GetField(value.ToString());
			return field == null ? null : Attribute.GetCustomAttribute(field, attributeType);
		}

		/// <summary>
		/// Le texte du membre, lu sur son attribut [Description] (voir EnumDescriptionExtension.ReturnDescription).
		/// </summary>
		public static string ReturnDescription(Enum value)
		{
			// Delegates so both classes give the same text, flag combinations included.
			return EnumDescriptionExtension.ReturnDescription(value);
		}
	}
}
