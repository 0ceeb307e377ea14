using System;
using System.IO;

namespace ORSMPad
{
    public static class PathHelper
    {
        /// <summary>
        /// Empty paths and URLs come back as they are. Otherwise surrounding quotes go, environment
        /// variables such as %USERPROFILE% are expanded and the path is made full. A path that
        /// cannot be resolved comes back as given.
        /// </summary>
        public static string ResolveFullPath(string path)
        {
            if (string.IsNullOrEmpty(path) ||
                path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return path;
            try
            {
                return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path.Trim('"')));
            }
            catch (Exception)
            {
                return path;
            }
        }
    }
}
