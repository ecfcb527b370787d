using System;
using System.Windows.Forms;

namespace OptionsPoste
{
	/// <summary>
	/// OptionsPoste.exe [usb|imprimante] : les options du port d'impression du poste.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new FormOptionsPoste(args.Length > 0 ? args[0] : null));
		}
	}
}
