/*
 * Checks the bridge that sends licence data as an SDK event. The SDK's event log is pointed at a
 * temp file through an environment variable, and its tab-separated lines are read back. The first
 * test initializes the bridge and calls the phone-home manager three times: with no data, with
 * data, and again with data. The second test drives the SDK directly and checks that null fields
 * come out as empty text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NorvoRa;
using SelriLia;
using ValneZa;
using Xunit;

public class RevulyticsBridgeTests
{
    /// <summary>
    /// These ids are added in this order, and the event's pair names must follow the same order.
    /// </summary>
    static readonly PhoneHomeData.DataId[] Sent =
    {
        PhoneHomeData.DataId.RngSeed, PhoneHomeData.DataId.LicenseType, PhoneHomeData.DataId.ExpirationDate,
        PhoneHomeData.DataId.CheckCode, PhoneHomeData.DataId.CheckCodeMustEqual, PhoneHomeData.DataId.EncodingKey,
        PhoneHomeData.DataId.EncodingKeyMustEqual,
    };

    // A field of the SDK stand-in's event log (stubs/README.md): \\, \t, \r and \n stand for \, TAB, CR and LF.
    static string Unescape(string field)
    {
        // Any escaped character other than t, r and n maps to itself. The regex scans left to
        // right, so a doubled backslash followed by t gives a literal backslash and t rather than
        // a TAB.
        return Regex.Replace(field, @"\\(.)", m => m.Value == @"\t" ? "\t" : m.Value == @"\r" ? "\r" : m.Value == @"\n" ? "\n" : m.Groups[1].Value);
    }

    // The licence stand-ins refuse, so the test calls the dispatch the product makes behind the licence
    // check. The SDK is started once per process and stopped after the upload, so every call is here.
    [Fact]
    public void InitializeRegistersTheCallerThatSendsTheLicenceDataAsOneLicenseCheckEventOncePerProcess()
    {
        string dir = Path.Combine(Path.GetTempPath(), "phonehome-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        string log = Path.Combine(dir, "events.tsv");
        string config = Path.Combine(dir, "ruiconfig.xml");
        PhoneHomeData.I data = PhoneHomeData.Create();
        // Each value carries quotes, for example value 0 "RngSeed", so the codec's escaping is
        // exercised.
        for (int i = 0; i < Sent.Length; i++) data.AddDataIdValuePair(Sent[i], "value " + i + " \"" + Sent[i] + "\"");

        Environment.SetEnvironmentVariable("VERITY_RUISDK_EVENT_LOG", log);
        try
        {
            RevulyticsBridge.DllMain.Initialize();
            var manager = new PhoneHomeCallerManager();

            // Null data writes no event and does not use up the single upload, because the next
            // call still sends one.
            manager.PhoneHome(null, config, VerityCore.VerityProduct.SingletonInstance);
            Assert.False(File.Exists(log));

            manager.PhoneHome(data, config, VerityCore.VerityProduct.SingletonInstance);
            // Each line is split on TAB before unescaping, so an escaped TAB inside a value cannot
            // split a field.
            string[] fields = Assert.Single(File.ReadAllLines(log)).Split('\t').Select(Unescape).ToArray();
            // The category and name come first, followed by a Version pair whose value matches the
            // codec version.
            Assert.Equal(new[] { "License", "Check", "Version", "2" }, fields.Take(4));
            // From field 4 on, pair names sit at even offsets and their values at odd ones.
            Assert.Equal(Sent.Select(id => id.ToString()), fields.Skip(4).Where((f, i) => i % 2 == 0));
            PhoneHomeData.I decoded = PhoneHomeData.Create();
            foreach (string value in fields.Skip(5).Where((f, i) => i % 2 == 0))
            {
                // Each value is separate codec text that holds exactly one key. Rebuilding the set
                // from these values must give back the original data.
                PhoneHomeData.IRO one = RevulyticsCustomPropertyCodec.Decode(value);
                PhoneHomeData.DataId id = Assert.Single(one.GetKeys());
                decoded.AddDataIdValuePair(id, one.GetStringData(id));
            }
            Assert.True(data.Equals(decoded));

            // The SDK stays stopped after the first upload: a later call sends nothing.
            manager.PhoneHome(data, config, VerityCore.VerityProduct.SingletonInstance);
            Assert.Single(File.ReadAllLines(log));
        }
        finally
        {
            // The variable is process-wide, so it is cleared even when an assert fails.
            Environment.SetEnvironmentVariable("VERITY_RUISDK_EVENT_LOG", null);
        }
    }

    [Fact]
    public void TheSdkTracksNullExceptionFieldsAndNullPairValuesAsEmptyText()
    {
        string log = Path.Combine(Path.GetTempPath(), "rui-events-" + Guid.NewGuid() + ".tsv");
        Environment.SetEnvironmentVariable("VERITY_RUISDK_EVENT_LOG", log);
        try
        {
            using (var sdk = new RUISDK_5_5_1.RUISDK(false, Path.GetDirectoryName(typeof(RevulyticsBridge.DllMain).Assembly.Location)))
            {
                Assert.Equal(RUISDK_5_5_1.RUIResult.result_ok, sdk.CreateConfig(Path.ChangeExtension(log, ".xml"), "product", "Verity", "127.0.0.1", 1, "", false, false));
                Assert.Equal(RUISDK_5_5_1.RUIResult.result_ok, sdk.StartSDK());
                Assert.Equal(RUISDK_5_5_1.RUIResult.result_ok, sdk.TrackException(new RUISDK_5_5_1.RUIExceptionEvent("Scan", "Load", "failed", null)));
                Assert.Equal(RUISDK_5_5_1.RUIResult.result_ok, sdk.TrackEventCustom("Scan", "Loaded", new List<RUISDK_5_5_1.RUINameValuePair> { new RUISDK_5_5_1.RUINameValuePair("Points", null) }));
            }
            // A null stack trace and a null pair value each leave an empty last field after the
            // final TAB.
            Assert.Equal(new[] { "Exception\tScan\tmethodName\tLoad\texceptionMessage\tfailed\tstackTrace\t", "Scan\tLoaded\tPoints\t" }, File.ReadAllLines(log));
        }
        finally
        {
            Environment.SetEnvironmentVariable("VERITY_RUISDK_EVENT_LOG", null);
            File.Delete(log);
        }
    }
}
