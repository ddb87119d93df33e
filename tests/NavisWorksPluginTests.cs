using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using GateKeeper;
using NavisWorksPlugin;
using NavisWorksPlugin.SharedCode;
using NavisWorksServices;
using NavisWorksServices.SharedCode;
using SelriLia;
using ValneZa;
using VerityCore;
using Xunit;
using Nw = Autodesk.Navisworks.Api;

// 015: the licence stand-ins refuse, so the commands' own work is run behind the licence
// check, through the binders the product's host view models make (as NavisworksButtonPressExecutioner
// does after its gate); the refusal itself is driven through the plug-in's entries.
[Collection("Navisworks host")]
public class NavisWorksPluginTests : IDisposable
{
    private const string LicenceMessage = "Verity: There was no key found.";
    private readonly string mDir = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));

    public NavisWorksPluginTests()
    {
        Directory.CreateDirectory(mDir);
        File.WriteAllText(Path.Combine(mDir, "site.json"), NavisWorksServicesTests.Model);
        Nw.Application.Automation.OpenFile(Path.Combine(mDir, "site.json"));
    }

    public void Dispose()
    {
        foreach (FormView console in Application.OpenForms.OfType<FormView>().ToList())
            console.Close();
        Directory.Delete(mDir, true);
    }

    /// <summary>The product as the plug-in makes it: its controller bound to it and the host's queries.</summary>
    private static Product.I MakeProduct()
    {
        Product.I product = null;
        VerityProduct.CreateOrGetApplicationControllerSingleton(ref product, false, HostPluginQueriesNavisworks.Create(() => VerityProduct.SingletonInstance), false);
        return product;
    }

    /// <summary>A button press past the licence gate: the binder that takes the name runs its view model.</summary>
    private static void Press(Product.I iProduct, string iName)
    {
        ApplicationController.SingletonInstance.AddView(new FormView());
        HostToolbarButtonViewModel.I button = iProduct.GetHostViewModels().Values.Single(b => b.ViewModel.CreateBinding(HostExecutionBinderFactory.Create()).IsNameValid(iName));
        if (button.ShouldLoadHostDocument())
            iProduct.AddHostDocument(new NavisworksDocument(Nw.Application.ActiveDocument, iProduct));
        button.ViewModel.CreateBinding(HostExecutionBinderFactory.Create()).Execute(iName);
    }

    private static void Select(params Nw.ModelItem[] iItems)
    {
        Nw.Application.ActiveDocument.CurrentSelection.CopyFrom(iItems);
    }

    private static string[] Listed(FormView iConsole)
    {
        return ((ListView)iConsole.Controls["Items"]).Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
    }

    [Fact]
    public void OpenVerityShowsTheConsoleAndAddToVerityListsTheSelectionAboutShowsTheLicence()
    {
        Product.I product = MakeProduct();
        Assert.Same(VerityProduct.SingletonInstance, product);

        // The executioner finds the command and loads the host document, then the product's own gate
        // refuses: its licence message, and the command is not executed.
        Assert.Equal(new[] { LicenceMessage, "Verity: Command was not executed." }, TestSupport.MessageBoxes(() => NavisworksButtonPressExecutioner.Create(ValneZa.Registrationstrings.ApplicationStrings.OpenVerity).Execute(product)));
        Assert.DoesNotContain(Application.OpenForms.OfType<FormView>(), console => console.Visible);

        Press(product, "OpenVerity");
        FormView opened = Assert.Single(Application.OpenForms.OfType<FormView>());
        Assert.True(opened.Visible);
        Assert.Empty(Listed(opened));

        // Search tree: the selected body climbs to its first-level geometry node, the wall.
        Select(NavisWorksServicesTests.Item(0, "Wall 1", "Body"));
        Press(product, "c0_Concrete");
        Assert.Equal(new[] { "Wall 1 || Composite Object" }, Listed(opened));
        Select(NavisWorksServicesTests.Item(0, "Slab"), NavisWorksServicesTests.Item(0, "Wall 1", "Body"));
        Press(product, "subc0_Concrete");
        Assert.Equal(new[] { "Wall 1 || Composite Object", "Slab || Solid" }, Listed(opened));
        // Selected node: the body as selected.
        Select(NavisWorksServicesTests.Item(0, "Wall 1", "Body"));
        Press(product, "subc1_Concrete");
        Assert.Equal(new[] { "Wall 1 || Composite Object", "Slab || Solid", "Body || Solid" }, Listed(opened));
        Assert.Same(opened, Assert.Single(Application.OpenForms.OfType<FormView>()));

        Assert.Equal(new[] { "Verity: " + string.Join(Environment.NewLine, "Verity", "Version 2021.1", "Build 2021.1.0.0", "Verity is not active.") },
                     TestSupport.MessageBoxes(() => Press(product, "c2_Concrete")));
        Assert.DoesNotContain(product.GetHostViewModels().Values, button => button.ViewModel.CreateBinding(HostExecutionBinderFactory.Create()).IsNameValid("OpenRithm"));
    }

    [Fact]
    public void WithTheRefusedLicenceThePluginsEntriesShowTheLicenceMessageAndHelpBeforeTheFirstRun()
    {
        typeof(LicenseDialogs).GetField("sHasUnencryptWarningBeenShownBefore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        var handler = (NavisworksPluginCommandHandlerVerity)Nw.Application.Plugins.FindPlugin("NavisWorksPlugin.NavisworksPluginCommandHandlerVerity.OBDALIX").LoadPlugin();
        var titles = new Dictionary<string, string>
        {
            { "OpenVerity", "Open Verity" }, { "c0_Concrete", "Add to Verity (Search Tree)" }, { "subc0_Concrete", "Add to Verity (Search Tree)" },
            { "subc1_Concrete", "Add to Verity (Selected Node)" }, { "AlrinorLicenseServer", "License Server" }, { "c2_Concrete", "About" },
        };
        string[] commands = typeof(NavisworksPluginCommandHandlerVerity).GetCustomAttributes<Nw.Plugins.CommandAttribute>().Select(command => command.Id).ToArray();
        Assert.Equal(titles.Keys.OrderBy(id => id), commands.OrderBy(id => id));

        // Before a command ran, its check passes without the licence: help shows the command's text
        // (after the licensing warning, once per process).
        List<string> shown = TestSupport.MessageBoxes(() => handler.TryShowCommandHelp("OpenVerity"));
        Assert.Equal(2, shown.Count);
        Assert.StartsWith("Verity powered by JetStream: LICENSING ENVIRONMENT ERROR", shown[0]);
        Assert.StartsWith(": Open Verity\n\nOpens the Verity Inspector console", shown[1]);
        foreach (var title in titles.Skip(1))
            Assert.StartsWith(": " + title.Value + "\n", Assert.Single(TestSupport.MessageBoxes(() => Assert.True(handler.TryShowCommandHelp(title.Key)))));

        // The add-in the launcher starts, then every ribbon button: the licence message, nothing runs.
        int status = 1;
        Assert.Equal(new[] { LicenceMessage }, TestSupport.MessageBoxes(() => status = new OpenVerityPlugin().Execute()));
        Assert.Equal(0, status);
        Assert.Equal(Enumerable.Repeat(LicenceMessage, 6), TestSupport.MessageBoxes(() => Assert.All(commands, command => Assert.Equal(0, handler.ExecuteCommand(command)))));
        // Help for a command that ran is refused: the message from the check and once more.
        Assert.Equal(new[] { LicenceMessage, LicenceMessage }, TestSupport.MessageBoxes(() => handler.TryShowCommandHelp("c2_Concrete")));
        // A name with no case (so "OpenRithm", which the starter sends for "rithm") runs nothing and shows nothing.
        Assert.Empty(TestSupport.MessageBoxes(() => { handler.ExecuteCommand("Bogus"); new OpenVerityPlugin().Execute("OpenRithm"); }));
        Assert.Empty(Application.OpenForms.OfType<FormView>());

        // Without the handler (another plug-in class holds its id) the add-in returns 1.
        Assert.Equal(1, TestSupport.InOwnDomain<WithoutTheHandler, int>(AppDomain.CurrentDomain.BaseDirectory, run => run.Go(MakeOtherPlugin())));
    }

    /// <summary>An assembly with a plug-in class that is not the handler, under the handler's id.</summary>
    private string MakeOtherPlugin()
    {
        AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("OtherPlugin"), AssemblyBuilderAccess.Save, mDir);
        TypeBuilder type = builder.DefineDynamicModule("OtherPlugin.dll", "OtherPlugin.dll").DefineType("OtherPlugin", TypeAttributes.Public, typeof(Nw.Plugins.Plugin));
        type.SetCustomAttribute(new CustomAttributeBuilder(typeof(Nw.Plugins.PluginAttribute).GetConstructor(new[] { typeof(string), typeof(string) }),
                                                           new object[] { "NavisWorksPlugin.NavisworksPluginCommandHandlerVerity", "OBDALIX" }));
        type.DefineDefaultConstructor(MethodAttributes.Public);
        type.CreateType();
        builder.Save("OtherPlugin.dll");
        return Path.Combine(mDir, "OtherPlugin.dll");
    }

    /// <summary>Runs the add-in in a host whose plug-ins (as Roamer registers them) hold another class under the handler's id.</summary>
    private class WithoutTheHandler : MarshalByRefObject
    {
        public int Go(string iOtherPlugin)
        {
            typeof(Nw.ApplicationParts.ApplicationPlugins).GetMethod("Register", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Nw.Application.Plugins, new object[] { Assembly.LoadFrom(iOtherPlugin) });
            return new OpenVerityPlugin().Execute();
        }
    }
}
