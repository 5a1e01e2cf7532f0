using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.AttachedProperties;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Grid panel in the draw test. Completed follows the parent's MaximumId, and mouse events are
    /// forwarded with this panel's Id.
    /// </summary>
    public class DrawTestPanelViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Count of the panel
        /// </summary>
        int id;

        /// <summary>
        /// Row of the panel
        /// </summary>
        int row;

        /// <summary>
        /// Column of the panel
        /// </summary>
        int column;

        /// <summary>
        /// Left, Top, Right and Bottom of panel
        /// </summary>
        Thickness margin = new(0);

        /// <summary>
        /// Border width of panel
        /// </summary>
        Thickness borderThickness = new(0);

        /// <summary>
        /// Text to display in panel
        /// </summary>
        string label = string.Empty;

        readonly ObservableAsPropertyHelper<bool> completed;

        /// <summary>
        /// Panel has been tested
        /// </summary>
        public bool Completed => completed.Value;

        /// <summary>
        /// IDisposable tracker
        /// </summary>
        bool disposed;

        /// <summary>
        /// Composite disposables
        /// </summary>
        CompositeDisposable disposables = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawTestPanelViewModel" /> class.
        /// </summary>
        /// <param name="vm"></param>
        public DrawTestPanelViewModel(DrawTestViewModel vm)
        {
            // All four commands share this gate, so no mouse event reaches the parent unless
            // Status is Running.
            var statusRunning = vm
                .WhenAnyValue(d => d.Status, (s) => s == TestStatus.Running)
                .ObserveOn(RxApp.MainThreadScheduler);

            MouseEnterCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                // Each handler passes the point and this panel's Id, so the parent can tell which
                // panel the stroke is over.
                return await vm.ProcessMouseEnter(args.Point, Id);

            }, statusRunning).DisposeWith(disposables);

            MouseDownCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                return await vm.ProcessMouseDown(args.Point, Id);

            }, statusRunning).DisposeWith(disposables);

            MouseMoveCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                return await vm.ProcessMouseMove(args.Point, Id);

            }, statusRunning).DisposeWith(disposables);

            MouseUpCommand = ReactiveCommand.CreateFromTask<MouseEventToCommandArgs, Unit>(async args =>
            {
                return await vm.ProcessMouseUp(args.Point, Id);

            }, statusRunning).DisposeWith(disposables);

            // Completed has no value until Id, MaximumId and the panel count have each produced
            // one. After that it is recomputed when any of them changes.
            this.WhenAnyValue(d => d.Id)
                .CombineLatest(
                vm.WhenAnyValue(d => d.MaximumId),
                vm.Panels.CountChanged,
                (id, segment, count) =>
            {
                // The first and last panels complete once MaximumId reaches their Id. Every other
                // panel needs MaximumId to pass it. For example, with 5 panels and MaximumId 2,
                // panels 0 and 1 are complete but 2 is not. At MaximumId 4, all five are complete.
                if (segment >= id
                && (id == 0
                || id == count - 1
                || segment >= id + 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }).ObserveOn(RxApp.MainThreadScheduler)
            .ToProperty(this, v => v.Completed, out completed)
            .DisposeWith(disposables);
        }

        /// <summary>
        /// Count of the panel
        /// </summary>
        public int Id
        {
            get => id;
            set => this.RaiseAndSetIfChanged(ref id, value);
        }

        /// <summary>
        /// Row of the panel
        /// </summary>
        public int Row
        {
            get => row;
            set => this.RaiseAndSetIfChanged(ref row, value);
        }

        /// <summary>
        /// Column of the panel
        /// </summary>
        public int Column
        {
            get => column;
            set => this.RaiseAndSetIfChanged(ref column, value);
        }

        /// <summary>
        /// Left, Top, Right and Bottom of panel
        /// </summary>
        public Thickness Margin
        {
            get => margin;
            set => this.RaiseAndSetIfChanged(ref margin, value);
        }

        /// <summary>
        /// Border width of panel
        /// </summary>
        public Thickness BorderThickness
        {
            get => borderThickness;
            set => this.RaiseAndSetIfChanged(ref borderThickness, value);
        }

        /// <summary>
        /// Text to display in panel
        /// </summary>
        public string Label
        {
            get => label;
            set => this.RaiseAndSetIfChanged(ref label, value);
        }

        /// <summary>
        /// Mouse enter command
        /// </summary>
        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseEnterCommand { get; private set; }

        /// <summary>
        /// Mouse down command
        /// </summary>
        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseDownCommand { get; private set; }

        /// <summary>
        /// Mouse up command
        /// </summary>
        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseUpCommand { get; private set; }

        /// <summary>
        /// Mouse move command
        /// </summary>
        public ReactiveCommand<MouseEventToCommandArgs, Unit> MouseMoveCommand { get; private set; }

        #region Idfispoable

        /// <summary>
        /// Clean up 
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (!disposed)
            {
                // Subscriptions and commands are released only on an explicit Dispose.
                if (disposing)
                {
                    // Cleanup
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
