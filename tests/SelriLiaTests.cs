/*
 * Tests the shared library's contracts, debug and contract loggers, script commands, angles, view
 * models, a yes/no/cancel dialog, phone-home data, localized messages, file versions and view
 * offsets. Contract switches, the registered logger and the encrypter are process-wide statics.
 * The tests that change them restore the defaults in finally blocks. The debug-log test runs its
 * writes in a separate AppDomain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.Media3D;
using SelriLia;
using Xunit;

// Contract switches and registered loggers are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SelriLiaTests
{
    /// <summary>
    /// The logger keeps every message its base class passes through, so a test can count and read
    /// them.
    /// </summary>
    class RecordingLogger : CONTRACTS.Logger.ContractLoggerBase
    {
        public readonly List<string> Messages = new List<string>();
        protected override void vLogContractErrorMessage(string message) { Messages.Add(message); }
    }

    /// <summary>
    /// Reversing the text lets the test recover the plain message by reversing it again. The hex
    /// flag and the sweep count are ignored.
    /// </summary>
    class ReversingEncrypter : CONTRACTS.Encrypter.IRO
    {
        public string EncryptMessage(string input, bool isMessageHex, int numSweeps) { return new string(input.Reverse().ToArray()); }
    }

    [Fact]
    public void ContractFailuresReachTheRegisteredLoggerThroughTheEncrypterAndThrowOnlyWhenSwitchedOn()
    {
        var logger = new RecordingLogger();
        CONTRACTS.RegisterContractsLogger(logger);
        CONTRACTS.RegisterContractMessageEncrypter(new ReversingEncrypter());
        try
        {
            CONTRACTS.Assert(true, "never logged");
            CONTRACTS.Fail("first failure");
            Assert.Single(logger.Messages);
            // Assert.Single shows that a failure is logged even while contracts are off.
            string plain = new string(logger.Messages[0].Reverse().ToArray());
            Assert.StartsWith("Contract Failure: first failure", plain);

            // This is message 2. With contracts on, the failed Assert logs message 3 and throws,
            // and AssertWarn logs message 4 without throwing. Once throwing is switched off, Fail
            // logs message 5 only.
            CONTRACTS.AssertWarn(false, "a warning");
            CONTRACTS.SetIsOn(true);
            Assert.Throws<InvalidOperationException>(() => CONTRACTS.Assert(false, "on"));
            CONTRACTS.AssertWarn(false, "warnings stay off");
            CONTRACTS.SetThrowWhenContractsAreOn(false);
            CONTRACTS.Fail("logged, not thrown");
            Assert.Equal(5, logger.Messages.Count);
        }
        finally
        {
            // The defaults are restored so later tests see contracts off, throwing on, and no
            // encrypter or logger.
            CONTRACTS.SetIsOn(false);
            CONTRACTS.SetThrowWhenContractsAreOn(true);
            CONTRACTS.RegisterContractMessageEncrypter(null);
            CONTRACTS.RegisterContractsLogger(null);
        }
    }

    /// <summary>
    /// MarshalByRefObject keeps the call running inside the other domain, and only the bool crosses
    /// back.
    /// </summary>
    public class LogWriter : MarshalByRefObject
    {
        /// <summary>With debug logging keyed on and Log.txt a folder: whether another thread's write returns after a failed one.</summary>
        public bool AnotherWriteReturnsAfterAFailedOne(string iConfig)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", iConfig);
            // Making Log.txt a directory causes every write to the log file to fail.
            Directory.CreateDirectory(Path.Combine(iConfig, "IxlaTor", "Log.txt"));
            File.WriteAllText(Path.Combine(iConfig, "IxlaTor", ".logging.c3dkey"), "<DEBUG_LOGGING_KEY>", Encoding.Unicode);
            Assert.ThrowsAny<Exception>(() => DebugLogger.WriteTo("first"));
            var other = new Thread(() => { try { DebugLogger.WriteTo("second"); } catch (Exception) { } });
            other.Start();
            // Join returns false if the second write still blocks after 5 seconds, which means the
            // failed write kept the lock.
            return other.Join(5000);
        }
    }

    [Fact]
    public void AFailedDebugLogWriteReleasesTheLogLock()
    {
        // The variable is process-wide, so its old value is put back afterwards.
        string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        string config = Path.Combine(Path.GetTempPath(), "debuglog-" + Guid.NewGuid());
        try
        {
            Assert.True(TestSupport.InOwnDomain<LogWriter, bool>(AppDomain.CurrentDomain.BaseDirectory, writer => writer.AnotherWriteReturnsAfterAFailedOne(config)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(config, true);
        }
    }

    [Fact]
    public void TheContractLoggerStopsRepeatingAMessageAfterAHundredCopies()
    {
        var logger = new RecordingLogger();
        // After 150 copies of one message, 100 are recorded, and the 100th says the message will
        // not be logged again. A different message still goes through, for 101 in all.
        for (int i = 0; i < 150; i++) logger.LogError("same");
        logger.LogError("other");
        Assert.Equal(101, logger.Messages.Count);
        Assert.Contains("will not be logged again", logger.Messages[99]);
        Assert.Equal("other", logger.Messages[100]);
    }

    /// <summary>
    /// Licensed is static, so the test resets it in finally. Times defaults to 1, which the
    /// one-argument call relies on.
    /// </summary>
    class GreetCommand : Command.Base
    {
        public static bool Licensed = true;
        public GreetCommand() : base("Greet") { }
        [Command.PropertyAttribute] public string Who { get; private set; }
        [Command.PropertyAttribute(true)] public int Times { get; private set; } = 1;
        protected override void vInitialize() { var s = CreateSignature(); s.AddArg("Who"); s.AddArg("Times"); }
        protected override void vExecute() { SetReturnValue(string.Concat(Enumerable.Repeat("hi " + Who + ";", Times))); }
        protected override bool vIsLicensedToExecute() { return Licensed; }
    }

    [Fact]
    public void ScriptCommandsAreRegisteredCreatedByNameGivenArgumentsAndExecuted()
    {
        Command.Manager.I manager = Command.Manager.Create();
        var announced = new List<string>();
        manager.SetOnNewCommandRegistered(announced.Add);
        // Registration passes the command's name to the callback.
        manager.Add(() => new GreetCommand());
        Assert.Equal(new[] { "Greet" }, announced);
        Assert.Equal(new[] { "Greet" }, manager.GetCommandNames());

        Command.I command = manager.CreateCommand("Greet");
        // The text "2" converts to the int Times, giving two greetings.
        Assert.True(command.TrySetArgs(new[] { WeakValue.Create("Ann"), WeakValue.Create("2") }));
        Assert.Equal("hi Ann;hi Ann;", command.Execute().ReturnValue);

        Command.I withDefault = manager.CreateCommand("Greet");
        // Zero arguments or three arguments both fail against the single signature. One argument
        // fits, and Times keeps 1.
        Assert.False(withDefault.TrySetArgs(new WeakValue.I[0]));
        Assert.False(withDefault.TrySetArgs(new[] { WeakValue.Create("a"), WeakValue.Create(1), WeakValue.Create(2) }));
        Assert.True(withDefault.TrySetArgs(new[] { WeakValue.Create("Bo") }));
        GreetCommand.Licensed = false;
        // An unlicensed command runs without error but leaves no return value.
        try { Assert.Null(withDefault.Execute().ReturnValue); }
        finally { GreetCommand.Licensed = true; }
        Assert.Equal("hi Bo;", withDefault.Execute().ReturnValue);
    }

    class ScaleCommand : Command.Base
    {
        public ScaleCommand() : base("Scale") { }
        [Command.PropertyAttribute(true)] public double Factor { get; private set; }
        [System.ComponentModel.Description("a preset's name")] [Command.PropertyAttribute(true)] public string Preset { get; private set; }
        /// <summary>
        /// The command has two one-argument signatures, tried in this order.
        /// </summary>
        protected override void vInitialize() { CreateSignature().AddArg("Factor"); CreateSignature().AddArg("Preset"); }
        protected override void vExecute() { SetReturnValue(Preset ?? Factor.ToString()); }
        protected override bool vIsLicensedToExecute() { return true; }
    }

    [Fact]
    public void AnArgumentThatIsNoNumberFallsThroughToTheNextSignatureAndOtherAttributesAreSkipped()
    {
        Command.I command = new ScaleCommand();
        // "wide" cannot become a double, so the Factor signature fails and the Preset signature
        // takes the value. The Description attribute on Preset does not get in the way.
        Assert.True(command.TrySetArgs(new[] { WeakValue.Create("wide") }));
        Assert.Equal("wide", command.Execute().ReturnValue);
    }

    [Fact]
    public void ZeroConvertsBetweenDegreesAndRadiansWithoutAContractFailure()
    {
        var logger = new RecordingLogger();
        CONTRACTS.RegisterContractsLogger(logger);
        try
        {
            Assert.Equal(0, new Angle(0, Angle.Unit.DEGREES).GetValueIn(Angle.Unit.RADIANS));
            Assert.Equal(0, new Angle(0, Angle.Unit.RADIANS).GetValueIn(Angle.Unit.DEGREES));
            // Converting zero either way logs no contract message.
            Assert.Empty(logger.Messages);
        }
        finally
        {
            CONTRACTS.RegisterContractsLogger(null);
        }
    }

    [Fact]
    public void AViewModelCallsItsChangeCallbackOnlyWhenItsStateChanges()
    {
        bool enabled = true;
        int changes = 0;
        ValneZa.ExecutableItem.I item = ValneZa.ExecutableItem.Create(ControlInfo.Create("ID_ITEM", "Item", "Item"), () => { });
        item.SetIsEnabledMethod(() => enabled);
        item.SetOnChangedMethod(() => changes++);
        // Setting the state first makes it match the model, so the first refresh finds no change
        // and returns false without a callback.
        item.SetIsEnabled(true);
        Assert.False(item.RefreshFromModel());
        Assert.Equal(0, changes);
        enabled = false;
        Assert.True(item.RefreshFromModel());
        Assert.Equal(1, changes);

        // A swappable wrapper answers defaults before its first refresh.
        var swappable = DialogItemViewModel.Swappable<ValneZa.ExecutableItem.I>.Create(() => item);
        Assert.False(swappable.IsToolTipNecessary);
    }

    [Fact]
    public void TheYesNoCancelMessageAnswersDoNotShowAgainForATickedBox()
    {
        // The out values start opposite to what is expected, which proves the call writes all
        // three.
        foreach (bool ticked in new[] { true, false })
        {
            bool canceled = true, yes = !ticked, doNotShowAgain = !ticked;
            TestSupport.AnswerWindows(() => PopupMessenger.ShowDialogWithYesNoCancelButtons("Keep?", "Verity", "Do not show this again", out canceled, out yes, out doNotShowAgain), dialog =>
            {
                dialog.Controls.OfType<System.Windows.Forms.CheckBox>().Single().Checked = ticked;
                // Ticking the box pairs with Yes, and leaving it clear pairs with No. Either way
                // the dialog is not cancelled.
                dialog.DialogResult = ticked ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.No;
            });
            Assert.Equal(new[] { false, ticked, ticked }, new[] { canceled, yes, doNotShowAgain });
        }
    }

    [Fact]
    public void PhoneHomeDataKeepsTheFirstValueOfAKeyAndComparesNestedData()
    {
        PhoneHomeData.I features = PhoneHomeData.Create();
        features.AddDataIdValuePair(PhoneHomeData.DataId.FeatureName, "Core");
        PhoneHomeData.I data = PhoneHomeData.Create();
        data.AddDataIdValuePair(PhoneHomeData.DataId.ExpirationDate, "2027-01-01");
        // A second value for the same key is ignored, and the first one stays.
        data.AddDataIdValuePair(PhoneHomeData.DataId.ExpirationDate, "2099-01-01");
        data.AddDataIdValuePair(PhoneHomeData.DataId.ListOfKnownFeatures, features);

        Assert.Equal("2027-01-01", data.GetStringData(PhoneHomeData.DataId.ExpirationDate));
        Assert.Equal(PhoneHomeData.DataType.DictionaryType, data.GetDataTypeIDFor(PhoneHomeData.DataId.ListOfKnownFeatures));

        PhoneHomeData.I other = PhoneHomeData.Create();
        other.AddDataIdValuePair(PhoneHomeData.DataId.ExpirationDate, "2027-01-01");
        PhoneHomeData.I otherFeatures = PhoneHomeData.Create();
        otherFeatures.AddDataIdValuePair(PhoneHomeData.DataId.FeatureName, "Maintenance");
        other.AddDataIdValuePair(PhoneHomeData.DataId.ListOfKnownFeatures, otherFeatures);
        // The two sets differ only in the nested feature name, so Equals must compare nested data.
        // The cast picks the IRO overload.
        Assert.False(data.Equals((PhoneHomeData.IRO)other));
    }

    [Fact]
    public void LocalizedMessagesJoinTheirPartsAndAreEmptyOnlyWithoutContent()
    {
        MessageLocalized.I message = MessageLocalized.Create(MessageLocalized.Component.LocalizableString.Create("Points: "));
        // The 42 appears as it is, and the unlocalizable text is appended verbatim.
        message.Add(MessageLocalized.Component.IntegerComponent.Create(42, 100));
        message.AddUnLocalizable(" (scan.rcs)");
        Assert.Equal("Points: 42 (scan.rcs)", message.GetDisplayMessage());
        Assert.False(message.IsEmpty());

        Assert.True(MessageLocalized.Create().IsEmpty());
        // A message whose only part is empty text also counts as empty.
        MessageLocalized.I blank = MessageLocalized.Create(MessageLocalized.Component.StringVerbatim.Create(""));
        Assert.True(blank.IsEmpty());
    }

    [Fact]
    public void VersionsCompareByTheFirstDifferingComponent()
    {
        // The second component decides here, 0 against 1, so the later 9 and 7 do not matter.
        FileVersion.IRO older = FileVersion.Create(2020, 0, 9, 7);
        FileVersion.IRO newer = FileVersion.Create(2020, 1, 0, 0);
        Assert.True(older.IsLessThanOrEqualTo(newer));
        Assert.False(older.IsGreaterThanOrEqualTo(newer));
        Assert.True(newer.IsGreaterThanOrEqualTo(FileVersion.Create(2020, 1, 0, 0)));
        // Comparing with null gives null rather than true or false.
        Assert.Null(older.IsLessThanOrEqualTo(null));
        Assert.Equal("2020.0.9.7", older.GetHumanReadableVersionString());
        Assert.Null(FileVersion.TryCreate("/no/such/file.dll"));
    }

    [Fact]
    public void ViewInfoAddsTheOffsetToPositionsButNotToTheLookDirection()
    {
        // The first point becomes the focal point and the second the position. Their difference,
        // (0,0,10), is the look direction, and its length 10 is the focal length.
        View3DInfo.I view = View3DInfo.CreateViewInfoFromNavisworksData(
            new Point3D(0, 0, 10), new Point3D(0, 0, 0), false, 3.0, 4.0, new Vector3D(0, 1, 0));
        // The offset moves positions along X by 100.
        view.SetOffset(new Point3D(100, 0, 0));

        Assert.Equal(new Point3D(100, 0, 10), view.GetFocalPoint());
        Assert.Equal(new Vector3D(0, 0, 10), view.GetLookDirection());
        Assert.Equal(10, view.GetFocalLength());
        Assert.Equal(View3DInfo.ViewMode.Perspective, view.GetCurrentViewMode());
        // The orthographic view width comes from the 4.0 argument.
        Assert.Equal(4.0, view.GetSizeOfViewAtFocalDistance(View3DInfo.ViewMode.Orthographic).Width);

        view.SetIgnoreOffset(true);
        Assert.Equal(new Point3D(0, 0, 0), view.GetPosition());
        // The copy keeps the ignore setting it had when copied, so switching the original back
        // does not add the offset to the copy.
        View3DInfo.I copy = view.GetCopy();
        view.SetIgnoreOffset(false);
        Assert.Equal(new Point3D(0, 0, 10), copy.GetFocalPoint());
    }
}
