using Port.Params;
using RepGestionBase;

namespace Port.Editions
{
	/// <summary>
	/// Ouverture du tiroir-caisse branché sur l'imprimante de tickets USB : l'impulsion ESC p (broche 2, 50 ms, 500 ms).
	/// </summary>
	public class EditionTiroirUSB : IEditPort
	{
		public IPort Port { get; set; }

		public void Print(ContexteMetier ctx, object[] args)
		{
			// Ignores its arguments. The last two bytes are the on and off times in 2 ms steps:
			// 0x19 = 25 gives 50 ms, and 0xFA = 250 gives 500 ms.
			Port.Write(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA });
		}
	}
}
