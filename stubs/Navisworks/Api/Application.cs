// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api and .ApplicationParts): the application
// object with its one document, file automation, GUI, version, progress and plug-in registry.
// Roamer.exe (stubs/Navisworks/Roamer) is the host program around it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.Navisworks.Api.ApplicationParts;

[assembly: InternalsVisibleTo("Roamer")]

namespace Autodesk.Navisworks.Api
{
    public static class Application
    {
        static readonly Document sDocument = new Document();

        public static Document ActiveDocument => sDocument;
        public static IEnumerable<Document> Documents => new[] { sDocument };
        public static ApplicationAutomation Automation { get; } = new ApplicationAutomation();
        public static ApplicationGui Gui { get; } = new ApplicationGui();
        public static ApplicationVersion Version { get; } = new ApplicationVersion();
        public static ApplicationPlugins Plugins { get; } = new ApplicationPlugins();

        internal static Progress CurrentProgress { get; private set; }

        public static Progress BeginProgress(string title, string message)
        {
            CurrentProgress = new Progress();
            return CurrentProgress;
        }

        public static void EndProgress() { CurrentProgress = null; }
    }

    public class Progress
    {
        internal Progress() { }

        internal double Fraction { get; private set; }

        public bool IsCanceled { get; private set; }

        public void Cancel() { IsCanceled = true; }

        /// <summary>Records the fraction done (0..1); false once cancelled.</summary>
        public bool Update(double fractionDone)
        {
            if (fractionDone < 0 || fractionDone > 1)
                throw new ArgumentOutOfRangeException(nameof(fractionDone));
            Fraction = fractionDone;
            return !IsCanceled;
        }
    }
}

namespace Autodesk.Navisworks.Api.ApplicationParts
{
    public class ApplicationAutomation
    {
        internal ApplicationAutomation() { }

        /// <summary>Opens a saved document (.nwf/.nwd) or a model file into the active document.</summary>
        public void OpenFile(string fileName) => Application.ActiveDocument.Open(fileName);

        /// <summary>Adds the file's models to the active document.</summary>
        public void AppendFile(string fileName) => Application.ActiveDocument.Append(fileName);

        public void SaveFile(string fileName) => Application.ActiveDocument.Save(fileName);
    }

    public class ApplicationGui
    {
        internal ApplicationGui() { }

        /// <summary>The host's main window; null when no window is shown.</summary>
        public IWin32Window MainWindow { get; internal set; }

        public event EventHandler Closing;

        internal void RaiseClosing() => Closing?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationVersion
    {
        internal ApplicationVersion() { }

        /// <summary>API major version; the product year is ApiMajor + 2003.</summary>
        public int ApiMajor => 17;
        public string RuntimeProductName => "Navisworks Manage " + (ApiMajor + 2003) + " (stand-in)";
    }
}
