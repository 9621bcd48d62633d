// Stand-in for the agent framework's Platform (Torritix.Client.Framework.Common): reports the
// family of the operating system that the process runs on.
using System;

namespace Torritix.Client.Framework.Common
{
    public sealed class Platform
    {
        public enum Family
        {
            Windows,
            Linux,
            MacOS,
            Other
        }

        public static PlatformInfo Instance { get; } = new PlatformInfo();
    }

    public sealed class PlatformInfo
    {
        public Platform.Family Family =>
            OperatingSystem.IsWindows() ? Platform.Family.Windows :
            OperatingSystem.IsLinux() ? Platform.Family.Linux :
            OperatingSystem.IsMacOS() ? Platform.Family.MacOS : Platform.Family.Other;
    }
}
