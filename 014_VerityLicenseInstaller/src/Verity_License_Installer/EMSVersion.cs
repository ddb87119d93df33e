/*
 * Parses a dotted version string into a list of integers and compares two versions part by part
 * with >= and <=. The first part that differs decides the result; equal parts carry on to the
 * next. Only the length of the shorter list is compared, so "1.2" and "1.2.5" satisfy both
 * operators. If either version has no parts, both operators return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verity_License_Installer
{
    class EMSVersion
    {

        public EMSVersion(string iVersionString)
        {
            {
                char[] tSeparator = new char[] { '.' };
                // RemoveEmptyEntries drops empty segments, so "1..2" parses as [1, 2]. A null
                // string throws on Split.
                var tParts = iVersionString.Split(tSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in tParts)
                {
                    // A non-numeric part such as "2a" makes Convert.ToInt32 throw FormatException,
                    // so the constructor fails.
                    mVersionNumberList.Add(Convert.ToInt32(item));
                }
            }
        }
        public static bool operator >=(EMSVersion iVersion1, EMSVersion iVersion2)
        {
            bool tSucceeded = false;
            var tCount = Math.Min(iVersion1.mVersionNumberList.Count, iVersion2.mVersionNumberList.Count);

            // Compares numerically, not as text. "1.3" against "1.10" compares 3 with 10, so the
            // first version is lower.
            for (int i = 0; i < tCount; i++)
            {
                var t1 = iVersion1.mVersionNumberList[i];
                var t2 = iVersion2.mVersionNumberList[i];
                if (t1 > t2)
                {
                    tSucceeded = true;
                    break;

                }
                else if (t1 < t2)
                {
                    tSucceeded = false;
                    break;
                }
                else
                {
                    tSucceeded = true;
                }
            }
            return tSucceeded;
        }
        /// <summary>
        /// Mirror of &gt;=. For "2.1" &lt;= "1.9", the first parts are 2 and 1, so the loop stops
        /// at once and returns false.
        /// </summary>
        public static bool operator <=(EMSVersion iVersion1, EMSVersion iVersion2)
        {
            bool tSucceeded = false;
            var tCount = Math.Min(iVersion1.mVersionNumberList.Count, iVersion2.mVersionNumberList.Count);

            for (int i = 0; i < tCount; i++)
            {
                var t1 = iVersion1.mVersionNumberList[i];
                var t2 = iVersion2.mVersionNumberList[i];
                if (t1 > t2)
                {
                    tSucceeded = false;
                    break;
                }
                else if (t1 < t2)
                {
                    tSucceeded = true;
                    break;

                }
                else
                {
                    tSucceeded = true;
                }
            }
            return tSucceeded;
        }

        private List<int> mVersionNumberList = new List<int>();
    }
}
