/*
 * Static string helpers: a linear search of a string array with ordinal matching that is
 * case-sensitive or not, extraction of a space-delimited, optionally quoted value from a command
 * line, joining lines, and dropping the last backslash-separated path segment.
 */
namespace Core
{
    using System;

    public class StringEx
    {
        public static int SearchString(string[] arrayStr, string str, bool bCaseSensitive)
        {
            // Ordinal compares character codes; OrdinalIgnoreCase also matches Map with MAP. The
            // first match wins, and -1 comes back when nothing matches or the array is empty.
            StringComparison strCompare = bCaseSensitive == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = 0; i < arrayStr.Length; i++)
            {
                if (arrayStr[i].Equals(str, strCompare) == true)
                {
                    return i;
                }
            }
            return -1;
        }
        //---------------------------------------------------------------------------
        public static int SearchString(string[] arrayStr, string str, bool bCaseSensitive, out string strResult)
        {
            StringComparison strCompare = bCaseSensitive == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = 0; i < arrayStr.Length; i++)
            {
                if (arrayStr[i].Equals(str,strCompare) == true)
                {
                    // Returns the array's own spelling, e.g. MAP when searching map
                    // case-insensitively.
                    strResult = arrayStr[i];
                    return i;
                }
            }
            strResult = string.Empty;
            return -1;
        }
        //---------------------------------------------------------------------------
        public static string GetParamCommandLine(string parameters, string name, bool bTrimStartEndCuote)
        {
            // Finds the first occurrence anywhere in the string, including inside another
            // argument.
            int nameIndex = parameters.IndexOf(name);
            if (nameIndex != -1)
            {
                // Hay parámetro
                int pos = parameters.IndexOf(' ', nameIndex);
                // The value starts after the first space following the name; with no space after
                // it, the result is empty.
                if (pos != -1)
                {
                    string result = string.Empty;

                    bool bComillas = false;
                    // Quotes toggle bComillas and are copied, so spaces inside quotes do not end
                    // the value. Example: -map "my level" -x with name -map gives "my level" with
                    // its quotes, or my level when trimming.
                    for (int i = pos + 1; i < parameters.Length; i++)
                    {
                        if (parameters[i] == '\"')
                        {
                            bComillas = !bComillas;
                        }

                        if (parameters[i] == ' ' && bComillas == false)
                        {
                            break;
                        }

                        result += parameters[i];
                    }

                    if (bTrimStartEndCuote == true)
                    {
                        // Strips every leading and trailing quote character, not just one pair.
                        result = result.TrimStart('\"').TrimEnd('\"');
                    }

                    return result;
                }
            }

            return string.Empty;
        }
        //---------------------------------------------------------------------------
        public static string PasteStrings(string pasted, string[] log)
        {
            foreach (string str in log)
            {
                // Every entry, the last included, is followed by a newline.
                pasted += str + '\n';
            }
            return pasted;
        }
        //---------------------------------------------------------------------------
        public static string PopDirectory(string directory)
        {
            // Example: a\b\c becomes a\b and c:\ becomes c:; with no backslash the input comes
            // back unchanged.
            int lastIndexBar = directory.LastIndexOf('\\');
            if (lastIndexBar >= 0)
            {
                return directory.Substring(0, lastIndexBar);
            }
            return directory;
        }
    }
}
