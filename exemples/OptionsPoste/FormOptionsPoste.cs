/*
 * Lets the user pick a USB or a Windows-printer port object for the station, keeps it in an XML
 * file beside the program, and runs print tests with it. The constructor loads the saved object
 * through Prend, picks the combo entry, then calls ChoisitType, which swaps in and saves a fresh
 * object whenever the chosen type differs. Prend hooks a handler so edits made through Param are
 * saved and shown. Essaie builds one ReplicationDaemon lazily and opens a fresh context for each
 * test.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LoadResources;
using NetworkLayer.Comm;
using Port;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace OptionsPoste
{
	/// <summary>
	/// Le port d'impression du poste, comme la caisse le tient : l'objet d'options (TOptionUSB ou
	/// TOptionPrinterDriver), gardé dans OptionPort.xml à côté du programme, son paramétrage et ses essais.
	/// </summary>
	public class FormOptionsPoste : Form
	{
		private static readonly string[] Arguments = { "usb", "imprimante" };
		private readonly string _Fichier = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OptionPort.xml");
		private TOptionPort _Option;
		private ReplicationDaemon _Daemon;
		private readonly ComboBox _Type = new ComboBox();
		private readonly Label _Param = new Label();

		public FormOptionsPoste(string type)
		{
			Text = LoadPack.Translate("Options du poste");
			ClientSize = new Size(420, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			_Type.DropDownStyle = ComboBoxStyle.DropDownList;
			_Type.Items.AddRange(new object[] { LoadPack.Translate("USB"), LoadPack.Translate("Imprimante Windows") });
			_Type.SetBounds(12, 12, 200, 21);
			_Param.SetBounds(12, 45, 396, 20);
			Controls.Add(_Type);
			Controls.Add(_Param);
			Bouton(LoadPack.Translate("&Paramétrer…"), 12, (s, e) => _Option.Param(this));
			Bouton(LoadPack.Translate("&Ticket d'essai"), 142, (s, e) => Essaie(ctx => _Option.TestImpressionTicket(ctx)));
			Bouton(LoadPack.Translate("&Ouvrir le tiroir"), 272, (s, e) => Essaie(ctx => _Option.OpenTiroir(ctx)));

			Prend(AutoObject.Load(_Fichier) as TOptionPort);
			// Matching ignores case, so "USB" gives 0 and "imprimante" gives 1; null or an unknown
			// word gives -1, and the loaded object's type decides instead, defaulting to USB when
			// nothing loaded.
			int demande = type == null ? -1 : Array.IndexOf(Arguments, type.ToLowerInvariant());
			_Type.SelectedIndex = demande >= 0 ? demande : (_Option is TOptionPrinterDriver ? 1 : 0);
			// Subscribed only after the initial index is set, so that assignment does not trigger
			// ChoisitType; it is then called explicitly once.
			_Type.SelectedIndexChanged += (s, e) => ChoisitType();
			ChoisitType();
		}

		private void Bouton(string texte, int x, EventHandler clic)
		{
			Button bouton = new Button { Text = texte };
			bouton.SetBounds(x, 80, 125, 28);
			bouton.Click += clic;
			Controls.Add(bouton);
		}

		/// <summary>
		/// Un objet d'options neuf quand le type choisi n'est pas celui du poste.
		/// </summary>
		private void ChoisitType()
		{
			bool usb = _Type.SelectedIndex == 0;
			// A null option matches neither type, so a missing or unreadable file always yields a
			// new object that is saved at once.
			if (usb ? !(_Option is TOptionUSB) : !(_Option is TOptionPrinterDriver))
			{
				Prend(usb ? (TOptionPort)new TOptionUSB() : new TOptionPrinterDriver());
				_Option.Save(_Fichier);
			}
			_Param.Text = _Option.ParamToString();
		}

		private void Prend(TOptionPort option)
		{
			_Option = option;
			if (option != null)
				option.ApresParentReactive += (s, e) =>
				{
					_Option.Save(_Fichier);
					_Param.Text = _Option.ParamToString();
				};
		}

		/// <summary>
		/// Un travail d'impression sur un contexte de la base ; son erreur est montrée.
		/// </summary>
		private void Essaie(Action<ContexteMetier> travail)
		{
			try
			{
				// If the config or daemon throws, _Daemon stays null and the next click tries
				// again.
				if (_Daemon == null)
					_Daemon = new ReplicationDaemon(new VNWConfig
					{
						ConnectionString = ConfigurationManager.ConnectionStrings["Polaris"].ConnectionString,
						ZonePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zone"),
					});
				// The context is disposed after every test, including one that throws.
				using (ContexteMetier ctx = _Daemon.CreateContext(new ProgressTraitment()))
					travail(ctx);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
