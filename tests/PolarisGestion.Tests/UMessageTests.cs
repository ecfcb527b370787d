using System;
using System.IO;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using Xunit;

namespace PolarisGestion.Tests
{
	[Collection("Serveur")]
	public class UMessageTests
	{
		/// <summary>
		/// Writes the content to a fresh temporary file and wraps it as an attachment named nom;
		/// the extension is passed separately to AddAttachment.
		/// </summary>
		private static UMessageAttachment Fichier(string nom, string contenu)
		{
			string chemin = Path.GetTempFileName();
			File.WriteAllText(chemin, contenu);
			return UMessageAttachment.CreateFromFile(chemin, nom, null, true);
		}

		/// <summary>
		/// Queued means a umessage row with this subject still at etat 0. Subjects carry a Guid, so
		/// rows from other tests never match.
		/// </summary>
		private static bool EnFile(ContexteMetier ctx, string sujet)
		{
			return ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM umessage WHERE sujet = '{sujet}' AND etat = 0", 0) > 0;
		}

		[Fact]
		public void DistribueUnMessageInterneAvecPieceJointe()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				// The sender profile whose utilisateur value is expected back as expediteur.
				long vendeur = ctx.SqlQueryScalar<long>("INSERT INTO profil (utilisateur) VALUES ('Jean Vendeur') RETURNING no_profil", 0);
				string sujet = "Inventaire " + Guid.NewGuid();
				UMessage message = new UMessage { Sender = vendeur, Subject = sujet, BigBody = "Voir le fichier joint", TargetDirectory = "Stock" };
				message.AddRecipient("imsg://alice");
				message.AddRecipient("imsg://bob");
				message.AddAttachment(Fichier("ecarts", "modele;ecart\nM1;-2"), ".csv", UMessageAttachmentZipMethod.None, null);
				message.Send(ctx, "{{mag}}");

				Base.DemarreServeur();
				Assert.True(Base.Attend(() => !EnFile(ctx, sujet)));
				foreach (string utilisateur in new[] { "alice", "bob" })
				{
					string lu = null;
					// Joins message, recipient and attachment rows for one user, then decodes the
					// stored bytes as UTF-8 to compare them with the written text.
					ctx.SQLReader($"SELECT m.expediteur, m.dossier, a.nom, a.donnees FROM msg m JOIN msg_destinataire d ON d.no_msg = m.no_msg "
						+ $"JOIN msg_attachement a ON a.no_msg = m.no_msg WHERE d.destinataire = '{utilisateur}' AND m.sujet = '{sujet}'",
						r => lu = string.Join("|", r.DataReader.GetString(0), r.DataReader.GetString(1), r.DataReader.GetString(2), System.Text.Encoding.UTF8.GetString((byte[])r.DataReader.GetValue(3))));
					// The attachment name is the name plus the extension: ecarts + .csv.
					Assert.Equal("Jean Vendeur|Stock|ecarts.csv|modele;ecart\nM1;-2", lu);
				}
				// A delivered message leaves no umessage row behind.
				Assert.Equal(0, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM umessage WHERE sujet = '{sujet}'", -1));
			}
		}

		[Fact]
		public void EnvoieUnEmailAvecUnPdf()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string sujet = "Votre ticket " + Guid.NewGuid();
				UMessage message = new UMessage { Subject = sujet, BigBody = "Merci de votre visite" };
				message.AddRecipient("client@example.test");
				message.AddAttachment(Fichier(sujet, "%PDF-1.4\n%%EOF\n"), ".pdf", UMessageAttachmentZipMethod.None, null);
				message.Send(ctx, "{{mag}}");

				Base.DemarreServeur();
				// Delivered mail lands in the new subfolder of the maildir. The lambda rescans it
				// on each call and returns the first file that mentions the unique subject.
				string recus = Path.Combine(Environment.GetEnvironmentVariable("POLARIS_MAILDIR"), "new");
				Func<string> courrier = () => Directory.Exists(recus) ? Directory.GetFiles(recus).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(sujet)) : null;
				Assert.True(Base.Attend(() => courrier() != null));
				Assert.Contains("To: client@example.test", courrier());
				Assert.Contains("From: polaris@localhost", courrier());
				Assert.Contains(".pdf", courrier());
				// The attachment body must be the Base64 of the exact PDF bytes.
				Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n")), courrier());
			}
		}

		[Fact]
		public void GardeEnRejetCeQuiNeSeDistribuePas()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string sujet = "Relance " + Guid.NewGuid();
				UMessage message = new UMessage { Subject = sujet, BigBody = "..." };
				// One scheme that no service handles and one malformed mail address.
				message.AddRecipient("fax://0102030405");
				message.AddRecipient("adresse@invalide@");
				message.Send(ctx, "{{mag}}");

				Base.DemarreServeur();
				Assert.True(Base.Attend(() => !EnFile(ctx, sujet)));
				// The row stays at etat 1, with one reason for each rejected recipient.
				string rejets = ctx.SqlQueryScalar<string>($"SELECT rejets FROM umessage WHERE sujet = '{sujet}' AND etat = 1", null);
				Assert.Contains("fax://0102030405 : Aucun service ne distribue à ce destinataire", rejets);
				Assert.Contains("adresse@invalide@ : ", rejets);
			}
		}
	}
}
