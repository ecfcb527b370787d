/*
 * Builds one msg_attachement row from a file on disk: CreateFromFile stores the given name and the
 * file's full contents, and SetNoMsg sets its message number separately.
 */
using System.IO;
using RepMetier;

namespace norroZo.IMail
{
	/// <summary>
	/// Pièce jointe d'un message de la messagerie interne (msg_attachement).
	/// </summary>
	public class MetierMsgAttachement : CMetier
	{
		private TClassTable _Attachement;

		public MetierMsgAttachement()
		{
			TransactionClient = false;
		}

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Attachement = new TClassTable(Parent, new TRefTable("msg_attachement"), ContexteCMetier);
			return new TClassTable[] { _Attachement };
		}

		public static MetierMsgAttachement CreateFromFile(string path, string name)
		{
			MetierMsgAttachement attachement = new MetierMsgAttachement();
			attachement._Attachement["nom"] = name;
			// The whole file is read into memory at once; a missing path throws before the
			// attachment is returned.
			attachement._Attachement["donnees"] = File.ReadAllBytes(path);
			return attachement;
		}

		internal void SetNoMsg(long noMsg)
		{
			_Attachement["no_msg"] = noMsg;
		}
	}
}
