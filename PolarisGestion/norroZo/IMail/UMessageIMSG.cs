using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Utilitaire;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace norroZo.IMail
{
    internal class UMessageIMSG : UMessageProcessor
    {
        public override string ID => "imsg";

        public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.Individual | UMessageHandler.Supports.Attachements;

        public override string SchemeName => LoadPack.Translate("Messagerie interne");

        public override bool Match(string recipient)
        {
            // Case-sensitive, while CleanRecipient strips the prefix whatever its case.
            return recipient.StartsWith("imsg://");
        }

        public string CleanRecipient(string recipient)
        {
            if (recipient.ToLower().StartsWith("imsg://"))
                recipient = recipient.Substring(7);
            return recipient;
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            StringBuilder destinataires = new StringBuilder();
            foreach (string item in recipients)
            {
                if (destinataires.Length > 0)
                    destinataires.Append("; ");
                destinataires.Append(item);
            }
            using (ctx.Logs.DoAndLog("Envoi message interne de {0} à {1}", msg.SenderName, destinataires.ToString()))
            {
                try
                {
                    var senderName = msg.SystemName;

                    // Without a system name, the user name is read from profil by the sender's
                    // profile number. If several rows came back the last would win, and with none
                    // the name stays empty.
                    if (senderName == "" || senderName == null)
                        new SQLDirectReader(ctx.SqlConnection, $"SELECT utilisateur FROM profil WHERE no_profil = '{FormatString.SqlEscape(Convert.ToString(msg.Sender))}'").OnData((reader, result) =>
                        {
                            while (result.DataReader.Read())
                                senderName = result.DataReader.GetString(0);
                        }).Execute(ctx.ProgressTraitment);

                    senderName = UMessageMAIL.ExtractName(senderName, senderName);
                    var imsg = new MetierMsg(senderName, msg.Subject);
                    if (msg.TargetDirectory != null)
                        imsg.TargetDirectory = msg.TargetDirectory;
                    foreach (var attachement in msg.Attachements)
                    {
                        // Attachment data is looked for first in the zone's xfers subfolder, then
                        // directly in the zone folder; TrimEnd avoids a doubled separator.
                        var filename = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "xfers" + Path.DirectorySeparatorChar + attachement.DataFilename;
                        if (!File.Exists(filename))
                            filename = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + attachement.DataFilename;
                        imsg.AddAttachment(MetierMsgAttachement.CreateFromFile(filename, attachement.Name));
                    }
                    imsg.MessageBody = msg.BigBody;
                    int validRecipients = 0;
                    foreach (string item in recipients)
                    {
                        string recip = this.CleanRecipient(item);
                        if (recip != "")
                        {
                            imsg.AddDestinataires(recip);
                            ++validRecipients;
                        }
                    }
                    imsg.Priority = msg.Priority;
                    if (validRecipients > 0)
                        imsg.Send(ctx);
                }
                catch (Exception er)
                {
                    // Any exception raised while building or sending bounces every recipient of
                    // this message at once, with the exception attached.
                    bouncingList.Add(new UMessage.Bouncing(er, recipients.ToArray()));
                }
            }
        }
    }
}
