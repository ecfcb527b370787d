using System.Windows.Forms;

namespace VegaControl
{
	/// <summary>
	/// Cadre de regroupement des fenêtres du produit.
	/// </summary>
	public class VGroupBox : GroupBox
	{
	}
}
