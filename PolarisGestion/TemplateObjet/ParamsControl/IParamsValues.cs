namespace TemplateObjet.ParamsControl
{
	/// <summary>
	/// Les valeurs des paramètres, lues par leur clé.
	/// </summary>
	public interface IParamsValues
	{
		/// <summary>La valeur en texte ; "" quand le paramètre n'est pas renseigné.</summary>
		string GetString(string cle);

		/// <summary>La valeur : un entier quand c'en est un, sinon le texte ; null quand le paramètre n'est pas renseigné.</summary>
		object GetValue(string cle);

		/// <summary>La valeur entière ; 0 quand le paramètre n'est pas renseigné.</summary>
		int GetInt32(string cle);
	}
}
