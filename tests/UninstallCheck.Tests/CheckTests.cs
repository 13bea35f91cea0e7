/*
 * Exercises UninstallCheck.exe end to end by starting it with arguments, finding its dialog with
 * xdotool, pressing keys in it and asserting the exit code. Every spawned process, including each
 * xdotool call, goes into one list so Dispose can kill survivors and remove the temp folder of
 * watched copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace UninstallCheck.Tests
{
  /// <summary>
  /// Runs the built UninstallCheck.exe under Mono as the uninstaller does; copies of /bin/sleep stand
  /// in for watched programs and xdotool answers the box.
  /// </summary>
  public sealed class CheckTests : IDisposable
  {
    /// <summary>
    /// Milliseconds; bounds both the wait for any process exit and the polling for a box.
    /// </summary>
    private const int Bound = 30000;
    private static readonly string Caption = ThisAssembly.ProductName + " Uninstall";
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Process> started = new List<Process>();

    [Fact]
    public void BadArgumentsExit255()
    {
      // Both an empty argument list and a lone "uninstall" are expected to be rejected with 255.
      Assert.Equal(255, ExitCode(Check()));
      Assert.Equal(255, ExitCode(Check("uninstall")));
    }

    [Fact]
    public void NothingRunningExits0WithoutBox()
    {
      Assert.Equal(0, ExitCode(Check("check")));
    }

    [Fact]
    public void CancelExits1()
    {
      Watched("ProjectTool");
      var check = Check("check");
      Key(WaitForBox(""), "Escape");
      Assert.Equal(1, ExitCode(check));
    }

    [Fact]
    public void RetryChecksAgainUntilNothingRuns()
    {
      var watched = Watched("postsharp.srv.4.0-x86");
      var check = Check("check");
      var box = WaitForBox("");
      Key(box, "Return");
      // Passing the old window id skips it if xdotool still lists it, so this waits for the box
      // shown after the retry.
      box = WaitForBox(box);
      watched.Kill();
      // Waiting for the exit ensures the next check no longer finds the program, so Return ends
      // the loop with 0.
      watched.WaitForExit();
      Key(box, "Return");
      Assert.Equal(0, ExitCode(check));
    }

    private Process Start(string file, params string[] arguments)
    {
      // Output is redirected so WaitForBox can read the window ids that xdotool prints.
      var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true });
      started.Add(process);
      return process;
    }

    private Process Check(params string[] arguments)
    {
      return Start("mono", arguments.Prepend(Path.Combine(AppContext.BaseDirectory, "UninstallCheck.exe")).ToArray());
    }

    private Process Watched(string name)
    {
      var path = Path.Combine(folder, name);
      File.Copy("/bin/sleep", path);
      return Start(path, "300");
    }

    private static int ExitCode(Process process)
    {
      Assert.True(process.WaitForExit(Bound), "no exit within the bound");
      return process.ExitCode;
    }

    /// <summary>
    /// Returns a visible window captioned like the box, other than the previous one.
    /// </summary>
    private string WaitForBox(string previous)
    {
      var watch = Stopwatch.StartNew();
      while (watch.ElapsedMilliseconds<Bound) {
        var search = Start("xdotool", "search", "--onlyvisible", "--name", Caption);
        // Output is one id per line, and the trailing newline leaves an empty entry; for
        // "11\n22\n" with previous "11", "22" is returned.
        var box = search.StandardOutput.ReadToEnd().Split('\n').FirstOrDefault(x => x!="" && x!=previous);
        if (box!=null)
          return box;
        Thread.Sleep(200);
      }
      throw new TimeoutException("no box captioned " + Caption);
    }

    private void Key(string window, string key)
    {
      Assert.Equal(0, ExitCode(Start("xdotool", "key", "--window", window, key)));
    }

    public void Dispose()
    {
      foreach (var process in started) {
        // Kill(true) also ends child processes.
        if (!process.HasExited)
          process.Kill(true);
        process.Dispose();
      }
      Directory.Delete(folder, true);
    }
  }
}
