// Stand-in for the Navisworks host program (Roamer.exe):
//   Roamer.exe [model file ...] [-ExecuteAddInPlugin <plug-in id> <argument> ...]
// Loads the plug-in assemblies found in the Plugins folder beside it (registered by their [Plugin]
// attributes), opens the model files into the active document (the first opened, the others appended),
// shows the model tree (selecting a node sets the current selection; Ctrl adds to it) and a button per
// [Command] of each command-handler plug-in (F1 on a focused button shows the command's help), and runs
// the add-in plug-in named on the command line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using Color = System.Drawing.Color;
using Nw = Autodesk.Navisworks.Api.Application;

namespace Roamer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var files = new List<string>();
            string addInId = null;
            string[] addInArguments = new string[0];
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], "-ExecuteAddInPlugin", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    addInId = args[i + 1];
                    addInArguments = args.Skip(i + 2).ToArray();
                    break;
                }
                files.Add(args[i]);
            }

            LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
            for (int i = 0; i < files.Count; i++)
            {
                try
                {
                    if (i == 0)
                        Nw.Automation.OpenFile(files[i]);
                    else
                        Nw.Automation.AppendFile(files[i]);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Roamer: cannot open " + files[i] + ": " + e.Message);
                }
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            // Only the model tree and the command buttons are shown; nothing of the model is
            // drawn, unlike Navisworks, whose main window renders it in a 3D view.
            System.Windows.Forms.Application.Run(new MainForm(addInId, addInArguments));
        }

        /// <summary>Loads each assembly in the folder (and below) that is not loaded yet and registers its plug-ins.</summary>
        static void LoadPlugins(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            loaded.Add(typeof(Nw).Assembly.GetName().Name);
            // Every .dll at any depth under Plugins is loaded, whereas Navisworks looks for each
            // plug-in assembly in a subfolder named after it.
            foreach (string file in Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    if (loaded.Add(name.Name))
                        Nw.Plugins.Register(Assembly.LoadFrom(file));
                }
                catch (BadImageFormatException)
                {
                    // a native library
                }
                catch (Exception e) when (e is FileLoadException || e is IOException)
                {
                    Console.Error.WriteLine("Roamer: cannot load " + file + ": " + e.Message);
                }
            }
        }
    }

    class MainForm : Form
    {
        readonly TreeView mTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        readonly FlowLayoutPanel mCommands = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        readonly ToolTip mToolTips = new ToolTip();
        readonly Dictionary<ModelItem, TreeNode> mNodes = new Dictionary<ModelItem, TreeNode>();
        readonly string mAddInId;
        readonly string[] mAddInArguments;
        bool mFilling;

        public MainForm(string addInId, string[] addInArguments)
        {
            mAddInId = addInId;
            mAddInArguments = addInArguments;
            Size = new Size(900, 600);
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2 };
            split.Panel1.Controls.Add(mTree);
            split.Panel2.Controls.Add(mCommands);
            Controls.Add(split);
            split.SplitterDistance = 600;
            AddCommandButtons();

            Document document = Nw.ActiveDocument;
            document.Models.CollectionChanged += (s, e) => FillTree();
            document.FileNameChanged += (s, e) => ShowTitle();
            document.CurrentSelection.Changed += (s, e) => ShowSelection();
            mTree.AfterSelect += TreeAfterSelect;
            FormClosing += (s, e) => Nw.Gui.RaiseClosing();
            Shown += (s, e) => { if (mAddInId != null) BeginInvoke(new Action(RunAddIn)); };
            Nw.Gui.MainWindow = this;
            FillTree();
            ShowTitle();
        }

        void AddCommandButtons()
        {
            foreach (PluginRecord record in Nw.Plugins.Records.Where(r => typeof(CommandHandlerPlugin).IsAssignableFrom(r.Type)))
            {
                mCommands.Controls.Add(new Label { Text = record.Attribute.DisplayName ?? record.Id, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                foreach (CommandAttribute command in record.Type.GetCustomAttributes<CommandAttribute>())
                {
                    // Each command becomes a button that is always enabled and visible;
                    // CanExecuteCommand is never asked, unlike Navisworks, which uses it to
                    // enable, disable or hide the command.
                    var button = new Button { Text = command.Id, AutoSize = true };
                    mToolTips.SetToolTip(button, command.ToolTip);
                    button.Click += (s, e) => Run(() =>
                    {
                        if (record.LoadPlugin() is CommandHandlerPlugin handler)
                            handler.ExecuteCommand(command.Id);
                    });
                    // F1 on a focused button asks the plug-in for the command's help.
                    button.KeyDown += (s, e) =>
                    {
                        if (e.KeyCode == Keys.F1)
                            Run(() =>
                            {
                                if (record.LoadPlugin() is CommandHandlerPlugin handler)
                                    handler.TryShowCommandHelp(command.Id);
                            });
                    };
                    mCommands.Controls.Add(button);
                }
            }
        }

        void RunAddIn()
        {
            Run(() =>
            {
                if (Nw.Plugins.FindPlugin(mAddInId)?.LoadPlugin() is AddInPlugin addIn)
                    addIn.Execute(mAddInArguments);
                else
                    Console.Error.WriteLine("Roamer: no add-in plug-in " + mAddInId);
            });
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                MessageBox.Show(this, e.Message, "Roamer");
            }
        }

        void ShowTitle()
        {
            string fileName = Nw.ActiveDocument.CurrentFileName;
            Text = string.IsNullOrEmpty(fileName) ? "Roamer" : Path.GetFileName(fileName) + " - Roamer";
        }

        void FillTree()
        {
            mFilling = true;
            mTree.BeginUpdate();
            mTree.Nodes.Clear();
            mNodes.Clear();
            foreach (Model model in Nw.ActiveDocument.Models)
                mTree.Nodes.Add(CreateNode(model.RootItem));
            mTree.ExpandAll();
            mTree.EndUpdate();
            mFilling = false;
            ShowSelection();
        }

        TreeNode CreateNode(ModelItem item)
        {
            var node = new TreeNode(string.IsNullOrEmpty(item.DisplayName) ? item.ClassDisplayName : item.DisplayName) { Tag = item };
            if (item.IsHidden)
                node.ForeColor = SystemColors.GrayText;
            mNodes[item] = node;
            foreach (ModelItem child in item.Children)
                node.Nodes.Add(CreateNode(child));
            return node;
        }

        void TreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (mFilling || !(e.Node.Tag is ModelItem item))
                return;
            if ((ModifierKeys & Keys.Control) != 0)
                Nw.ActiveDocument.CurrentSelection.Add(item);
            else
                Nw.ActiveDocument.CurrentSelection.CopyFrom(new[] { item });
        }

        void ShowSelection()
        {
            var selected = new HashSet<ModelItem>(Nw.ActiveDocument.CurrentSelection.SelectedItems);
            foreach (var entry in mNodes)
                entry.Value.BackColor = selected.Contains(entry.Key) ? Color.LightSkyBlue : Color.Empty;
        }
    }
}
