using RepGestionBase;

namespace Port.Params
{
	/// <summary>
	/// Un éditeur : imprime un travail (ticket, tiroir, Z…) d'un type de port sur le port qu'on lui donne.
	/// Chaque éditeur lit ses propres arguments, par position, dans args.
	/// </summary>
	public interface IEditPort
	{
		IPort Port { get; set; }

		/// <summary>
		/// An empty args asks the USB editors shown for a test print.
		/// </summary>
		void Print(ContexteMetier Source, object[] args);
	}
}
