using System.IO;
using RepGestionBase;

namespace sydaZo
{
	/// <summary>
	/// Tailles d'une photo lue : telle qu'enregistrée, ou la taille qui convient à l'usage.
	/// </summary>
	public enum PhotoSize
	{
		DbValue,
		AutoDetect
	}

	/// <summary>
	/// Photos des séquences (sequencephoto, listesequencephoto, photo).
	/// </summary>
	public static class MetierSequencePhoto
	{
		/// <summary>
		/// L'image de la photo (photo.image), null si la photo n'a pas d'image. Les photos sont enregistrées
		/// à la taille où elles sont publiées : les deux tailles rendent l'image enregistrée.
		/// </summary>
		public static Stream GetPhotoStream(ContexteMetier ctx, long noPhoto, PhotoSize taille)
		{
			// Stays null if no row is read, so an unknown photo number also returns null.
			byte[] image = null;
			// sur une connexion à part : l'appelant lit souvent encore les photos sur la sienne
			ctx.SQLReader("SELECT image FROM photo WHERE no_photo = " + noPhoto, r => image = r.DataReader.IsDBNull(0) ? null : (byte[])r.DataReader.GetValue(0), true);
			return image == null ? null : new MemoryStream(image);
		}

		/// <summary>
		/// Casts to long without a checked context, so a number above long.MaxValue wraps to a
		/// negative value.
		/// </summary>
		public static Stream GetPhotoStream(ContexteMetier ctx, ulong noPhoto, PhotoSize taille)
		{
			return GetPhotoStream(ctx, (long)noPhoto, taille);
		}
	}
}
