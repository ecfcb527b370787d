using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
	/// <summary>
	/// Liste déroulante dont les lignes alternent deux couleurs (fond et texte) quand elle est dessinée par
	/// le programme (DrawMode OwnerDrawFixed ou OwnerDrawVariable).
	/// </summary>
	public class VComboBox : ComboBox
	{
		/// <summary>Fond et texte des lignes paires (la première ligne est la ligne 0).</summary>
		public Color BackColor_ligne1 { get; set; } = Color.FromArgb(220, 232, 255);
		public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
		/// <summary>Fond et texte des lignes impaires.</summary>
		public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
		public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// Index is -1 when there is no item to draw, for example an empty list. Nothing is
			// painted then, but base still raises DrawItem.
			if (e.Index >= 0)
			{
				bool selectionnee = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
				// A selected line always uses the system highlight colours, whatever its parity.
				Color fond = selectionnee ? SystemColors.Highlight : (e.Index % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2);
				Color texte = selectionnee ? SystemColors.HighlightText : (e.Index % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2);
				using (SolidBrush pinceau = new SolidBrush(fond))
					e.Graphics.FillRectangle(pinceau, e.Bounds);
				// GetItemText applies DisplayMember and formatting. With no font in the event, the
				// control's own Font is used.
				TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font ?? Font, e.Bounds, texte, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
					e.DrawFocusRectangle();
			}
			// Called after painting, so DrawItem handlers draw on top of the line.
			base.OnDrawItem(e);
		}
	}
}
