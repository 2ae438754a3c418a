/*
 * Tests two helpers of the Fother library without starting the game: a random string's length, its
 * ASCII letters and digits and that two draws differ, and a factorial, including its values for 1
 * and 0.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class FotherTests
    {
        [Fact]
        public void RandomStringHasTheLengthAndAlphabet()
        {
            string a = Fother.Utils.GenerateRandomString(40);
            Assert.Equal(40, a.Length);
            Assert.All(a, c => Assert.True(char.IsAsciiLetterOrDigit(c)));
            Assert.NotEqual(a, Fother.Utils.GenerateRandomString(40));
        }

        [Fact]
        public void FactMultipliesUpToTheNumber()
        {
            Assert.Equal(120, Fother.Excel.Math.Fact(5));
            Assert.Equal(1, Fother.Excel.Math.Fact(1));
            Assert.Equal(1, Fother.Excel.Math.Fact(0));
        }
    }
}
