using System;
using System.Reflection;

namespace TemplateObjet
{
	/// <summary>
	/// Lit la valeur (Tag) de l'attribut T posé sur un membre d'énumération.
	/// </summary>
	public static class AttributeEnum<T> where T : Attribute, IAttributeEnum
	{
		/// <summary>
		/// Tag de l'attribut T du membre, null si le membre ne le porte pas.
		/// </summary>
		public static object Return(Enum value)
		{
			// A value that is no named member (a flags combination, an undefined number) has no
			// field, so the result is null.
			FieldInfo field = value.GetType().GetField(value.ToString());
			T attribute = field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
			return attribute == null ? null : attribute.Tag;
		}
	}
}
