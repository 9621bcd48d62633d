namespace Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces
{
    /// <summary>
    /// Base interface of the REST adapters.
    /// </summary>
    public interface IRestAdapter
    {
    }
}
