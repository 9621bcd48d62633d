/*
 * Computes the next retry value as an int and can be reset.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRetryCalculator
    {
        int CalculateNextRetry();

        void Reset();
    }
}
