/*
 * Delivers queued umessage rows on a background loop that runs about once a second. Every concrete
 * UMessageProcessor in the library is offered the remaining recipients, in order, and keeps those
 * it matches. Attachments are written to files in the zone's xfers folder for the processors to
 * read, then deleted. A fully delivered message is removed from the base. Any failure leaves the
 * message with state 1 and the rejection text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using LoadResources;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// Distributeur du serveur : lit les messages en file (umessage), passe chaque destinataire au premier
	/// service (UMessageProcessor) qui l'accepte, supprime ce qui est distribué et garde les rejets.
	/// </summary>
	public class UMessageHandler
	{
		/// <summary>
		/// Flags can combine: UMessageMAIL declares Individual | Attachements.
		/// </summary>
		[Flags]
		public enum Supports
		{
			/// <summary>Un appel par destinataire.</summary>
			Individual = 0x01,
			/// <summary>Distribue les pièces jointes.</summary>
			Attachements = 0x02
		}

		private readonly ReplicationDaemon _Daemon;
		private readonly List<UMessageProcessor> _Processors;
		private readonly ManualResetEvent _Arret = new ManualResetEvent(false);
		private Thread _Thread;

		/// <summary>
		/// Les services sont ceux de la bibliothèque (toutes les classes UMessageProcessor concrètes).
		/// </summary>
		public UMessageHandler(ReplicationDaemon daemon)
		{
			_Daemon = daemon;
			// The order of this list decides which processor gets a recipient that several could
			// match. The true argument allows a non-public parameterless constructor.
			_Processors = typeof(UMessageProcessor).Assembly.GetTypes()
				.Where(t => t.IsSubclassOf(typeof(UMessageProcessor)) && !t.IsAbstract)
				.Select(t => (UMessageProcessor)Activator.CreateInstance(t, true)).ToList();
		}

		public void Start()
		{
			_Arret.Reset();
			_Thread = new Thread(() =>
			{
				do
				{
					try
					{
						Traite();
					}
					catch (Exception e)
					{
						_Daemon.Logs.CreateLogOperation("UMESSAGE").Error(e);
					}
				}
				while (!_Arret.WaitOne(1000));
			}) { IsBackground = true, Name = "UMessageHandler" };
			_Thread.Start();
		}

		public void Stop()
		{
			_Arret.Set();
			if (_Thread != null)
				_Thread.Join();
		}

		/// <summary>
		/// Distribue les messages en attente.
		/// </summary>
		private void Traite()
		{
			using (ContexteReplicateur ctx = _Daemon.CreateContext(new ProgressTraitment()))
			{
				List<KeyValuePair<long, UMessage>> messages = new List<KeyValuePair<long, UMessage>>();
				// Reads only messages in state 0, so rejected ones are not taken up again.
				// Recipients and attachments are loaded separately in Distribue.
				ctx.SQLReader("SELECT * FROM umessage WHERE etat = 0 ORDER BY no_umessage", r => messages.Add(new KeyValuePair<long, UMessage>(r.DataReader.GetInt64(r.DataReader.GetOrdinal("no_umessage")), new UMessage
				{
					From = r.DataReader.GetString(r.DataReader.GetOrdinal("expediteur")),
					SenderName = r.DataReader.GetString(r.DataReader.GetOrdinal("sender_name")),
					SystemName = r.DataReader.GetString(r.DataReader.GetOrdinal("system_name")),
					Sender = r.DataReader.GetString(r.DataReader.GetOrdinal("sender")),
					Subject = r.DataReader.GetString(r.DataReader.GetOrdinal("sujet")),
					BigBody = r.DataReader.GetString(r.DataReader.GetOrdinal("corps")),
					TargetDirectory = r.DataReader.GetString(r.DataReader.GetOrdinal("dossier")),
					Priority = (MailPriority)r.DataReader.GetInt32(r.DataReader.GetOrdinal("priorite")),
				})));
				foreach (KeyValuePair<long, UMessage> message in messages)
					Distribue(ctx, message.Key, message.Value);
			}
		}

		private void Distribue(ContexteReplicateur ctx, long no, UMessage msg)
		{
			string xfers = Path.Combine(_Daemon.Config.ZonePath, "xfers");
			Directory.CreateDirectory(xfers);
			// Recipients are stored joined by newlines, and empty entries are dropped.
			ctx.SQLReader("SELECT destinataires FROM umessage WHERE no_umessage = " + no, r => msg.Recipients.AddRange(r.DataReader.GetString(0).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)));
			ctx.SQLReader("SELECT no_umessage_attachement, nom, donnees FROM umessage_attachement WHERE no_umessage = " + no + " ORDER BY no_umessage_attachement", r =>
			{
				// The bytes go to a file named umessage- followed by the attachment row number.
				// Processors read the file through DataFilename.
				UMessageAttachment attachment = new UMessageAttachment { Name = r.DataReader.GetString(1), DataFilename = "umessage-" + r.DataReader.GetInt64(0) };
				File.WriteAllBytes(Path.Combine(xfers, attachment.DataFilename), (byte[])r.DataReader.GetValue(2));
				msg.Attachements.Add(attachment);
			});

			List<UMessage.Bouncing> bouncing = new List<UMessage.Bouncing>();
			List<string> restants = new List<string>(msg.Recipients);
			using (ctx.Logs.Do("Distribution du message n°{0} «{1}» à {2}", no, msg.Subject, string.Join("; ", msg.Recipients)))
			{
				foreach (UMessageProcessor processor in _Processors)
				{
					string[] acceptes = restants.Where(processor.Match).ToArray();
					if (acceptes.Length == 0)
						continue;
					restants.RemoveAll(acceptes.Contains);
					// The recipients were already removed from restants, so no later processor
					// gets them and they are rejected.
					if (msg.Attachements.Count > 0 && !processor.Supporting.HasFlag(Supports.Attachements))
					{
						bouncing.Add(new UMessage.Bouncing(new LException("{0} ne distribue pas les pièces jointes", processor.SchemeName), acceptes));
						continue;
					}
					// With Individual, three recipients give three Process calls, and one failure
					// rejects only its own recipient. Without it, a single call handles all the
					// recipients.
					IEnumerable<string[]> envois = processor.Supporting.HasFlag(Supports.Individual) ? acceptes.Select(a => new[] { a }) : new[] { acceptes };
					foreach (string[] envoi in envois)
					{
						try
						{
							processor.Process(ctx, msg, envoi, bouncing);
						}
						catch (Exception e)
						{
							bouncing.Add(new UMessage.Bouncing(e, envoi));
						}
					}
				}
				if (restants.Count > 0)
					bouncing.Add(new UMessage.Bouncing(new LException("Aucun service ne distribue à ce destinataire"), restants.ToArray()));
			}

			// The files are deleted whether delivery succeeded or not.
			foreach (UMessageAttachment attachment in msg.Attachements)
				File.Delete(Path.Combine(xfers, attachment.DataFilename));
			// A single rejection keeps the whole message, including the recipients who were
			// served.
			if (bouncing.Count == 0)
			{
				UMessage.Execute(ctx, "DELETE FROM umessage_attachement WHERE no_umessage = @p0", no);
				UMessage.Execute(ctx, "DELETE FROM umessage WHERE no_umessage = @p0", no);
				ctx.Logs.Info(string.Format(LoadPack.Translate("Message n°{0} distribué"), no));
			}
			else
			{
				// Each line reads as the recipients joined by "; ", then " : ", then the error
				// message.
				string rejets = string.Join("\n", bouncing.Select(b => string.Join("; ", b.Recipients) + " : " + b.Error));
				UMessage.Execute(ctx, "UPDATE umessage SET etat = 1, rejets = @p0 WHERE no_umessage = @p1", rejets, no);
				ctx.Logs.Warning(LoadPack.Translate("Message n°{0} rejeté : {1}"), no, rejets);
			}
		}
	}
}
