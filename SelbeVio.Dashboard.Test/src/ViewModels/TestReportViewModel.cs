/*
 * Holds the data of one test report: a title, a creation time, the device name and version, and an
 * ordered list of results. The list is typed as ITestResult, so general and visibility results
 * share it. Every property raises ReactiveUI change notifications, so bound views refresh when a
 * value or the whole result list is replaced. In design mode the constructor fills in sample
 * values for the view to show. At run time the fields keep their initial defaults until something
 * sets them.
 */
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Windows;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    public class TestReportViewModel : ReactiveObject
    {
        private string reportName = "Test Results";
        /// <summary>
        /// Taken once, in local time, when the instance is created; it does not advance afterwards.
        /// </summary>
        private DateTime reportTimestamp = DateTime.Now;
        private string deviceName = string.Empty;
        private SelbeVioVersion deviceVersion = new SelbeVioVersion();
        /// <summary>
        /// Starts as an empty list, so callers can Add results at once without a null check.
        /// </summary>
        private ReactiveList<ITestResult> testResults = new ReactiveList<ITestResult>();

        public TestReportViewModel()
        {
            // design mode support
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // Sample device data for the designer only; this branch does not run at run time.
                DeviceName = "SDW487W1M6L";
                DeviceVersion = new SelbeVioVersion(10.41);
                // The samples are numbered 1 to 5 in list order and mix one VisibilityTestResult
                // into GeneralTestResult items, which works because both implement ITestResult.
                TestResults.Add(new GeneralTestResult() { Number = 1, Name = "Version", Status = TestStatus.Idle, Message = "Waiting" } as ITestResult);
                TestResults.Add(new GeneralTestResult() { Number = 2, Name = "Configuration", Status = TestStatus.Idle, Message = "Waiting" } as ITestResult);
                TestResults.Add(new VisibilityTestResult() { Number = 3, Name = "Visibility", Status = TestStatus.Failed, Message = "Warning: 123 Leds" } as ITestResult);
                TestResults.Add(new GeneralTestResult() { Number = 4, Name = "Tap", Status = TestStatus.Idle, Message = "Waiting" } as ITestResult);
                TestResults.Add(new GeneralTestResult() { Number = 5, Name = "Draw", Status = TestStatus.Idle, Message = "Waiting" } as ITestResult);
            }
        }

        public string ReportName { get { return reportName; } set { this.RaiseAndSetIfChanged(ref reportName, value); } }
        public DateTime ReportTimestamp { get { return reportTimestamp; } set { this.RaiseAndSetIfChanged(ref reportTimestamp, value); } }
        public string DeviceName { get { return deviceName; } set { this.RaiseAndSetIfChanged(ref deviceName, value); } }
        public SelbeVioVersion DeviceVersion { get { return deviceVersion; } set { this.RaiseAndSetIfChanged(ref deviceVersion, value); } }
        /// <summary>
        /// Replacing the list raises a change for TestResults itself, while adding to or removing
        /// from the existing list is reported only by the ReactiveList's own collection events.
        /// </summary>
        public ReactiveList<ITestResult> TestResults { get { return testResults; } set { this.RaiseAndSetIfChanged(ref testResults, value); } }
    }

    // ************************************************************************
    // ************************************************************************

    public class VisibilityTestResult : ReactiveObject, ITestResult, INotifyPropertyChanged
    {
        private int number;
        private string name;
        private TestStatus status;
        private string message;
        /// <summary>
        /// Detail for the visibility test; it stays null unless assigned, and the design-mode
        /// sample above leaves it null.
        /// </summary>
        private VisibilityInfoViewModel visiblity;

        public VisibilityTestResult() { }
        public int Number { get { return number; } set { this.RaiseAndSetIfChanged(ref number, value); } }
        public string Name { get { return name; } set { this.RaiseAndSetIfChanged(ref name, value); } }
        public TestStatus Status { get { return status; } set { this.RaiseAndSetIfChanged(ref status, value); } }
        public string Message { get { return message; } set { this.RaiseAndSetIfChanged(ref message, value); } }
        public VisibilityInfoViewModel Visiblity { get { return visiblity; } set { this.RaiseAndSetIfChanged(ref visiblity, value); } }
    }

    // ************************************************************************
    // ************************************************************************

    public class GeneralTestResult : ReactiveObject, ITestResult, INotifyPropertyChanged
    {
        private int number;
        private string name;
        private TestStatus status;
        private string message;

        /// <summary>
        /// Same members as VisibilityTestResult but without the visibility detail; a Status or
        /// Message change on an item already in TestResults is signalled by that item, not by the
        /// list.
        /// </summary>
        public GeneralTestResult() { }
        public int Number { get { return number; } set { this.RaiseAndSetIfChanged(ref number, value); } }
        public string Name { get { return name; } set { this.RaiseAndSetIfChanged(ref name, value); } }
        public TestStatus Status { get { return status; } set { this.RaiseAndSetIfChanged(ref status, value); } }
        public string Message { get { return message; } set { this.RaiseAndSetIfChanged(ref message, value); } }
    }
}
