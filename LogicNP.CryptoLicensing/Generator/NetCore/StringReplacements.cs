/*
 * Expands %keyword% tokens in a string using a table filled by SetReplacement, where each keyword
 * maps to either a fixed string or a ReplacementDelegate. GetReplacedString scans for pairs of
 * percent signs and asks TryGetKeywordValue about each enclosed name. That lookup tries the exact
 * name first; for a name of the form prefix:suffix, it then tries a delegate stored under the
 * prefix and passes it the suffix. Tokens that cannot be resolved are copied through unchanged.
 */
using System;
using System.Collections;
using System.Text;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class StringReplacements
    {
        /// <summary>
        /// Keyed by keyword and compared case-sensitively; values are strings or
        /// ReplacementDelegate instances.
        /// </summary>
        private Hashtable m_replacementTable;

        public StringReplacements()
            : base()
        {
            m_replacementTable = new Hashtable();
        }

        internal string GetReplacedString(string sourceString)
        {
            if (String.IsNullOrEmpty(sourceString))
            {
                return sourceString;
            }
            StringBuilder result = new StringBuilder(sourceString.Length * 2);
            int spos = 0;
            while (spos < sourceString.Length)
            {
                int startIndex = sourceString.IndexOf('%', spos);
                if (startIndex == -1)
                {
                    result.Append(sourceString.Substring(spos));
                    break;
                }
                // A lone % with no closing partner ends the scan and copies the rest verbatim, so
                // "50% off" comes back unchanged.
                int endIndex = sourceString.IndexOf('%', startIndex + 1);
                if (endIndex == -1)
                {
                    result.Append(sourceString.Substring(spos));
                    break;
                }
                if (startIndex > spos)
                {
                    result.Append(sourceString.Substring(spos, startIndex - spos));
                }
                String keyword = sourceString.Substring(startIndex + 1, endIndex - startIndex - 1);
                String keywordValue;
                // A resolved token is replaced together with both of its percent signs, and
                // scanning resumes after the closing one.
                if (TryGetKeywordValue(keyword, out keywordValue))
                {
                    result.Append(keywordValue);
                    spos = endIndex + 1;
                    continue;
                }
                // For an unknown keyword, the opening % and the name are copied but not the
                // closing %, and scanning restarts at that closing % so it can open the next
                // token: for "a%x%b%" with only b defined, the result is "a%x" followed by b's
                // value.
                result.Append(sourceString.Substring(startIndex, endIndex - startIndex));
                spos = endIndex;
            }
            return (result.ToString());
        }

        internal void SetReplacement(string keyword, object value)
        {
            // Overwrites any existing entry for the keyword.
            m_replacementTable[keyword] = value;
        }

        /// <summary>
        /// Exceptions from the lookup or from a delegate are swallowed and reported as false with a
        /// null value.
        /// </summary>
        internal bool TryGetKeywordValue(string keyword, out string keywordValue)
        {
            try
            {
                Object keywordObject = m_replacementTable[keyword];
                if (keywordObject != null)
                {
                    ReplacementDelegate replacementDelegate = keywordObject as ReplacementDelegate;
                    if (replacementDelegate != null) // Is Delegate
                    {
                        keywordValue = replacementDelegate(String.Empty); // Pass Empty Keyword Suffix
                        return (true); // Succeeded
                    } // Is Delegate
                    // A stored value that is neither a delegate nor a string yields null with
                    // success, and appending null adds nothing, so the token simply disappears.
                    keywordValue = keywordObject as String;
                    return (true); // Succeeded
                } // Found Exact Keyword
                int suffixDelim = keyword.IndexOf(':');
                // suffixDelim > 0 requires a non-empty prefix, and only the first colon splits, so
                // "date:a:b" passes "a:b" to the delegate stored under "date". A plain string
                // stored under the prefix is not used here.
                if (suffixDelim > 0)
                {
                    String keywordPrefix = keyword.Substring(0, suffixDelim);
                    ReplacementDelegate replacementDelegate = m_replacementTable[keywordPrefix] as ReplacementDelegate;
                    if (replacementDelegate != null)
                    {
                        keywordValue = replacementDelegate(keyword.Substring(suffixDelim + 1));
                        return (true); // Succeeded
                    }
                } // Contains Keyword Suffix
            }
            catch { }
            keywordValue = null;
            return (false);
        }
    }
}
