using RepCommon;
using Xunit;

namespace PolarisGestion.Tests
{
	public class ConvertionMetriqueTests
	{
		[Fact]
		public void NormaliseUnPoidsEnGrammes()
		{
			// The comma is read as the decimal separator: 1,5 kg gives 1500, so weights are
			// normalised to grams.
			Assert.Equal(1500, ConvertionMetrique.NormalisationValeur("1,5 kg", SystemeMetrique.Poid));
		}

		[Fact]
		public void ArrondiAuConditionnementSuperieur()
		{
			// 1,25 m en conditionnements de 500 mm : 3 conditionnements
			Assert.Equal(3, ConvertionMetrique.NormalisationValeur("1,25 m", SystemeMetrique.Mettre, 500));
			// -1,25 m is -2.5 packs of 500 mm, and rounding goes away from zero, so the result is
			// -3, the mirror of 3.
			Assert.Equal(-3, ConvertionMetrique.NormalisationValeur("-1,25 m", SystemeMetrique.Mettre, 500));
		}

		[Fact]
		public void MetresCarresEtCubesSansSymboleEnMetres()
		{
			// l'unité de base des surfaces et des volumes est le m² / m³ : sans symbole, la valeur est en mètres
			Assert.Equal(2, ConvertionMetrique.NormalisationValeur("2", SystemeMetrique.MettreCarre));
			Assert.Equal(3, ConvertionMetrique.NormalisationValeur("3", SystemeMetrique.MettreCube));
			// Qte multiplies the count by the unit size: 3 × 2 m² = 6.
			Assert.Equal(6m, ConvertionMetrique.Qte(SystemeMetrique.MettreCarre, 3, 2));
			// The count is shown first and the total in parentheses: 3 × 2 = 6 m³.
			Assert.Equal("3 (6 m³)", ConvertionMetrique.AfficheQte(SystemeMetrique.MettreCube, 3, 2));
		}
	}
}
