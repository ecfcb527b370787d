using RepCommon;
using Xunit;

namespace PolarisGestion.Tests
{
	public class CodeBarsTests
	{
		[Fact]
		public void CleEan13()
		{
			// Weights 1 and 3 alternate from the left: 20 + 3×23 = 89, so the check digit is 10 −
			// 9 = 1.
			Assert.Equal('1', CodeBars.Cle("400638133393"));
			Assert.True(CodeBars.VerifCle("4006381333931"));
			// le zéro de tête compte dans la pondération
			Assert.Equal('2', CodeBars.Cle("012345678901"));
			Assert.True(CodeBars.VerifCle("0123456789012"));
		}

		[Fact]
		public void FormatPourLaPoliceEan13()
		{
			// 4 : parité AABABB (chiffres 0 0 6 3 8 1), puis la moitié droite 3 3 3 9 3 1
			Assert.Equal("'!0A63IB-dddjdb!", CodeBars.Format("4006381333931"));
			Assert.Equal("#!123456-hijabc!", CodeBars.Format("0123456789012"));
		}
	}
}
