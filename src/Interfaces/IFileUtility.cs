/*
 * File helpers that build names from a base path, id and type, write bytes, test for and delete
 * files, and restrict a folder to admin and system access.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IFileUtility
    {
        string GenerateFilename(string basePath, string fileId, string fileType);

        void WriteAllBytes(string path, byte[] content);

        bool Exists(string path);

        void Delete(string path);

        bool CreateOrSetDirectoryAdminAndSystemOnlyAccess(string folderPath);
    }
}
