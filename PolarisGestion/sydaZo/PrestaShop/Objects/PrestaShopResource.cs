using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using sydaZo.PrestaShop.Types;
using TemplateObjet;
using TemplateObjet.SQL;

namespace sydaZo.PrestaShop.Objects
{
	/// <summary>
	/// Ressource du web service PrestaShop (categories, products…), lue et écrite par le web service du pont :
	/// GET {URL}{ressource}/{id}, GET {URL}{ressource}?display=full&amp;filter[…], PUT, POST, DELETE, corps
	/// &lt;prestashop&gt;&lt;{élément}&gt;…&lt;/{élément}&gt;&lt;/prestashop&gt;.
	/// Les champs sont les champs PrestaShopBaseType de la classe dérivée marqués PrestaShopAttribute ; leur
	/// valeur par défaut est celle d'une ressource neuve (la classe dérivée doit avoir un constructeur
	/// (PrestaShopWebService)).
	/// À l'enregistrement d'une ressource lue, les éléments qu'elle ne déclare pas et ses champs non modifiés sont
	/// renvoyés tels que lus : PrestaShop remet à vide un champ absent d'un PUT.
	/// </summary>
	public abstract class PrestaShopResource
	{
		/// <summary>
		/// Declared on the root of every body sent. Xlink attributes are removed from recopied
		/// elements.
		/// </summary>
		private const string EspaceXlink = "http://www.w3.org/1999/xlink";

		/// <summary>
		/// Un champ déclaré d'une classe de ressource.
		/// </summary>
		private class Champ
		{
			public FieldInfo Field;
			public PrestaShopAttribute Attribut;

			public PrestaShopBaseType Valeur(PrestaShopResource ressource)
			{
				return (PrestaShopBaseType)Field.GetValue(ressource);
			}
		}

		/// <summary>
		/// Field lists are built once per type by reflection. GetOrAdd may run the factory twice
		/// when calls race, which only builds the same array again.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, Champ[]> _ChampsParType = new ConcurrentDictionary<Type, Champ[]>();

		protected readonly PrestaShopWebService _WebService;
		private readonly string _Ressource;
		private readonly string _Element;
		/// <summary>
		/// null means a creation: Store then POSTs.
		/// </summary>
		private string _ID;
		/// <summary>L'élément lu de PrestaShop (null pour une ressource neuve ou repartie de zéro).</summary>
		private XmlElement _Origine;

		/// <summary>
		/// Ressource du web service : ressource est son nom au pluriel dans l'adresse (products), element le nom de
		/// l'élément d'une ressource (product).
		/// </summary>
		protected PrestaShopResource(PrestaShopWebService webService, string ressource, string element)
		{
			_WebService = webService;
			_Ressource = ressource;
			_Element = element;
		}

		/// <summary>Identifiant PrestaShop de la ressource ; null tant qu'elle n'existe pas sur PrestaShop.</summary>
		public string ID
		{
			get { return _ID; }
		}

		/// <summary>
		/// Lit la ressource de cet identifiant ; faux si PrestaShop ne la connaît pas.
		/// </summary>
		public bool Load(string id)
		{
			// A null or empty id returns false without any request.
			if (string.IsNullOrEmpty(id))
				return false;
			try
			{
				// The id is escaped so characters like "/" or "?" stay inside the path segment.
				_WebService.ReadURL(_Ressource + "/" + Uri.EscapeDataString(id), delegate (XmlReader lecteur)
				{
					if (lecteur.NodeType != XmlNodeType.Element || lecteur.LocalName != _Element)
						throw new PrestaShopReponseNonAttendue(string.Format("Réponse prestashop erronée : noeud '{0}' attendu, '{1}' trouvé", _Element, lecteur.LocalName), _WebService.GetWebClient(), null);
					Charge((XmlElement)new XmlDocument().ReadNode(lecteur));
				});
				return true;
			}
			catch (PrestaShopException e) when (e.StatusCode == HttpStatusCode.NotFound)
			{
				return false;
			}
		}

