/*
 * Holds an uninstall until listed processes are closed. Main accepts only the single argument
 * "check" and otherwise exits with 255. The constructor maps process names to display titles. Run
 * then polls for running processes and shows a Retry/Cancel warning listing their titles. It exits
 * 0 once none are running and 1 if the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace UninstallCheck
{
  internal sealed class Program
  {
    /// <summary>
    /// Keys are upper-cased process names without ".exe"; several keys may share one title, as the
    /// four PostSharp server names do.
    /// </summary>
    private readonly Dictionary<string, string> programsToCheck = new Dictionary<string, string>();

    private Program()
    {
      AddCheck("All visual studio instances (devenv.exe)", "devenv");
      AddCheck("All PostSharp pipe servers (postsharp.srv.*.exe)",
               "postsharp.srv.2.0-x64",
               "postsharp.srv.2.0-x86",
               "postsharp.srv.4.0-x64",
               "postsharp.srv.4.0-x86");
      AddCheck("MSBuild (msbuild.exe)", "MSBuild");
      AddCheck("PostSharp UI (PostSharp.HQ.exe)", "PostSharp.HQ");
      AddCheck("DataObjects.Net License Manager", "LicenseManager");
      AddCheck("DataObjects.Net Project Tool", "ProjectTool");
    }

    private void AddCheck(string title, params string[] processNames)
    {
      // Dictionary.Add throws if the same process name is registered twice, so each name must
      // appear in only one check.
      foreach (var processName in processNames)
        programsToCheck.Add(processName.ToUpperInvariant(), title);
    }

    private bool Run()
    {
      var result = true;
      var allClosed = false;
      // Loops until nothing is running (allClosed) or the user picks Cancel (result false); each
      // Retry re-polls the processes.
      while (result && !allClosed) {
        var runningPrograms = GetRunningPrograms();
        if (runningPrograms.Count > 0)
          result = ShowNotification(runningPrograms);
        else
          allClosed = true;
      }
      return allClosed;
    }

    private bool ShowNotification(HashSet<string> programs)
    {
      var runningList = programs.Select(x => "  - " + x).ToArray();

      var caption = string.Format("{0} Uninstall", ThisAssembly.ProductName);
      var text = string.Format("To continue uninstallation of {0} you should close the following programs:", ThisAssembly.ProductName)
        + Environment.NewLine + Environment.NewLine
        + string.Join(Environment.NewLine, runningList);
      var result = MessageBox.Show(text, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
      return result==DialogResult.Retry;
    }

    private HashSet<string> GetRunningPrograms()
    {
      // A set, so a title shared by several running processes, such as two PostSharp servers, is
      // listed only once.
      var result = new HashSet<string>();
      foreach (var programCheck in programsToCheck) {
        if (Process.GetProcessesByName(programCheck.Key).Any())
          result.Add(programCheck.Value);
      }
      return result;
    }

    private static void Main(string[] args)
    {
      // Any other invocation, including no arguments, ends with exit code 255 without showing a
      // dialog.
      if (args.Length!=1 || args[0]!="check")
        Environment.Exit(255);
      Application.EnableVisualStyles();
      var program = new Program();
      var exitCode = program.Run() ? 0 : 1;
      Environment.Exit(exitCode);
    }
  }
}
