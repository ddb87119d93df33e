namespace ValneZa
{
    public static class NullableDoubleExtensions
    {
        /// <summary>The larger of the value and iCandidate; iCandidate when there is no value yet.</summary>
        public static double? UpdateToLargestValue(this double? iValue, double iCandidate)
        {
            if (!iValue.HasValue || iCandidate > iValue.Value)
            {
                return iCandidate;
            }
            return iValue;
        }
    }
}
