/*
 * Code-behind for the main visualization control. On activation it takes the
 * VisualizationViewModel from the DataContext, switches the buffer service to live playback and
 * re-reads the data-injection config. It then keeps the layout in step with the model's Fullscreen
 * flag. Fullscreen works by adding and removing whole elements from their parent panels through
 * ControlVisualChildren. On deactivation the buffer is cleared and playback is set to None. All
 * activation work is held in a CompositeDisposable that Dispose releases.
 */
using SelbeVio.Dashboard.Visualization.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for VisualizationView.xaml
    /// </summary>
    public partial class VisualizationView : UserControl, IViewFor<VisualizationViewModel>, IDisposable
    {
        private bool disposed;
        private readonly CompositeDisposable disposables = new CompositeDisposable();


        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register("ViewModel", typeof(VisualizationViewModel), typeof(VisualizationView), new PropertyMetadata(null));

        public VisualizationView()
        {
            InitializeComponent();

            // WhenActivated takes this as an Action, so it returns at the first await that yields.
            // The subscription and cleanup are added to d only after both awaits finish.
            this.WhenActivated(async d =>
            {
                ViewModel = this.DataContext as VisualizationViewModel;
                // With no matching DataContext, nothing below is set up, including the
                // deactivation cleanup.
                if(ViewModel != null)
                {
                    await ViewModel.BufferService.SetPlaybackMode(Services.PlayMode.Live);
                    await ViewModel.DataInjectionViewModel.RequeryDataInjectionConfig();

                    // Hook up fullscreen logic.
                    this.WhenAnyValue(x => x.ViewModel.Fullscreen)
                        .Subscribe(fullscreenOn =>
                    {
                            // Show/hide all other actual visuals in our top area.
                            ControlVisualChildren(!fullscreenOn, TopGrid.Children, SplitGrid);

                            // Show/hide our overall playback control window...
                            ControlVisualChildren(!fullscreenOn, VisualizationGrid.Children, TabControlPanel);

                            // Show/hide our advanced tool-set control window...
                            ControlVisualChildren(!fullscreenOn, TopGrid.Children, DataControlPanel);

                            // Show/hide our fullscreen content...
                            ControlVisualChildren(fullscreenOn, TopGrid.Children, FullscreenScreen);
                        
                        }).DisposeWith(d);

                        // Runs on deactivation: it clears the buffered data, then sets playback to
                        // None. Because the lambda is async, disposal returns before the mode
                        // change completes.
                        Disposable.Create(async () =>
                        {
                            ViewModel.BufferService.ClearData();
                            await ViewModel.BufferService.SetPlaybackMode(Services.PlayMode.None);
                        }).DisposeWith(d);
                }


            }).DisposeWith(disposables);

        }

        /// <summary>
        /// Adds child when wanted and absent, and removes it when unwanted and present. Otherwise
        /// it does nothing, so repeat calls with the same flag are harmless. For example, with
        /// Fullscreen true, SplitGrid leaves TopGrid.Children and FullscreenScreen joins it. A
        /// re-added child is appended at the end of the collection.
        /// </summary>
        public static void ControlVisualChildren(bool childWanted, UIElementCollection panelChildren, UIElement child)
        {
            if (childWanted && !panelChildren.Contains(child))
            {
                panelChildren.Add(child);
            }
            else if (!childWanted && panelChildren.Contains(child))
            {
                panelChildren.Remove(child);
            }
        }


        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The activation registrations are released
        /// only on the Dispose() path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        ~VisualizationView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public VisualizationViewModel ViewModel
        {
            get => (VisualizationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The setter casts, so a non-null object of another type throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (VisualizationViewModel)value;
        }
    }
}
