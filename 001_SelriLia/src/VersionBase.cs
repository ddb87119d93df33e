/*
 * Represents a version as a fixed-length sequence of integers and compares two versions component
 * by component. Both comparison methods share CompareTo. It first checks, through
 * AreObjectsInAGoodState, that the other version is a Base of the same subclass type with the same
 * component count, and returns null when it is not. The first differing component decides the
 * result, and fully equal versions compare true both ways.
 */
using System;
using System.Linq;

namespace SelriLia
{
    /// <summary>
    /// This namespace is meant to remove repetitive code from deriving version information.
    /// </summary>
    public static class VersionBase
    {
        /// <summary>
        /// This is the base for versioning.
        /// </summary>
        public abstract class Base : IRO
        {
            /// <summary>
            /// A copy of the constructor's array, so later changes to the caller's array do not
            /// affect this version.
            /// </summary>
            int[] mIntArray;

            /// <summary>
            /// The subclass decides whether the other version is the same kind; a false result
            /// makes both comparisons return null.
            /// </summary>
            protected abstract bool vIsSameType(IRO iOtherVersion);

            readonly int mNumberOfIntsInArray = 0;

            /// <summary>
            /// numberOfIntsInArray must equal iArrayOfInts.Length; otherwise CONTRACTS.Fail is
            /// reported and no components are copied.
            /// </summary>
            public Base(int numberOfIntsInArray, int[] iArrayOfInts)
            {
                if (iArrayOfInts.Length == numberOfIntsInArray)
                {
                    mNumberOfIntsInArray = numberOfIntsInArray;
                    mIntArray = new int[mNumberOfIntsInArray];
                    for (int lIndex = 0; lIndex < mNumberOfIntsInArray; lIndex++)
                    {
                        mIntArray[lIndex] = iArrayOfInts[lIndex];
                    }
                }
                else
                {
                    CONTRACTS.Fail("number Of Ints is not what you input");
                }
            }

            /// <summary>
            /// Test to see if the two objects are in a good state.
            /// </summary>
            /// <param name="iOtherVersion">The other version object</param>
            /// <returns>True if in a good state</returns>
            bool AreObjectsInAGoodState(IRO iOtherVersion)
            {
                // A null other version yields false without reporting a failure, unlike the checks
                // that follow.
                if (iOtherVersion == null)
                {
                    return false;
                }

                Base lOtherAsBase = iOtherVersion as Base;
                if (lOtherAsBase == null)
                {
                    CONTRACTS.Fail("bad cast!");
                    return false;
                }

                bool isSame = vIsSameType(iOtherVersion);
                if (!isSame)
                {
                    CONTRACTS.Fail("the types are not the same");
                    return false;
                }
                // Both arrays are checked against this object's count, so versions with different
                // component counts never compare.
                if (lOtherAsBase.mIntArray.Length != mNumberOfIntsInArray)
                {
                    CONTRACTS.Fail("not the correct number of values");
                    return false;
                }
                if (mIntArray.Length != mNumberOfIntsInArray)
                {
                    CONTRACTS.Fail("not the correct number of values");
                    return false;
                }

                return true;
            }

            public bool? IsLessThanOrEqualTo(IRO iOtherVersion)
            {
                // Strict less-than is enough, because CompareTo skips equal components and treats
                // full equality as true.
                Func<int, int, bool> lDecisionFunction = (iThisInt, iOtherInt) =>
                {
                    return iThisInt < iOtherInt;
                };
                return CompareTo(iOtherVersion, lDecisionFunction);
            }
            bool? CompareTo(IRO iOtherVersion, Func<int, int, bool> decisionFunction)
            {
                bool? result = false;
                if (AreObjectsInAGoodState(iOtherVersion) == false)
                {
                    result = null;
                }
                else
                {

                    Base lOtherAsBase = iOtherVersion as Base;

                    // Stays null while components match. Example: comparing 2.3.1 with 2.4.0
                    // matches at index 0, then 3 against 4 decides at index 1, so
                    // IsLessThanOrEqualTo gives true and IsGreaterThanOrEqualTo gives false; index
                    // 2 is never read.
                    bool? comparisonResult = null;
                    for (int lIndex = 0; lIndex < mNumberOfIntsInArray; lIndex++)
                    {
                        Int32 lThisInt = mIntArray[lIndex];
                        Int32 lOtherInt = lOtherAsBase.mIntArray[lIndex];
                        if (lThisInt == lOtherInt)
                        {
                            // do nothing
                        }
                        else
                        {
                            if (decisionFunction.Invoke(lThisInt, lOtherInt))
                            {
                                comparisonResult = true;
                            }
                            else
                            {
                                comparisonResult = false;
                            }
                            break;
                        }
                    }
                    if (comparisonResult.HasValue)
                    {
                        result = comparisonResult.Value;
                    }
                    else
                    {
                        // No component differed, so the versions are equal, which satisfies both
                        // less-than-or-equal and greater-than-or-equal.
                        result = true;
                    }
                }
                return result;
            }

            public bool? IsGreaterThanOrEqualTo(IRO iOtherVersion)
            {
                Func<int, int, bool> lDecisionFunction = (iThisInt, iOtherInt) =>
                {
                    return iThisInt > iOtherInt;
                };
                return CompareTo(iOtherVersion, lDecisionFunction);
            }

            public string GetHumanReadableVersionString()
            {
                // Example: components {5, 1, 0} become "5.1.0". Trailing zeros are neither padded
                // nor trimmed.
                var lIntStrings = mIntArray.Select(x => x.ToString()).ToList();

                return String.Join(".", lIntStrings);
            }
        }

        /// <summary>
        /// The base.
        /// </summary>
        public interface IRO
        {
            /// <summary>
            /// Test whether this is less than or equal to another version
            /// </summary>
            bool? IsLessThanOrEqualTo(IRO iOtherVersion);

            /// <summary>
            /// Test whether this is greater than or equal to another version
            /// </summary>
            bool? IsGreaterThanOrEqualTo(IRO iOtherVersion);

            /// <summary>
            /// Get the human readable version string.
            /// </summary>
            string GetHumanReadableVersionString();
        }
    }
}
