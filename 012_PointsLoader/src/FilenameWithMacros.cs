using SelriLia;

namespace PointsLoader
{
    /// <summary>
    /// Helpers for substituting macro tokens in output file names; a name without the macro is
    /// reported by a false return, not an exception.
    /// </summary>
    public static class FilenameWithMacros
    {
        /// <summary>
        /// Attempts to replace the file counter macro, "$Counter$" 
        /// 
        /// If there are any other supported macros in the Filename, then
        ///   this method should be called as the last step, since any 
        ///      name modifications this method makes will replace the original filename.
        /// </summary>
        /// <param name="iFilenameWithMacro"></param>
        /// <param name="iStringToReplaceMacroWith"></param>
        /// <param name="oFinalString"></param>
        /// <returns></returns>
        public static bool TryReplaceFileCounterMacro(
            string iFilenameWithMacro,
            string iStringToReplaceMacroWith,
            out string oFinalString)
        {
            // Delegates with the fixed "$Counter$" token, so the counter rule matches every other
            // macro replacement.
            return TryReplaceMacro(
                iFilenameWithMacro,
                "$Counter$",
                iStringToReplaceMacroWith,
                out oFinalString);
           
        }

        /// <summary>
        /// An attempt, used my call sites, to standardize processing 
        /// of macros in a MELROZO file name (or extension)
        /// 
        /// Attempts to create a new string without the macro correcly replacing it with some other string.
        /// If the expression does not contain the macro, returns false w/o changing anything
        /// else, it replaces.
        /// </summary>
        /// <param name="iFilenameWithMacro"></param>
        /// <param name="iStringToReplaceMacroWith"></param>
        /// <param name="oFinalString"></param>
        /// <returns>True if the macro is valid and appears in the filename <code>iFilenameWithMacro</code></returns>
        public static bool TryReplaceMacro(
            string iFilenameWithMacro,
            string iMacroToReplace,
            string iStringToReplaceMacroWith, 
            out string oFinalString)
        {
            // On every false path the out value is string.Empty, never the input, so callers must
            // keep their own copy of the original name.
            bool ret = false;

            if (!string.IsNullOrEmpty(iFilenameWithMacro))  // no worries null is also good.
            {
                // Contains and Replace are ordinal and case-sensitive, so "$counter$" is not
                // treated as the macro.
                ret = iFilenameWithMacro.Contains(iMacroToReplace);

                if (ret)
                {
                    // Replaces every occurrence, not just the first: "a$Counter$b$Counter$" with
                    // "7" gives "a7b7".
                    oFinalString = iFilenameWithMacro.Replace(iMacroToReplace, iStringToReplaceMacroWith);
                    // Replacing the macro with itself leaves the string unchanged and trips this
                    // assert.
                    CONTRACTS.Assert(oFinalString != iFilenameWithMacro, "no replace happened");
                }
                else
                {
                    oFinalString = string.Empty;
                }
            }
            else
            {
                oFinalString = string.Empty;
            }

            return ret;
        }
    }
}
