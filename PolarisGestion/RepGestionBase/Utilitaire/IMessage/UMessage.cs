using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// Message à distribuer par le serveur à ses destinataires (imsg://utilisateur, adresse e-mail...).
	/// Send le met en file dans la base (umessage) ; le UMessageHandler du serveur le distribue.
	/// </summary>
	public class UMessage
	{
		public string From;
		public string SenderName;
		public string SystemName;
		public object Sender;
		public string Subject;
		public string TargetDirectory;
		public string BigBody;
		public MailPriority Priority = MailPriority.Normal;
		public readonly List<string> Recipients = new List<string>();
		public readonly List<UMessageAttachment> Attachements = new List<UMessageAttachment>();

		public void AddRecipient(string recipient)
		{
			Recipients.Add(recipient);
		}

		/// <summary>
		/// Joint la pièce, son nom complété de l'extension.
		/// </summary>
		public void AddAttachment(UMessageAttachment attachment, string extension, UMessageAttachmentZipMethod zipMethod, string zipPassword)
		{
			// The caller's attachment is renamed only when its name does not already end with the
			// extension, ignoring case. With ".pdf", "report" becomes "report.pdf" and
			// "report.PDF" stays as it is.
			if (extension != null && !attachment.Name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				attachment.Name += extension;
			Attachements.Add(attachment);
		}

		/// <summary>
		/// Met le message en file pour le serveur, de la part de from (une adresse, ou {{mag}} pour l'expéditeur du serveur).
		/// </summary>
		public void Send(ContexteMetier ctx, string from)
		{
			From = from;
			// The message and its attachment rows are written together or not at all.
			using (IDbTransaction transaction = ctx.SqlConnection.BeginTransaction())
			{
				long no = Convert.ToInt64(Execute(ctx, "INSERT INTO umessage (expediteur, sender_name, system_name, sender, sujet, corps, dossier, priorite, destinataires) "
					+ "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) RETURNING no_umessage",
					From, SenderName, SystemName, Sender == null ? null : Convert.ToString(Sender), Subject, BigBody, TargetDirectory, (int)Priority, string.Join("\n", Recipients)));
				foreach (UMessageAttachment attachment in Attachements)
					Execute(ctx, "INSERT INTO umessage_attachement (no_umessage, nom, donnees) VALUES (@p0, @p1, @p2)", no, attachment.Name, attachment.Data);
				transaction.Commit();
			}
		}

		internal static object Execute(ContexteMetier ctx, string sql, params object[] valeurs)
		{
			using (IDbCommand command = ctx.SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i < valeurs.Length; i++)
				{
					IDbDataParameter parametre = command.CreateParameter();
					parametre.ParameterName = "p" + i;
					// Null becomes DBNull so it is sent as SQL NULL. Parameters are named p0, p1…
					// in argument order, to match @p0, @p1… in the SQL.
					parametre.Value = valeurs[i] ?? DBNull.Value;
					command.Parameters.Add(parametre);
				}
				return command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Échec de distribution d'un message à des destinataires.
		/// </summary>
		public class Bouncing
		{
			public readonly string Error;
			public readonly string[] Recipients;

			public Bouncing(Exception error, string[] recipients)
			{
				Error = error.Message;
				Recipients = recipients;
			}
		}
	}
}