		/// <summary>
		/// Lit une à une les ressources qui répondent aux conditions (toutes si aucune), dans l'ordre demandé
		/// (champ_ASC, champ_DESC), et appelle callback quand cet objet porte chacune d'elles.
		/// </summary>
		public void ForEach(Action callback, IEnumerable<IFilter> filters = null, string sort = null)
		{
			StringBuilder url = new StringBuilder(_Ressource);
			url.Append("?display=full");
			if (filters != null)
				foreach (IFilter filtre in filters)
					filtre.CompleteQuery(url);
			// For example, sort "id_ASC" becomes "&sort=[id_ASC]". Each filter appends its own
			// part.
			if (sort != null && sort != "")
				url.Append("&sort=[").Append(sort).Append("]");

			_WebService.ReadURL(url.ToString(), delegate (XmlReader lecteur)
			{
				// Le lecteur est sur l'élément de la liste (<products>), les ressources sont ses enfants.
				if (lecteur.NodeType != XmlNodeType.Element || lecteur.IsEmptyElement)
					return;
				// The loop ends when the reader climbs back to the list's depth or hits EOF.
				int profondeur = lecteur.Depth;
				XmlDocument document = new XmlDocument();
				lecteur.Read();
				while (!lecteur.EOF && lecteur.Depth > profondeur)
				{
					// ReadNode already moves the reader past the element, so no Read follows it.
					// Other elements are skipped along with their subtree.
					if (lecteur.NodeType == XmlNodeType.Element && lecteur.LocalName == _Element)
					{
						// The same object holds each resource in turn. callback must use it before
						// returning, because the next Charge overwrites it.
						Charge((XmlElement)document.ReadNode(lecteur));
						callback();
					}
					else if (lecteur.NodeType == XmlNodeType.Element)
						lecteur.Skip();
					else
						lecteur.Read();
				}
			});
		}

		/// <summary>
		/// ForEach sur une seule condition.
		/// </summary>
		public void ForEach(Action callback, IFilter filter)
		{
			ForEach(callback, filter == null ? null : new IFilter[] { filter });
		}

		/// <summary>
		/// Enregistre la ressource sur PrestaShop : PUT si elle a un identifiant, sinon POST (création) ; l'objet
		/// porte ensuite la ressource telle que PrestaShop l'a enregistrée (avec son identifiant).
		/// </summary>
		public void Store()
		{
			bool creation = string.IsNullOrEmpty(_ID);
			byte[] corps = EcritCorps(creation);
			XmlElement enregistre = Envoie(creation ? "POST" : "PUT", creation ? _Ressource : _Ressource + "/" + Uri.EscapeDataString(_ID), corps);
			// With an empty response, the object is not reloaded. After a POST it then still has
			// no ID.
			if (enregistre != null)
				Charge(enregistre);
		}

		/// <summary>
		/// Supprime la ressource de PrestaShop (déjà absente : rien à faire) ; l'objet n'a plus d'identifiant.
		/// </summary>
		public void Delete()
		{
			if (string.IsNullOrEmpty(_ID))
				throw new LException("Suppression impossible : la ressource PrestaShop « {0} » n'a pas d'identifiant", _Ressource);
			try
			{
				Envoie("DELETE", _Ressource + "/" + Uri.EscapeDataString(_ID), null);
			}
			catch (PrestaShopException e) when (e.StatusCode == HttpStatusCode.NotFound)
			{
			}
			// Cleared so that a later Store creates a new resource with POST.
			_ID = null;
			_Origine = null;
		}

		/// <summary>
		/// Désigne la ressource PrestaShop de cet identifiant sans la lire (pour la supprimer ou la réécrire).
		/// </summary>
		public void __SetPrestaShopID(string id)
		{
			// Without _Origine, the next Store sends a PUT with only the declared fields.
			_ID = id;
			_Origine = null;
		}

		/// <summary>
		/// Remet tous les champs à leur valeur d'une ressource neuve et oublie ce qui a été lu, en gardant
		/// l'identifiant : Store réécrit alors la ressource avec les seuls champs déclarés.
		/// </summary>
		public void ScratchFromZero()
		{
			RemetAZero();
			_Origine = null;
		}

