using System;

namespace TemplateObjet
{
	/// <summary>
	/// Nom de la ressource icône d'un membre d'énumération.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class IconAttribute : Attribute
	{
		/// <summary>
		/// Limited to fields, so it is read from enum members. The name is stored as given.
		/// </summary>
		public readonly string IconName;

		public IconAttribute(string iconName)
		{
			IconName = iconName;
		}
	}
}
