/*
 * Exports every photo of non-deleted models that have a code, one file per photo. A single query
 * lists the photos of the photo sequences of each model's non-deleted declinations, with a rank
 * per model. Each photo is read as a stream, buffered into a byte array, given an extension by
 * Extension from its first bytes, and written. Photos with no image are logged and skipped. The
 * run reports how many photos were written and for how many distinct models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LoadResources;
using RepGestionBase;
using sydaZo;
using TemplateObjet;

namespace EditionsSpec.Cron
{
	/// <summary>
	/// Tâche planifiée « Exportation des photos des modèles » : écrit dans le dossier de ses arguments chaque photo des
	/// modèles (celles des séquences de leurs déclinaisons, critmod), un fichier par photo nommé d'après le code du modèle
	/// et son ordre : &lt;code_modele&gt;_&lt;ordre&gt;.&lt;jpg|png|gif&gt;.
	/// </summary>
	public class ExportPhotosModele : CronTacheWithArgs<CronArgsExportPhotosModele>
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			if (string.IsNullOrWhiteSpace(_Configuration.Dossier))
				throw new LException(LoadPack.Translate("Aucun dossier n'est donné pour exporter les photos des modèles."));

			int nbPhotos = 0;
			int nbModeles = 0;
			using (ctx.Logs.Do(LoadPack.Translate("Exportation des photos des modèles dans {0}"), _Configuration.Dossier))
			{
				List<Tuple<string, long, long>> photos = new List<Tuple<string, long, long>>();
				// ROW_NUMBER restarts for each model and orders by declination, then by position
				// in the sequence, then by row id. A model with two declinations of two photos
				// each therefore gets ranks 1 to 4 with no repeats. Models without a code are left
				// out because the code names the file.
				ctx.SQLReader(@"SELECT mo.code_modele, lsp.no_photo,
						ROW_NUMBER() OVER (PARTITION BY mo.no_modele ORDER BY cm.no_critmod, lsp.index, lsp.no_listesequencephoto)
					FROM modele AS mo
					JOIN critmod AS cm ON (cm.no_modele = mo.no_modele AND cm.quarantaine = 0)
					JOIN listesequencephoto AS lsp ON (lsp.no_sequencephoto = cm.no_sequencephoto AND lsp.quarantaine = 0)
					WHERE mo.quarantaine = 0 AND COALESCE(mo.code_modele, '') <> ''
					ORDER BY mo.code_modele, 3",
					r => photos.Add(Tuple.Create(r.DataReader.GetString(0), r.DataReader.GetInt64(1), r.DataReader.GetInt64(2))));

				Directory.CreateDirectory(_Configuration.Dossier);
				HashSet<string> modeles = new HashSet<string>();
				foreach (Tuple<string, long, long> photo in photos)
				{
					byte[] image;
					using (Stream flux = MetierSequencePhoto.GetPhotoStream(ctx, photo.Item2, PhotoSize.DbValue))
					{
						// A photo without a stream is logged and skipped, and it counts in neither
						// total.
						if (flux == null)
						{
							ctx.Logs.Warning(LoadPack.Translate("La photo n°{0} du modèle {1} n'a pas d'image"), photo.Item2, photo.Item1);
							continue;
						}
						using (MemoryStream copie = new MemoryStream())
						{
							flux.CopyTo(copie);
							image = copie.ToArray();
						}
					}
					// Code "AB/1", rank 2 and PNG bytes give AB_1_2.png, and an existing file of
					// that name is overwritten.
					string fichier = Path.Combine(_Configuration.Dossier, string.Join("_", photo.Item1.Split(Path.GetInvalidFileNameChars())) + "_" + photo.Item3 + Extension(image));
					File.WriteAllBytes(fichier, image);
					// The set counts each model once however many photos it has, and only models
					// with at least one written photo.
					modeles.Add(photo.Item1);
					nbPhotos++;
				}
				nbModeles = modeles.Count;
				ctx.Logs.Info(LoadPack.Translate("{0} photo(s) de {1} modèle(s) exportée(s)"), nbPhotos, nbModeles);
			}

			OutArgs.IsError = false;
			OutArgs.Message = LoadPack.StringFormat("{0} photo(s) de {1} modèle(s) exportée(s) dans {2}", nbPhotos, nbModeles, _Configuration.Dossier);
		}

		/// <summary>
		/// L'extension du fichier d'après les premiers octets de l'image : .png, .gif, sinon .jpg.
		/// </summary>
		private static string Extension(byte[] image)
		{
			// The PNG signature and the "GIF" header are checked, and anything else, even an empty
			// array, falls to ".jpg". The length tests keep short arrays from being indexed out of
			// range.
			if (image.Length >= 4 && image[0] == 0x89 && image[1] == 'P' && image[2] == 'N' && image[3] == 'G')
				return ".png";
			if (image.Length >= 3 && image[0] == 'G' && image[1] == 'I' && image[2] == 'F')
				return ".gif";
			return ".jpg";
		}
	}
}
