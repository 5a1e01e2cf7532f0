/*
 * Tests for the Resources library's crash report, translations, message box buttons and file
 * dialog helpers, run without WPF. Private static helpers are reached through CallPrivateStatic.
 * The crash report view model is built without its constructor, and its private fields are filled
 * by reflection. Sending the report goes through two pieces of process-wide state, the Splat
 * locator and HttpClient.DefaultProxy; a recording message box service is put in one and an
 * unreachable proxy in the other, and both are reset in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Resources.ViewModels;
using Splat;
using Xunit;

namespace SelbeVio.Tests
{
  // Jobs of SelbeVio.Dashboard.Resources that run without WPF. The crash report window, the
  // message boxes and the dialogs themselves need WPF and are followed through the code instead;
  // where their view models cannot be built here (their constructors touch WPF types), the
  // first commit's private steps are reached by reflection.
  public class ResourcesTests
  {
    /// <summary>
    /// Looks up a non-public static method by name; if none matches, the next line throws
    /// NullReferenceException. An exception thrown inside the method comes back wrapped in
    /// TargetInvocationException, and overloads sharing the name make the lookup ambiguous.
    /// </summary>
    private static object CallPrivateStatic(Type type, string name, params object[] args)
    {
      var method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
      return method.Invoke(null, args);
    }

    /// <summary>
    /// Only the three-argument async overload records a call and answers; every other overload
    /// throws, so a test fails loudly if the code under test calls a different one.
    /// </summary>
    private class RecordingMessageBoxService : IStandardMessageBoxService
    {
      /// <summary>
      /// Holds each message's text and image in call order; the buttons are not kept.
      /// </summary>
      public readonly List<(string Text, StandardMessageBoxImage Image)> Shown = new List<(string, StandardMessageBoxImage)>();

      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image)
      {
        Shown.Add((messageBoxText, image));
        // An already completed task, so the caller's await carries on without waiting.
        return Task.FromResult(StandardMessageBoxResult.OK);
      }

      public StandardMessageBoxResult ShowMessageBox(string messageBoxText) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image) => throw new NotSupportedException();
      public StandardMessageBoxResult ShowMessageBox(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image) => throw new NotSupportedException();
      public Task<StandardMessageBoxResult> ShowMessageBoxAsync(string messageBoxText, string caption, StandardMessageBoxButton buttons, StandardMessageBoxImage image, StandardMessageBoxResult defaultResult) => throw new NotSupportedException();
    }

    [Fact]
    public async Task CrashReport_IsBuiltFromTheExceptionAndLastRunOfTheLog_AndItsSendReportsFailure()
    {
      // The Guid keeps test runs from sharing or overwriting one log file.
      var logFile = Path.Combine(Path.GetTempPath(), "selbevio-crash-" + Guid.NewGuid().ToString("N") + ".log");
      // Two runs, each opened by the starting line. The second run's error message itself contains
      // a '|', and it is followed by an indented line that is no entry and by a trailing blank
      // line.
      File.WriteAllLines(logFile, new[]
      {
        "2026-01-01 10:00:00.0000|Info|App:  SelbeVio Dashboard is starting...",
        "2026-01-01 10:00:01.0000|Error|App:  earlier run",
        "2026-01-02 09:00:00.0000|Info|App:  SelbeVio Dashboard is starting...",
        "2026-01-02 09:00:05.0000|Error|App:  Device lost|port 3",
        "   at SelbeVio.Device.Read()",
        "",
      });

      Exception thrown;
      // Throwing for real, and not just constructing the exceptions, gives them stack traces and
      // links the inner cause; the stack trace assertion needs that.
      try
      {
        try { throw new InvalidOperationException("inner cause"); }
        catch (Exception inner) { throw new ApplicationException("outer failure", inner); }
      }
      catch (Exception e) { thrown = e; }

      // The window's view model adds each exception with ExceptionHelper; its constructor needs
      // WPF (a command over Window), so it is made without one and given what it would hold.
      var report = CrashReportViewModel.CreateCrashReportData();
      // Yields the outer exception first and then its inner one, the order checked below.
      foreach (var info in ExceptionHelper.GetExceptionInfo<CrashReportExceptionData>(thrown))
      {
        report.Exceptions.Add(info);
      }

      // Skips the constructor so no WPF type is touched; every field not set below stays at its
      // default.
      var viewModel = (CrashReportViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CrashReportViewModel));
      // Keeps the garbage collector from running a finalizer on an object whose constructor never
      // ran.
      GC.SuppressFinalize(viewModel);
      // These names must match the private fields; after a rename GetField returns null and
      // SetValue throws NullReferenceException.
      typeof(CrashReportViewModel).GetField("report", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, report);
      typeof(CrashReportViewModel).GetField("logFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, logFile);
      typeof(CrashReportViewModel).GetField("email", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, new CrashReportEmail
      {
        From = new CrashReportEmailAddress("crashinfo@example.test", "Dashboard"),
        To = new CrashReportEmailAddress("support@example.test", "Support"),
        Subject = "Error Report"
      });

      var messageBoxes = new RecordingMessageBoxService();
      // The failed send finds its message box through this registration; it is removed again in
      // the finally block.
      Locator.CurrentMutable.RegisterConstant(messageBoxes, typeof(IStandardMessageBoxService));

      // No mail service is reachable here: the client's requests go to a loopback port where
      // nothing listens, so the send fails at once without leaving this machine.
      var defaultProxy = HttpClient.DefaultProxy;
      // DefaultProxy is shared by the whole process, so it is put back in the finally block below.
      HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
      try
      {
        // Awaited outside any throws-assertion: the send is expected to handle its own failure and
        // show a message, not rethrow.
        var send = (Task)typeof(CrashReportViewModel).GetMethod("ProcessSendReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, null);
        await send;
      }
      finally
      {
        // Runs even if the send throws, so later tests get the normal proxy, no leftover service
        // and no temp file.
        HttpClient.DefaultProxy = defaultProxy;
        Locator.CurrentMutable.UnregisterCurrent(typeof(IStandardMessageBoxService));
        File.Delete(logFile);
      }

      // Outer exception first, then its inner cause.
      Assert.Equal(new[] { "outer failure", "inner cause" }, report.Exceptions.Select(e => e.Message));
      // The outer exception was thrown inside this test method, so the method name appears in one
      // of its stack trace lines.
      Assert.Contains(report.Exceptions[0].StackTrace, line => line.Contains(nameof(CrashReport_IsBuiltFromTheExceptionAndLastRunOfTheLog_AndItsSendReportsFailure)));
      Assert.Equal(Environment.MachineName, report.Computer.MachineName);
      Assert.NotNull(report.Product);

      // Only the last run's entries are kept; a line that is not an entry continues the one
      // before it, and blank lines are dropped.
      Assert.Equal(2, report.LogEntries.Count);
      // Message is a list of lines; the last run's first entry is its start line, and the earlier
      // run's entries are gone.
      Assert.Equal("SelbeVio Dashboard is starting...", report.LogEntries[0].Message.Single());
      Assert.Equal(LogLevel.Error, report.LogEntries[1].LogLevel);
      // The text after the second '|' stays in the message, and the indented line is added to the
      // same entry.
      Assert.Equal(new[] { "Device lost|port 3", "   at SelbeVio.Device.Read()" }, report.LogEntries[1].Message);
      Assert.Contains("outer failure", report.ToString());

      // Exactly one box: Assert.Single fails on none or on several.
      var shown = Assert.Single(messageBoxes.Shown);
      // The message names the recipient address set in the email above.
      Assert.Equal("The error report could not be sent to support@example.test.", shown.Text);
      Assert.Equal(StandardMessageBoxImage.Error, shown.Image);
    }

    [Fact]
    public void CrashReportLog_MissingFile_GivesNoEntries()
    {
      // A path that does not exist and a whitespace-only path both give null, not an empty list.
      Assert.Null(CallPrivateStatic(typeof(CrashReportViewModel), "CreateCrashLogData", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log")));
      Assert.Null(CallPrivateStatic(typeof(CrashReportViewModel), "CreateCrashLogData", " "));
    }

    [Fact]
    public void LocalizedText_ReadsTheTranslationsAndFormatsItsArguments()
    {
      // The crash report's lookup goes through the "Assembly:Resource:Key" form; the generated
      // class reads the same resources.
      var text = (string)CallPrivateStatic(typeof(CrashReportViewModel), "GetLocalizedText", "AppHasStoppedWorking", new object[] { "Dashboard.exe" });

      // The key's text has one placeholder, filled here with the executable name. The expected
      // strings are the English text, so the check depends on the lookup resolving to it.
      Assert.Equal("Dashboard.exe has stopped working", text);
      Assert.Equal("Close", Translations.Close);
      // A format string with two placeholders: block 2 of 7.
      Assert.Equal("Erasing block 2 of 7", string.Format(Translations.DfuText_EraseBlockOperation, 2, 7));
    }

    [Fact]
    public void MessageBoxButtons_EachCloseTheBoxWithItsOwnResult()
    {
      // Each button closes the dialog with its Result, which the service returns as the answer.
      var buttons = (IEnumerable<MessageBoxButtonViewModel>)CallPrivateStatic(typeof(MessageBoxViewModel), "GetButtonList", WpfMessageBoxButton.YesNoCancel);

      // One button per choice, in the order Yes, No, Cancel, each labelled with its own result.
      Assert.Equal(new[] { ("Yes", WpfMessageBoxResult.Yes), ("No", WpfMessageBoxResult.No), ("Cancel", WpfMessageBoxResult.Cancel) },
        buttons.Select(b => (b.Text, b.Result)));
      // The default result is that of the first button in the set.
      Assert.Equal(WpfMessageBoxResult.OK, MessageBoxViewModel.GetDefaultResultFromButton(WpfMessageBoxButton.OKCancel));
      Assert.Equal(WpfMessageBoxResult.Yes, MessageBoxViewModel.GetDefaultResultFromButton(WpfMessageBoxButton.YesNo));
      // 9 is not a defined button set, so the switch has no case for it and throws.
      Assert.Throws<ArgumentOutOfRangeException>(() => MessageBoxViewModel.GetDefaultResultFromButton((WpfMessageBoxButton)9));
    }

    [Fact]
    public void FileDialogs_TakeDefaultExtensionAndFilterFromTheFilterAndInitialPath()
    {
      // Description and pattern alternate: "Logs" with two patterns is filter 1, "Settings" with
      // one pattern is filter 2.
      const string filter = "Logs|*.log;*.txt|Settings|*.xml";

      // The first pattern's extension becomes the default.
      Assert.Equal(".log", CallPrivateStatic(typeof(OpenFileDialogService), "GetDefaultExt", filter));
      // ".XML" matches "*.xml" regardless of case, giving the 1-based index 2.
      Assert.Equal(2, CallPrivateStatic(typeof(OpenFileDialogService), "GetFilterIndex", filter, ".XML"));
      // An extension that no filter covers falls back to the first filter.
      Assert.Equal(1, CallPrivateStatic(typeof(SaveFileDialogService), "GetFilterIndex", filter, ".csv"));
      // An empty filter gives an empty default extension instead of an error.
      Assert.Equal(string.Empty, CallPrivateStatic(typeof(SaveFileDialogService), "GetDefaultExt", string.Empty));
    }
  }
}
