using System;
using ralrifen_Ventes;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace ralrifen_Clients
{
	/// <summary>
	/// Carte de fidélité d'un client (carte) : son type (typecarte), sa date d'émission, sa remise (p_rem).
	/// </summary>
	public class MetierCarteClient : MetierObjetSynchro
	{
		private TClassTable _Carte;
		private readonly MetierClient _Client;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Carte = NouvelleLigne(Parent, "carte");
			return new TClassTable[] { _Carte };
		}

		/// <summary>
		/// Nouvelle carte du client, qui reçoit son numéro de client à l'enregistrement (le client peut être enregistré
		/// juste avant) ; sans client (null), le client de la carte est donné par SetCarteClientNoMembre.
		/// </summary>
		public MetierCarteClient(MetierClient client)
		{
			_Client = client;
		}

		public void SetCarteClientDateEmit(DateTime date)
		{
			_Carte["date_emit"] = date.Date;
		}

		/// <summary>
		/// Le type de la carte ; la carte prend la remise par défaut du type (typecarte.paramobject, carte de remise).
		/// </summary>
		public void SetCarteClientNoTypeCarte(ContexteMetier ctx, long noTypeCarte)
		{
			bool trouve = false;
			string options = null;
			ctx.SQLReader("SELECT paramobject FROM typecarte WHERE no_typecarte = " + noTypeCarte, r =>
			{
				trouve = true;
				options = r.DataReader.GetString(0);
			});
			if (!trouve)
				throw new LException("Le type de carte de fidélité {0} est introuvable", noTypeCarte);
			_Carte["no_typecarte"] = noTypeCarte;

			SerialiseurOption option = SerialiseurOption.LoadFromXML(options);
			TRemise remise = option == null ? null : option.OptionCarte as TRemise;
			if (remise != null)
				_Carte["p_rem"] = remise.PourcentageDefaut;
		}

		public void SetCarteClientNoMembre(long? noMembre)
		{
			_Carte["no_membre"] = noMembre;
		}

		/// <summary>
		/// Enregistre la carte ; celle d'un client (constructeur) prend d'abord son numéro de client.
		/// </summary>
		public override void Sauvegarde(ContexteMetier ctx, bool controle)
		{
			if (_Client != null && _Carte["no_membre"] == null)
			{
				long? noMembre = _Client.GetMembreNoMembre();
				if (noMembre == null)
					throw new LException("Le client de la carte de fidélité doit être enregistré avant elle");
				_Carte["no_membre"] = noMembre.Value;
			}
			base.Sauvegarde(ctx, controle);
		}
	}
}
