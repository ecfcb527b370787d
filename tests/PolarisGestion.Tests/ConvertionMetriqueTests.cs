using RepCommon;
using Xunit;

namespace PolarisGestion.Tests
{
	public class ConvertionMetriqueTests
	{
		[Fact]
		public void NormaliseUnPoidsEnGrammes()
		{
			Assert.Equal(1500, ConvertionMetrique.NormalisationValeur("1,5 kg", SystemeMetrique.Poid));
		}

		[Fact]
		public void ArrondiAuConditionnementSuperieur()
		{
			// 1,25 m en conditionnements de 500 mm : 3 conditionnements
			Assert.Equal(3, ConvertionMetrique.NormalisationValeur("1,25 m", SystemeMetrique.Mettre, 500));
			Assert.Equal(-3, ConvertionMetrique.NormalisationValeur("-1,25 m", SystemeMetrique.Mettre, 500));
		}
	}
}
