/*
 * Checks that CompareEx.Compare(left, operator, right) says whether the comparison holds, first
 * for versions, plain numbers and text, then for each operator against a smaller, an equal and a
 * greater right value.
 */
using Autorun.Tool;
using Xunit;

namespace Autorun.Tests
{
    public class CompareExTests
    {
        [Fact]
        public void Compare_TellsVersionsNumbersAndText()
        {
            Assert.True(CompareEx.Compare("1.10", ">", "1.9"));
            Assert.True(CompareEx.Compare("10", ">", "9"));
            // With a letter on the right the values are not both numbers; false fits an ordering
            // by text, where "10" sorts before "9a" because '1' comes before '9'.
            Assert.False(CompareEx.Compare("10", ">", "9a"));
        }

        /// <summary>
        /// Each row gives the expected results for 1.2 against 1.3, 1.2 and 1.1; "=&gt;" is not
        /// among the operators and is expected to give false for all three.
        /// </summary>
        [Theory]
        [InlineData("=", false, true, false)]
        [InlineData("==", false, true, false)]
        [InlineData(">", false, false, true)]
        [InlineData(">=", false, true, true)]
        [InlineData("<", true, false, false)]
        [InlineData("<=", true, true, false)]
        [InlineData("<>", true, false, true)]
        [InlineData("!=", true, false, true)]
        [InlineData("=>", false, false, false)]
        public void Compare_AppliesEachOperator(string logic, bool less, bool equal, bool greater)
        {
            Assert.Equal(less, CompareEx.Compare("1.2", logic, "1.3"));
            Assert.Equal(equal, CompareEx.Compare("1.2", logic, "1.2"));
            Assert.Equal(greater, CompareEx.Compare("1.2", logic, "1.1"));
        }
    }
}
