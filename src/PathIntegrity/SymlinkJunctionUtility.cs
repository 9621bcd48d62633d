using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;

namespace Torritix.Remediation.Agent.Common.PathIntegrity
{
    /// <summary>
    /// Path integrity utility.
    /// </summary>
    public class SymlinkJunctionUtility : ISymlinkJunctionUtility
    {
        private readonly IWindowsEventLogger WinEvtLogger;
        private readonly IRegistryKeyFactory registryKeyFactory;
        private readonly IRegistryWrapper registryWrapper;

        private const string RegValueSanityCheck = "SanityCheck";
        private const string RegPathAppProduct = @"SOFTWARE\TORRITIX\Torritix Remediation\Install";

        private const int ReparseHeaderSize = 8;
        private const int FsctlGetReparsePoint = 0x000900A8;
        public const uint GenericRead = 0x80000000u;
        public const uint FileFlagBackupSemantics = 0x02000000u;
        public const uint FileFlagOpenReparsePoint = 0x00200000u;
        public const uint IoReparseTagMountPoint = 0xA0000003u;
        public const uint IoReparseTagSymlink = 0xA000000Cu;
        public const uint ErrorNotReparsePoint = 4390u;

        public SymlinkJunctionUtility()
            : this(new WindowsEventLogger(), new RegistryKeyFactory(), RegistryWrapper.LocalMachine)
        {
        }

        public SymlinkJunctionUtility(IWindowsEventLogger eventLogger)
        {
            WinEvtLogger = eventLogger;
            registryKeyFactory = new RegistryKeyFactory();
            registryWrapper = RegistryWrapper.LocalMachine;
        }

        // Provide explicit methods - which are typically used by the tests to inject 
        // custom dependencies.
        public SymlinkJunctionUtility
        (
            IWindowsEventLogger eventLogger,
            IRegistryKeyFactory keyFactory,
            IRegistryWrapper regWrapper
        )
        {
            WinEvtLogger = eventLogger;
            registryKeyFactory = keyFactory;
            registryWrapper = regWrapper;
        }

        /// <summary>
        /// Check if sanity check required
        /// </summary>
        /// <returns>flag</returns>
        public bool IsSanityCheckRequired()
        {
            return registryWrapper.GetRegKeyInt(RegPathAppProduct, RegValueSanityCheck, 0) > 0;
        }

