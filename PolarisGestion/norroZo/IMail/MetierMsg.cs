using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using RepGestionBase;
using RepMetier;

namespace norroZo.IMail
{
	/// <summary>
	/// Message de la messagerie interne : une ligne de msg, une ligne de msg_destinataire par destinataire
	/// (sa boîte) et ses pièces jointes (msg_attachement).
	/// </summary>
	public class MetierMsg : CMetier
	{
		private TClassTable _Msg;
		private readonly List<string> _Destinataires = new List<string>();
		private readonly List<MetierMsgAttachement> _Attachements = new List<MetierMsgAttachement>();

		/// <summary>
		/// Fields are set after the base constructor, which must already have built _Msg through
		/// NewClass.
		/// </summary>
		public MetierMsg(string senderName, string subject)
		{
			TransactionClient = false;
			_Msg["expediteur"] = senderName;
			_Msg["sujet"] = subject;
			Priority = MailPriority.Normal;
		}

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Msg = new TClassTable(Parent, new TRefTable("msg"), ContexteCMetier);
			return new TClassTable[] { _Msg };
		}

		/// <summary>Dossier des boîtes des destinataires où le message est rangé.</summary>
		public string TargetDirectory
		{
			get { return (string)_Msg["dossier"]; }
			set { _Msg["dossier"] = value; }
		}

		public string MessageBody
		{
			get { return (string)_Msg["corps"]; }
			set { _Msg["corps"] = value; }
		}

		public MailPriority Priority
		{
			// Convert.ToInt32 accepts whichever integer type the column returns.
			get { return (MailPriority)Convert.ToInt32(_Msg["priorite"]); }
			set { _Msg["priorite"] = (int)value; }
		}

		public void AddAttachment(MetierMsgAttachement attachement)
		{
			_Attachements.Add(attachement);
		}

		public void AddDestinataires(string destinataire)
		{
			_Destinataires.Add(destinataire);
		}

		/// <summary>
		/// Dépose le message dans la boîte de chaque destinataire.
		/// </summary>
		public void Send(ContexteMetier ctx)
		{
			// The message row is saved first, so its number exists before the recipient and
			// attachment rows that refer to it. All rows share one transaction that is committed
			// only at the end, and an exception leaves it uncommitted.
			_Msg["date_envoi"] = DateTime.Now;
			using (IDbTransaction transaction = ctx.SqlConnection.BeginTransaction())
			{
				Sauvegarde(ctx);
				// no_msg is read only after Sauvegarde has stored the row.
				long no = (long)_Msg["no_msg"];
				foreach (string destinataire in _Destinataires)
					new Destinataire(no, destinataire).Sauvegarde(ctx);
				foreach (MetierMsgAttachement attachement in _Attachements)
				{
					attachement.SetNoMsg(no);
					attachement.Sauvegarde(ctx);
				}
				transaction.Commit();
			}
		}

		private class Destinataire : CMetier
		{
			private TClassTable _Destinataire;

			public Destinataire(long noMsg, string destinataire)
			{
				TransactionClient = false;
				_Destinataire["no_msg"] = noMsg;
				_Destinataire["destinataire"] = destinataire;
				// Each recipient's copy starts unread.
				_Destinataire["lu"] = 0;
			}

			protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
			{
				_Destinataire = new TClassTable(Parent, new TRefTable("msg_destinataire"), ContexteCMetier);
				return new TClassTable[] { _Destinataire };
			}
		}
	}
}
