using System;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Déclare un champ (PrestaShopBaseType) d'une ressource PrestaShop : l'élément XML qui le porte, et s'il est
	/// seulement lu (jamais renvoyé à PrestaShop).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class PrestaShopAttribute : Attribute
	{
		/// <summary>Nom de l'élément XML du champ dans la ressource (id_product, price…).</summary>
		public readonly string Name;

		/// <summary>Le champ est lu mais ni renvoyé ni recopié à l'enregistrement (champ que PrestaShop refuse en écriture).</summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// name must exactly match the element's local name. Charge finds the element by it, and
		/// EcritCorps writes it under this name.
		/// </summary>
		public PrestaShopAttribute(string name)
		{
			Name = name;
		}
	}
}
