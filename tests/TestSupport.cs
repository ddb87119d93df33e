using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using ValneZa;

/// <summary>Helpers the test files share.</summary>
static class TestSupport
{
    /// <summary>
    /// Runs iRun while a WinForms timer hands each open window to iAnswer. The timer ticks in the
    /// message loops of modal windows too, so none is waited on.
    /// </summary>
    public static void AnswerWindows(Action iRun, Action<Form> iAnswer)
    {
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form window in Application.OpenForms.Cast<Form>().ToList())
                    iAnswer(window);
            };
            timer.Start();
            iRun();
        }
    }

    /// <summary>The text of a message box (Mono's message box keeps it in msgbox_text); null for other windows.</summary>
    public static string MessageText(Form iWindow)
    {
        FieldInfo text = iWindow.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        return text == null ? null : (string)text.GetValue(iWindow);
    }

    /// <summary>Runs iAction closing each message box as it appears: their captions and texts.</summary>
    public static List<string> MessageBoxes(Action iAction)
    {
        var shown = new List<string>();
        AnswerWindows(iAction, dialog =>
        {
            string text = MessageText(dialog);
            if (text == null) return;
            shown.Add(dialog.Text + ": " + text);
            dialog.Close();
        });
        return shown;
    }

    /// <summary>Runs iGo on a T made in an AppDomain of its own (with iApplicationBase), then unloads the domain.</summary>
    public static TResult InOwnDomain<T, TResult>(string iApplicationBase, Func<T, TResult> iGo) where T : MarshalByRefObject
    {
        AppDomain domain = AppDomain.CreateDomain(typeof(T).Name, null, new AppDomainSetup { ApplicationBase = iApplicationBase });
        try
        {
            return iGo((T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>All the points the iterator gives, rounded to 6 decimals.</summary>
    public static Point3D[] Points(PointSetLoaded.Iterator.IRO iPoints)
    {
        var points = new List<Point3D>();
        for (PointSetLoaded batch = iPoints.TryGetNext(); batch != null; batch = iPoints.TryGetNext())
            points.AddRange(batch.GetLocations().Select(p => new Point3D(Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6))));
        return points.ToArray();
    }
}
