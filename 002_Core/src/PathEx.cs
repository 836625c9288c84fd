/*
 * String helpers for backslash-separated paths: a case-insensitive prefix test, prefix removal,
 * and dropping the last segment.
 */
using System;

namespace Core
{
	public static class PathEx
	{
		public static bool IsPathRelativeToAbsolute(string kAbsolutePath, string kRelativePath)
		{
			return kRelativePath.StartsWith(kAbsolutePath, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Cuts off the first kAbsolutePath.Length characters without checking that they match, so
		/// it belongs after IsPathRelativeToAbsolute.
		/// </summary>
		public static string RelativePathFromAbsolute(string kAbsolutePath, string kRelativePath)
		{
			return kRelativePath.Substring(kAbsolutePath.Length, kRelativePath.Length - kAbsolutePath.Length);
		}

        public static string PopDirectory(string directory)
        {
            // For "a\b\c" this returns "a\b"; with no backslash the input comes back unchanged.
            int i = directory.LastIndexOf('\\');
            if (i >= 0)
            {
                return directory.Substring(0, i);
            }
            return directory;

        }
	}
}