		/// <summary>
		/// Les champs déclarés de la classe de ressource et de ses classes parentes.
		/// </summary>
		private static Champ[] Champs(Type type)
		{
			return _ChampsParType.GetOrAdd(type, delegate (Type t)
			{
				List<Champ> champs = new List<Champ>();
				HashSet<string> noms = new HashSet<string>();
				// Stops at PrestaShopResource. DeclaredOnly keeps inherited fields from being
				// listed twice; derived-class fields come first.
				for (Type courant = t; courant != null && courant != typeof(PrestaShopResource); courant = courant.BaseType)
				{
					foreach (FieldInfo field in courant.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						PrestaShopAttribute attribut = (PrestaShopAttribute)Attribute.GetCustomAttribute(field, typeof(PrestaShopAttribute));
						if (attribut == null)
							continue;
						if (!typeof(PrestaShopBaseType).IsAssignableFrom(field.FieldType))
							throw new InvalidOperationException(string.Format("Le champ {0}.{1} n'est pas un type PrestaShop", courant.Name, field.Name));
						// Two fields with the same element name would produce that element twice
						// in the body.
						if (!noms.Add(attribut.Name))
							throw new InvalidOperationException(string.Format("L'élément PrestaShop {0} est déclaré deux fois dans {1}", attribut.Name, t.Name));
						champs.Add(new Champ { Field = field, Attribut = attribut });
					}
				}
				return champs.ToArray();
			});
		}

		/// <summary>
		/// Remet les champs à leur valeur d'une ressource neuve (celle du constructeur).
		/// </summary>
		private void RemetAZero()
		{
			// Uses the public (PrestaShopWebService) constructor. The field objects are taken from
			// that instance, so each reset gives new value objects rather than shared ones.
			PrestaShopResource neuve = (PrestaShopResource)Activator.CreateInstance(GetType(), _WebService);
			foreach (Champ champ in Champs(GetType()))
				champ.Field.SetValue(this, champ.Field.GetValue(neuve));
		}

		/// <summary>
		/// Porte la ressource lue : identifiant et champs ; un champ absent de l'élément garde sa valeur de ressource neuve.
		/// </summary>
		private void Charge(XmlElement element)
		{
			// Reset first, since ForEach reuses this object. Otherwise fields missing from this
			// element would keep the previous resource's values.
			RemetAZero();
			XmlNode id = XmlUtils.XmlFindChild(element, "id");
			// A blank id becomes null, so a later Store would POST.
			_ID = id != null && id.InnerText.Trim() != "" ? id.InnerText.Trim() : null;
			foreach (Champ champ in Champs(GetType()))
			{
				PrestaShopBaseType valeur = champ.Valeur(this);
				XmlNode noeud = XmlUtils.XmlFindChild(element, champ.Attribut.Name);
				if (noeud != null)
					valeur.LoadFrom(_WebService, champ.Attribut, noeud);
				else
					valeur.RecomputeHash();
			}
			// Kept so EcritCorps can resend the undeclared and unchanged elements.
			_Origine = element;
		}

		/// <summary>
		/// Le document envoyé pour enregistrer la ressource. Création ou ressource repartie de zéro : les champs
		/// déclarés. Ressource lue : son identifiant, ses éléments tels que lus sauf les champs modifiés (réécrits)
		/// et ceux en lecture seule (retirés), puis les champs déclarés qu'elle n'avait pas.
		/// </summary>
		private byte[] EcritCorps(bool creation)
		{
			Champ[] champs = Champs(GetType());
			Dictionary<string, Champ> parNom = new Dictionary<string, Champ>();
			foreach (Champ champ in champs)
				parNom.Add(champ.Attribut.Name, champ);

			using (MemoryStream corps = new MemoryStream())
			{
				using (XmlWriter ecrivain = XmlWriter.Create(corps, _WebService.GetDefaultXmlWriterSettings()))
				{
					ecrivain.WriteStartDocument();
					ecrivain.WriteStartElement("prestashop");
					ecrivain.WriteAttributeString("xmlns", "xlink", null, EspaceXlink);
					ecrivain.WriteStartElement(_Element);

					HashSet<string> ecrits = new HashSet<string>();
					// "id" is marked written up front, so the read id is never recopied. It is
					// written once, explicitly, and only for a PUT.
					ecrits.Add("id");
					if (!creation)
						ecrivain.WriteElementString("id", _ID);

					if (_Origine != null)
					{
						foreach (XmlNode noeud in _Origine.ChildNodes)
						{
							// Only the first element with a given name is sent. A declared
							// ReadOnly field matches neither branch below and is dropped.
							if (noeud.NodeType != XmlNodeType.Element || !ecrits.Add(noeud.LocalName))
								continue;
							Champ champ;
							if (!parNom.TryGetValue(noeud.LocalName, out champ))
								Recopie(ecrivain, (XmlElement)noeud);
							else if (!champ.Attribut.ReadOnly)
							{
								PrestaShopBaseType valeur = champ.Valeur(this);
								if (valeur.HasBeenModified)
									EcritChamp(ecrivain, champ, valeur);
								else
									Recopie(ecrivain, (XmlElement)noeud);
							}
						}
					}

					// Declared fields the read element lacked, or all of them on a creation or
					// after ScratchFromZero. Example: read id, price, name with price changed
					// gives id, new price, name as read, then the missing declared fields.
					foreach (Champ champ in champs)
						if (!champ.Attribut.ReadOnly && ecrits.Add(champ.Attribut.Name))
							EcritChamp(ecrivain, champ, champ.Valeur(this));

					ecrivain.WriteEndElement();
					ecrivain.WriteEndElement();
					ecrivain.WriteEndDocument();
				}
				// The writer has been disposed by now, and so flushed, before the bytes are taken.
				return corps.ToArray();
			}
		}

