using System.Windows.Forms;

namespace VegaControl
{
	/// <summary>
	/// Libellé des fenêtres du produit.
	/// </summary>
	public class VLabel : Label
	{
	}
}
