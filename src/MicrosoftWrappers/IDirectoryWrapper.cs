using System.IO;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Abstracts out the <see cref="System.IO.Directory"/> class
    /// </summary>
    public interface IDirectoryWrapper
    {
        /// <summary>
        /// Called on Exists of a Directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool Exists(string path);

        /// <summary>
        /// Called on Create a Directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        DirectoryInfo CreateDirectory(string path);
    }
}