        /// <summary>
        /// Cleanup the sanity check registry key
        /// </summary>
        /// <returns>true for success, false for failure.</returns>
        public bool CleanupSanityCheckRegistryKey()
        {
            try
            {
                using (IRegistryKey key = registryKeyFactory.OpenKey(RegPathAppProduct, RegistryView.Registry64))
                {
                    if (key != null)
                    {
                        key.DeleteValue(RegValueSanityCheck);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Failed to cleanup sanity check flag.");
            }

            return false;
        }

        /// <summary>
        /// Method that validates any using symlink or junction points in a given file path.
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="validateChildren">flag on whether or not to validate children paths</param>
        /// <returns>PathSymlinkJunctionReturn</returns>
        public PathSymlinkJunctionReturn ValidateCorrectPathSymlinkJunction(string filePath, bool validateChildren = true)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // First target check
            string targetPath = string.Empty;
            PathSymlinkJunctionReturn pathExists = IsPathSymlinkJunctionPoint(filePath, ref targetPath);

            // File.Exists Determins whether the specified path refers to an existing path
            // If the given path is a directory or if path is not good or if the caller does not have permissions,
            // this method returns false
            if (File.Exists(filePath) && pathExists == PathSymlinkJunctionReturn.PathNormal)
            {
                return PathSymlinkJunctionReturn.PathNormal;
            }

            switch (pathExists)
            {
                case PathSymlinkJunctionReturn.PathNormal:
                    {
                        if (Directory.Exists(filePath))
                        {
                            if (validateChildren == true)
                            {
                                // Use the recursive function IsChildPathSymlinkJunction and process all the childrens for this directory.
                                pathExists = IsChildPathSymlinkJunction(filePath);
                            }
                        }
                        break;
                    }

                case PathSymlinkJunctionReturn.PathSymlinkJunction:
                    {
                        WinEvtLogger.WriteEventLog(EventLogEntryType.Information, "Encountered a symlink/junction for path: " + filePath);

                        // If we get a symlink or junction we remove the link
                        // and recreate the path with the permissions below.

                        // Some needed constants
                        SecurityIdentifier owner =
                            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                        SecurityIdentifier users =
                            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                        bool isProtected = false;
                        bool PreserveInheritance = false;

                        HashSet<FileSystemAccessRule> rulesSet;
                        if (Directory.Exists(filePath))
                        {
                            rulesSet = new HashSet<FileSystemAccessRule>(new DirectoryAccessRuleComparer());
                        }
                        else
                        {
                            rulesSet = new HashSet<FileSystemAccessRule>(new FileSystemAccessRuleComparer());
                        }

                        // NT AUTHORITY\SYSTEM:(OI)(CI)(F)
                        rulesSet.Add(new FileSystemAccessRule(
                                        owner,
                                        FileSystemRights.FullControl,
                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                        PropagationFlags.None, AccessControlType.Allow)
                                    );

                        // Users:(OI)(CI)(RX)
                        rulesSet.Add(new FileSystemAccessRule(
                                        users,
                                        FileSystemRights.ReadAndExecute,
                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                        PropagationFlags.None, AccessControlType.Allow)
                                    );

                        //Replace primary symlink/junction, no need to check children because this original link
                        //exists prior to the operations
                        pathExists = ReplaceSymlinkJunction(
                                        filePath,
                                        owner,
                                        rulesSet,
                                        isProtected,
                                        PreserveInheritance
                                     );

                        if (pathExists == PathSymlinkJunctionReturn.PathNormal)
                        {
                            // Validate children
                            WinEvtLogger.WriteEventLog(EventLogEntryType.Information, "Corrected a symlink/junction for path: " + filePath);
                            if (validateChildren == true && Directory.Exists(filePath))
                            {
                                pathExists = IsChildPathSymlinkJunction(filePath);
                            }
                        }
                        break;
                    }

                case PathSymlinkJunctionReturn.SymLinkJunctionFailed:
                    {
                        WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Failed to validate path for symlink or junction - path: " + filePath);
                        break;
                    }
            }
            return pathExists;
        }

        /// <summary>
        /// Validate a child path against Sym Link Junction recursively
        /// </summary>
        /// <param name="filePath">The child path.</param>
        /// <returns>The 
        /// <see cref="PathSymlinkJunctionReturn"/>
        /// PathSymlinkJunctionReturn.</returns>
        private PathSymlinkJunctionReturn IsChildPathSymlinkJunction(string filePath)
        {
            PathSymlinkJunctionReturn ret = PathSymlinkJunctionReturn.SymLinkJunctionFailed;

            try
            {
                string[] childPathList = Directory.GetFileSystemEntries(filePath);
                if (childPathList.Length == 0) // Leaf node
                {
                    ret = PathSymlinkJunctionReturn.PathNormal;
                }
                else // go deep
                {
                    foreach (string _path in childPathList)
                    {
                        ret = ValidateCorrectPathSymlinkJunction(_path, true);
                        if (ret != PathSymlinkJunctionReturn.PathNormal)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Exception occurred while processing path: " + filePath + ".");
            }

            return ret;
        }

        /// <summary>
        /// This method will perform an existence, symlink/junction check. If the path does not exist PathSymlinkJunctionReturn.PathNormal is returned. Otherwise:
        /// <list type="bullet">
        /// <item>PathSymlinkJunctionReturn.PathSymlinkJunction</item>
        /// <item>PathSymlinkJunctionReturn.SymLinkJunctionFailed</item>
        /// </list>
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="targetPath">target path</param>
        /// <returns>exists flag</returns>
        private PathSymlinkJunctionReturn IsPathSymlinkJunctionPoint(string filePath, ref string targetPath)
        {
            PathSymlinkJunctionReturn existsFlag = PathSymlinkJunctionReturn.SymLinkJunctionFailed;  // assume failure

            const int prefixIndex = 4; // Remove the NT prefix in the target path

            try
            {
                if (string.IsNullOrEmpty(filePath) == false)
                {

                    if (File.Exists(filePath) == false && Directory.Exists(filePath) == false)
                    {
                        return PathSymlinkJunctionReturn.PathNormal; // assume normal
                    }

                    // Open a file or directory pointed to by the filePath. Read permission is needed. 
                    // We are using GenericRead here with out a need for write. 
                    // Reason because in case we are checking for a read only destination directory, and if we request Generic Write Permission here,
                    // then we would encounter exception here and would fail of validation. In actuality , write permission is not needed here for
                    // inspecting the destination.
                    using (var fileHandle = this.CreateFileWrapper(
                        filePath, // Target path
                        GenericRead, // Desired access
                        FileShare.ReadWrite, // Share mode
                        IntPtr.Zero,
                        FileMode.Open,
                        FileFlagBackupSemantics | FileFlagOpenReparsePoint,
                        IntPtr.Zero))
                    {
                        // Ensure we have a valid handle
                        if (fileHandle == null)
                        {
                            return PathSymlinkJunctionReturn.PathNormal; // assume normal
                        }
                        else if (fileHandle != null && fileHandle.IsInvalid == true)
                        {
                            WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Received an invalid handle for path " + filePath);
                        }
                        else
                        {
                            // now we should have a valid handle, so lets check to see if we get a symlink
                            // Marshal for the call to Device IO so we can check for Junction or symlink
                            int outBufferSize = Marshal.SizeOf(typeof(ReparseDataBuffer)) + ReparseHeaderSize;
                            IntPtr outBuffer = Marshal.AllocHGlobal(outBufferSize);

                            try
                            {
                                int error;
                                uint bytesReturned;

                                bool result = DeviceIoControlWrapper(
                                    fileHandle,
                                    FsctlGetReparsePoint,
                                    IntPtr.Zero,
                                    0,
                                    outBuffer,
                                    checked((UInt32)outBufferSize),
                                    out bytesReturned,
                                    IntPtr.Zero,
                                    out error);

                                if (result == true)
                                {
                                    existsFlag = ProcessDeviceIoControlWrapperSuccessfulReturn(filePath, ref targetPath, outBuffer, prefixIndex);
                                }
                                // normal error
                                else if (error == ErrorNotReparsePoint)
                                {
                                    existsFlag = PathSymlinkJunctionReturn.PathNormal;
                                }
                                else
                                {
                                    WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "DeviceIoControl raised error: " + error + ".");
                                }
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(outBuffer);
                            }
                        }
                    }
                }  // if file path is not empty loop return closing brace.
            }
            catch (Exception)
            {
                WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Exception occurred while processing path: " + filePath + ".");
            }
            return existsFlag;
        }

        /// <summary>
        /// Replaces the path with symlink or junction with an empty directory.
        /// 
        /// Note, this function doesn't verify children nor does it attempt to restore children. If a directory is replaced with an empty folder. 
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="owner">owner</param>
        /// <param name="rulesSet">rules set</param>
        /// <param name="isProtected">flag indicating whether or not to protect this directory. This is done by disabling inheritance for this directory.</param>
        /// <param name="PreserveInheritance">flag maintaining whether or not to maintain inheritance rules for the originally inherited rules. Use this in conjunction with isProtected=true.</param>
        /// <returns>PathSymlinkJunctionReturn</returns>
        private PathSymlinkJunctionReturn ReplaceSymlinkJunction(string filePath,
                                                                    SecurityIdentifier owner,
                                                                    HashSet<FileSystemAccessRule> rulesSet,
                                                                    bool isProtected,
                                                                    bool PreserveInheritance)
        {
            PathSymlinkJunctionReturn ret = PathSymlinkJunctionReturn.SymLinkJunctionFailed;

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (Directory.Exists(filePath))
            {
                // validate some parameters
                if (rulesSet == null)
                {
                    throw new ArgumentNullException("rulesSet");
                }

                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                ret = ReplaceDirectorySymlinkJunction(filePath, owner, rulesSet, isProtected, PreserveInheritance);
            }
            else if (File.Exists(filePath))
            {
                ret = ReplaceFileSymlinkJunction(filePath);
            }
            return ret;
        }

        /// <summary>
        /// Replaces the file symlink junction.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The 
        /// <see cref="PathSymlinkJunctionReturn"/>
        /// PathSymlinkJunctionReturn.</returns>
        private PathSymlinkJunctionReturn ReplaceFileSymlinkJunction(string filePath)
        {
            PathSymlinkJunctionReturn ret;
            try
            {
                // remove the junction point
                File.Delete(filePath);
                ret = PathSymlinkJunctionReturn.PathNormal;
            }
            catch (Exception)
            {
                ret = PathSymlinkJunctionReturn.SymLinkJunctionFailed;
                WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Exception occurred while processing path: " + filePath + ".");
            }

            return ret;
        }

        /// <summary>
        /// Replaces the directory symlink/junction.
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="owner">owner</param>
        /// <param name="rulesSet">rules set</param>
        /// <param name="isProtected">flag indicating whether or not to protect this directory. This is done by disabling inheritance for this directory.</param>
        /// <param name="PreserveInheritance">flag maintaining whether or not to maintain inheritance rules for the originally inherited rules. Use this in conjunction with isProtected=true.</param>
        /// <returns>The 
        /// <see cref="PathSymlinkJunctionReturn"/>
        /// PathSymlinkJunctionReturn.</returns>
        private PathSymlinkJunctionReturn ReplaceDirectorySymlinkJunction(
            string filePath,
            SecurityIdentifier owner,
            HashSet<FileSystemAccessRule> rulesSet,
            bool isProtected,
            bool PreserveInheritance)
        {
            // replacing the symlink directory with a directory is actually tricky, we first have to remove the symlink, then remove the directory, then add the permissions back.
            // Unfortunately there isn't a good way of telling what the right sequence of operations is. If you delete the symlink and then try to delete the directory
            // you'll encounter an exception because of access issues. (Even if you set the permissions prior to deleting). On the other hand, if you delete the directory
            // itself it will also delete the junction with it.
            PathSymlinkJunctionReturn ret = PathSymlinkJunctionReturn.SymLinkJunctionFailed;
            try
            {
                // Remove the actual symlink/junction folder rather than the target path
                Directory.Delete(filePath, true);
                if (!Directory.Exists(filePath))
                {
                    // Create a directory with the right permissions since they will not attempt to restore the symlink's parent.
                    DirectorySecurity dirSec = new DirectorySecurity();
                    dirSec.SetOwner(owner);

                    foreach (FileSystemAccessRule rule in rulesSet)
                    {
                        dirSec.AddAccessRule(rule);
                    }

                    // Note; This method does not verify children, nor does it attempt to restore the children. If a children was removed, the directories will just be empty.
                    // Disable inheritance
                    if (isProtected)
                    {
                        dirSec.SetAccessRuleProtection(isProtected, PreserveInheritance);
                    }
                    // create the directory
                    dirSec.CreateDirectory(filePath);


                    // All finished and successful
                    ret = PathSymlinkJunctionReturn.PathNormal;
                }
            }
            catch (Exception)
            {
                WinEvtLogger.WriteEventLog(EventLogEntryType.Error, "Exception occurred while processing path: " + filePath + ".");
            }
            return ret;
        }


        /// <summary>
        /// Process successful response of device IO control wrapper
        /// </summary>
        /// <param name="filePath">path of file to validate</param>
        /// <param name="targetPath">target path </param>
        /// <param name="outPtr">pointer containing data</param>
        /// <param name="prefixIndex">index of the prefix to be removed.</param>
        /// <returns>Path symlink enum value</returns>
        private PathSymlinkJunctionReturn ProcessDeviceIoControlWrapperSuccessfulReturn(string filePath, ref string targetPath, IntPtr outPtr, int prefixIndex)
        {
            PathSymlinkJunctionReturn ret;

            var rdbBufferData = new ReparseDataBuffer();
            rdbBufferData = (ReparseDataBuffer)Marshal.PtrToStructure(outPtr, rdbBufferData.GetType());

            if (rdbBufferData.ReparseTag == IoReparseTagSymlink ||
                rdbBufferData.ReparseTag == IoReparseTagMountPoint)
            {
                ret = PathSymlinkJunctionReturn.PathSymlinkJunction;

                // Since PathBuffer is a byte array, we need to convert it to string. Else we get the
                // path in ascii code script.
                targetPath = Encoding.Unicode.GetString(
                    rdbBufferData.PathBuffer, rdbBufferData.SubstituteNameOffset,
                    rdbBufferData.SubstituteNameLength);
                if (targetPath.StartsWith(@"\??\"))
                {
                    targetPath = targetPath.Remove(0, prefixIndex);
                }

                // Assigning the path as symlink or junction in order to distinguish both the operations.
                string logdata = rdbBufferData.ReparseTag == IoReparseTagSymlink ?
                    "File: " + filePath + " is a symbolic, actual path: " + targetPath : "File: " + filePath + " is a junction, actual path: " + targetPath;
                WinEvtLogger.WriteEventLog(EventLogEntryType.Information, logdata);
            }
            else
            {
                ret = PathSymlinkJunctionReturn.PathNormal;
            }

            return ret;
        }
        private void SplitPath(DirectoryInfo path, ref List<Tuple<string, bool>> myList)
        {
            bool isRoot = false;

            if (path == null)
            {
                return;
            }

            SplitPath(path.Parent, ref myList);

            // If no parent then this is the drive
            if (path.Parent == null)
            {
                isRoot = true;
            }

            myList.Add(new Tuple<string, bool>(path.Name, isRoot));
        }

        // External function wrappers
        private SafeFileHandle CreateFileWrapper(string lpFileName,
                                                 uint dwDesiredAccess,
                                                 FileShare dwShareMode,
                                                 IntPtr lpSecurityAttributes,
                                                 FileMode dwCreationDisposition,
                                                 uint dwFlagsAndAttributes,
                                                 IntPtr hTemplateFile)
        {
            return SafeNativeMethods.kernel32_CreateFile(lpFileName, dwDesiredAccess, dwShareMode, lpSecurityAttributes,
                dwCreationDisposition, dwFlagsAndAttributes, hTemplateFile);
        }

        private bool DeviceIoControlWrapper(
           SafeFileHandle hDevice,
           uint dwIoControlCode,
           IntPtr lpInBuffer,
           uint nInBufferSize,
           IntPtr lpOutBuffer,
           uint nOutBufferSize,
           out uint lpBytesReturned,
           IntPtr lpOverlapped,
           out int error)
        {

            bool ret = SafeNativeMethods.kernel32_DeviceIoControl
                (hDevice, dwIoControlCode, lpInBuffer, nInBufferSize,
                 lpOutBuffer, nOutBufferSize, out lpBytesReturned, lpOverlapped);

            error = Marshal.GetLastWin32Error();

            return ret;
        }
    }
}
