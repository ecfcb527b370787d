using System.Collections.Generic;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// Service de distribution d'un type de destinataire ; le UMessageHandler lui passe ceux qu'il accepte (Match).
	/// </summary>
	public abstract class UMessageProcessor
	{
		public abstract string ID { get; }

		public abstract UMessageHandler.Supports Supporting { get; }

		public abstract string SchemeName { get; }

		/// <summary>
		/// True claims the recipient for this processor. The handler asks processors in its list
		/// order.
		/// </summary>
		public abstract bool Match(string recipient);

		/// <summary>
		/// Distribue le message aux destinataires ; un échec s'ajoute à bouncingList.
		/// </summary>
		public abstract void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList);
	}
}
