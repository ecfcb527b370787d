/*
 * Delivers messages by e-mail through the SMTP server and port set in the service settings. The
 * mail processor sends one message per recipient and attaches the files that the handler wrote to
 * the xfers folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using LoadResources;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// Distribution par e-mail aux adresses, par le serveur SMTP des réglages du service.
	/// </summary>
	public class UMessageMAIL : UMessageProcessor
	{
		public override string ID => "mail";

		public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.Individual | UMessageHandler.Supports.Attachements;

		public override string SchemeName => LoadPack.Translate("Courrier électronique");

		public override bool Match(string recipient)
		{
			return recipient.Contains("@") && !recipient.Contains("://");
		}

		/// <summary>
		/// Le nom d'une adresse « Nom &lt;adresse&gt; », sinon defaut.
		/// </summary>
		public static string ExtractName(string value, string defaut)
		{
			// The '<' must not be the first character and the value must end with '>'. The name is
			// the text before it, without spaces or quotes.
			int debut = value == null ? -1 : value.IndexOf('<');
			if (debut > 0 && value.TrimEnd().EndsWith(">"))
				return value.Substring(0, debut).Trim().Trim('"');
			return defaut;
		}

		public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
		{
			var config = ctx.Daemon.Config;
			// A sender without '@', such as {{mag}}, is replaced by SmtpFrom.
			string from = msg.From != null && msg.From.Contains("@") ? msg.From : config.SmtpFrom;
			using (SmtpClient client = new SmtpClient(config.SmtpServer, config.SmtpPort))
			using (MailMessage mail = new MailMessage())
			{
				// The display name is SenderName, or SystemName when SenderName is null.
				mail.From = new MailAddress(from, msg.SenderName ?? msg.SystemName);
				foreach (string recipient in recipients)
					mail.To.Add(recipient);
				mail.Subject = msg.Subject;
				mail.Body = msg.BigBody;
				mail.Priority = msg.Priority;
				foreach (UMessageAttachment attachment in msg.Attachements)
					mail.Attachments.Add(new Attachment(new MemoryStream(File.ReadAllBytes(Path.Combine(config.ZonePath, "xfers", attachment.DataFilename))), attachment.Name));
				using (ctx.Logs.Do("Envoi de l'e-mail «{0}» à {1}", msg.Subject, string.Join(", ", recipients)))
					client.Send(mail);
			}
		}
	}
}
