/*
 * Opens the USB and printer-driver port dialogues through TOptionPort.Param, the way the
 * workstation options screen does. It drives them through private controls or public properties.
 * It checks that Ok copies the choice into the option and that Cancel leaves it unchanged.
 * Reopening the dialogue on the same option also checks that the saved choice comes back
 * preselected.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Port;
using Xunit;

namespace PolarisGestion.Tests
{
	/// <summary>
	/// Les dialogues de paramétrage des ports, ouverts comme l'écran des options du poste les ouvre (Param).
	/// </summary>
	[Collection("Serveur")]
	public class PortDialoguesTests
	{
		/// <summary>
		/// Reads a private instance field of the dialogue by reflection. A wrong name makes
		/// GetField return null, and the call then fails with NullReferenceException.
		/// </summary>
		private static T Champ<T>(Form dialogue, string nom)
		{
			return (T)dialogue.GetType().GetField(nom, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialogue);
		}

		private static T Ouvre<T>(TOptionPort option, Form poste) where T : Form
		{
			option.Param(poste);
			// Single fails unless Param left exactly one dialogue of type T open. The second
			// opening in each test therefore also relies on Ok or Cancel having closed the first.
			return Application.OpenForms.OfType<T>().Single();
		}

		[Fact]
		public void LeDialogueUSBListeLesPeripheriquesEtGardeLeChoix()
		{
			// Points the USB port at a fresh empty temp folder. The dialogue is expected to list
			// the files in it as devices, prefixed with "NEXT:", next to "Aucun".
			USB.Dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "polaris-usb-" + Guid.NewGuid().ToString("N"))).FullName;
			File.WriteAllBytes(Path.Combine(USB.Dossier, "EPSON_TM-T20II"), new byte[0]);
			File.WriteAllBytes(Path.Combine(USB.Dossier, "ELTRON_TLP2844"), new byte[0]);
			using (Form poste = new Form())
			{
				TOptionUSB usb = new TOptionUSB();
				SaisieParamUSB dialogue = Ouvre<SaisieParamUSB>(usb, poste);
				ComboBox pilotes = Champ<ComboBox>(dialogue, "vComboBox1");
				// The items are sorted before comparing, so the order in which the dialogue lists
				// the devices does not matter.
				Assert.Equal(new[] { "Aucun", "NEXT:ELTRON_TLP2844", "NEXT:EPSON_TM-T20II" }, pilotes.Items.Cast<string>().OrderBy(p => p));
				pilotes.SelectedItem = "NEXT:EPSON_TM-T20II";
				Champ<Button>(dialogue, "vOk").PerformClick();
				Assert.Equal("NEXT:EPSON_TM-T20II", usb.DiversUSB);
				Assert.Equal("Pilote USB NEXT:EPSON_TM-T20II", usb.ParamToString());

				dialogue = Ouvre<SaisieParamUSB>(usb, poste);
				pilotes = Champ<ComboBox>(dialogue, "vComboBox1");
				Assert.Equal("NEXT:EPSON_TM-T20II", pilotes.SelectedItem);
				pilotes.SelectedItem = "NEXT:ELTRON_TLP2844";
				Champ<Button>(dialogue, "vAnnule").PerformClick();
				Assert.Equal("NEXT:EPSON_TM-T20II", usb.DiversUSB);
			}
		}

		[Fact]
		public void LeDialogueDuPiloteListeLesImprimantesEtGardeLeChoix()
		{
			string imprimante = Environment.GetEnvironmentVariable("POLARIS_PRINTER") ?? "PDF";
			using (Form poste = new Form())
			{
				TOptionPrinterDriver pilote = new TOptionPrinterDriver();
				SaisieParamDriver dialogue = Ouvre<SaisieParamDriver>(pilote, poste);
				Assert.Contains(imprimante, dialogue.Liste.Select(i => i.Item1));
				dialogue.Selected = dialogue.Liste.First(i => i.Item1 == imprimante);
				dialogue.Email = true;
				Champ<Button>(dialogue, "vOk").PerformClick();
				Assert.Equal(imprimante, pilote.PrinterName);
				Assert.True(pilote.Email);

				dialogue = Ouvre<SaisieParamDriver>(pilote, poste);
				dialogue.Email = false;
				Champ<Button>(dialogue, "vAnnule").PerformClick();
				Assert.True(pilote.Email);
			}
		}
	}
}
