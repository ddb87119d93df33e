/*
 * Checks that the custom-property codec encodes only the top-level keys passed to Encode and that
 * decoding the JSON gives back an equal data set. The round trip includes a nested feature set and
 * a value with embedded quotes. IssueDate is added but not listed, so the expected set leaves it
 * out. The codec version is also checked to be 2.
 */
using NorvoRa;
using SelriLia;
using Xunit;

public class NorvoRaTests
{
    [Fact]
    public void TheCodecRoundTripsNestedDataForTheChosenTopLevelKeys()
    {
        PhoneHomeData.I features = PhoneHomeData.Create();
        features.AddDataIdValuePair(PhoneHomeData.DataId.FeatureName, "Verity \"Core\"");
        PhoneHomeData.I data = PhoneHomeData.Create();
        data.AddDataIdValuePair(PhoneHomeData.DataId.LicenseType, "Perpetual");
        data.AddDataIdValuePair(PhoneHomeData.DataId.ListOfKnownFeatures, features);
        data.AddDataIdValuePair(PhoneHomeData.DataId.IssueDate, "left out");

        string json = RevulyticsCustomPropertyCodec.Encode(
            new[] { PhoneHomeData.DataId.LicenseType, PhoneHomeData.DataId.ListOfKnownFeatures }, data);
        PhoneHomeData.IRO decoded = RevulyticsCustomPropertyCodec.Decode(json);

        PhoneHomeData.I expected = PhoneHomeData.Create();
        expected.AddDataIdValuePair(PhoneHomeData.DataId.LicenseType, "Perpetual");
        expected.AddDataIdValuePair(PhoneHomeData.DataId.ListOfKnownFeatures, features);
        Assert.True(expected.Equals(decoded));
        Assert.Equal(2, RevulyticsCustomPropertyCodec.GetVersion());
    }
}
