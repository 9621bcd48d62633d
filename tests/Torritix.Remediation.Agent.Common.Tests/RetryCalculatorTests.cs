/*
 * Checks the two retry calculators: the exponential one doubles from 2 up to its limit and starts
 * again after Reset, while the static one returns its interval every time, Reset included.
 */
using Torritix.Remediation.Agent.Common.Utilities;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    public class RetryCalculatorTests
    {
        [Fact]
        public void Exponential_DoublesUpToTheCaps_AndStartsAgainAfterReset()
        {
            var calculator = new ExponentialRetryCalculator(new TestLog(), "retry", 5, 5);
            // With both limits at 5 the sequence is 2, 4, then held at 5 for every later call.
            Assert.Equal(new[] { 2, 4, 5, 5, 5, 5 }, new[] { calculator.CalculateNextRetry(), calculator.CalculateNextRetry(), calculator.CalculateNextRetry(), calculator.CalculateNextRetry(), calculator.CalculateNextRetry(), calculator.CalculateNextRetry() });
            calculator.Reset();
            Assert.Equal(2, calculator.CalculateNextRetry());

            // With arguments 1 and 30 the limit is reached on the very first call.
            Assert.Equal(30, new ExponentialRetryCalculator(new TestLog(), "retry", 1, 30).CalculateNextRetry());
        }

        [Fact]
        public void Static_AlwaysReturnsItsInterval()
        {
            var calculator = new StaticRetryCalculator(new TestLog(), "retry", 7);
            Assert.Equal(7, calculator.CalculateNextRetry());
            calculator.Reset();
            Assert.Equal(7, calculator.CalculateNextRetry());
        }
    }
}