		private void EcritChamp(XmlWriter ecrivain, Champ champ, PrestaShopBaseType valeur)
		{
			ecrivain.WriteStartElement(champ.Attribut.Name);
			valeur.WriteTo(_WebService, champ.Attribut, ecrivain);
			ecrivain.WriteEndElement();
		}

		/// <summary>
		/// Recopie un élément lu, sans les liens xlink ni les marques not_filterable que PrestaShop ajoute en lecture.
		/// </summary>
		private static void Recopie(XmlWriter ecrivain, XmlElement element)
		{
			// Work on a clone so _Origine keeps its attributes for a later Store.
			XmlElement copie = (XmlElement)element.CloneNode(true);
			RetireMarquesLecture(copie);
			copie.WriteTo(ecrivain);
		}

		private static void RetireMarquesLecture(XmlElement element)
		{
			// Go backwards so RemoveAt does not shift the indexes still to be visited.
			for (int i = element.Attributes.Count - 1; i >= 0; --i)
			{
				XmlAttribute attribut = element.Attributes[i];
				// Drops xlink attributes such as href, not_filterable, and xmlns:xlink
				// declarations.
				if (attribut.NamespaceURI == EspaceXlink || attribut.LocalName == "not_filterable" || (attribut.Prefix == "xmlns" && attribut.Value == EspaceXlink))
					element.Attributes.RemoveAt(i);
			}
			foreach (XmlNode enfant in element.ChildNodes)
				if (enfant.NodeType == XmlNodeType.Element)
					RetireMarquesLecture((XmlElement)enfant);
		}

		/// <summary>
		/// Envoie la requête (corps XML s'il y en a un) et rend l'élément de la ressource répondu ; null pour une
		/// suppression ou une réponse vide.
		/// </summary>
		private XmlElement Envoie(string methode, string url, byte[] corps)
		{
			string adresse = _WebService.Configuration._SpecificConfig.URL + url;
			_WebService._Ctx.Logs.Debug("PrestaShop {0} {1}", methode, adresse);
			try
			{
				WebRequest requete = _WebService.GetWebClient().GetWebRequest(adresse);
				requete.Method = methode;
				if (corps != null)
				{
					// ContentLength must be set before the request stream is opened and written.
					requete.ContentType = "text/xml; charset=utf-8";
					requete.ContentLength = corps.Length;
					using (Stream envoi = requete.GetRequestStream())
						envoi.Write(corps, 0, corps.Length);
				}
				using (WebResponse reponse = requete.GetResponse())
				{
					// The body of a DELETE response is not read.
					if (methode == "DELETE")
						return null;
					// Copying to a temporary stream gives a Length to test for an empty reply.
					using (Stream flux = _WebService.CopyAndCloseToTmpStream(reponse.GetResponseStream()))
					{
						if (flux.Length == 0)
							return null;
						XmlReaderSettings reglages = new XmlReaderSettings();
						reglages.IgnoreWhitespace = true;
						reglages.IgnoreComments = true;
						using (XmlReader lecteur = XmlReader.Create(flux, reglages))
						{
							_WebService.ReadHeader(lecteur, flux);
							// After ReadHeader, the reader must be on the resource element.
							if (lecteur.LocalName != _Element)
								throw new PrestaShopReponseNonAttendue(string.Format("Réponse prestashop erronée : noeud '{0}' attendu, '{1}' trouvé", _Element, lecteur.LocalName), _WebService.GetWebClient(), flux);
							return (XmlElement)new XmlDocument().ReadNode(lecteur);
						}
					}
				}
			}
			catch (WebException e)
			{
				// Wrapped so that callers can check StatusCode, as Delete does for 404.
				throw new PrestaShopException(e);
			}
		}
	}
}
