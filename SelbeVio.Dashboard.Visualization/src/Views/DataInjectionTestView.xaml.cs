namespace SelbeVio.Dashboard.Visualization.Views
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive;

    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;
    using SelbeVio.Dashboard.Visualization.ViewModels;
    using SelbeVio.Dashboard.Visualization.Models;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;

    using Unit = System.Reactive.Unit;
    using SelbeVio;
    using System.Collections;

    public partial class DataInjectionTestView : UserControl, IViewFor<DataInjectionTestViewModel>, IDisposable
    {


        private bool disposed = false;
        private CompositeDisposable disposables = new CompositeDisposable();
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(DataInjectionTestViewModel), typeof(DataInjectionTestView), new PropertyMetadata(null));
        public DataInjectionTestView()
        {
            InitializeComponent();

            this
               .WhenActivated(visualTreeDisposables =>
               {
                   // A DataContext of another type yields null here. The activation cleanup is
                   // empty, so ViewModel keeps its last value after deactivation.
                   ViewModel = DataContext as DataInjectionTestViewModel;

                   Disposable.Create(() => { }).DisposeWith(visualTreeDisposables);

               }).DisposeWith(disposables);
        }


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

        ~DataInjectionTestView() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public DataInjectionTestViewModel ViewModel
        {
            get { return (DataInjectionTestViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (DataInjectionTestViewModel)value; }
        }

        private void DataGrid_LEDDataRowTemplate_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // These property names are dropped without adding any LED columns.
            if (e.Column.Header.ToString() == "SensorSelected"
                || e.Column.Header.ToString() == "SensorId"
                || e.Column.Header.ToString() == "Changing"
                || e.Column.Header.ToString() == "Changed"
                || e.Column.Header.ToString() == "ThrownExceptions")
            {
                e.Cancel = true;
                return;
            }

            // Every other generated column is cancelled as well, and the LED columns added below
            // take its place.
            e.Cancel = true;

            DataGrid dataGrid = sender as DataGrid;

            int maxLedCount = 0;
            // ViewModel is read without a null check, so the handler relies on activation having
            // set it before the grid generates columns.
            for (int i = 0; i < this.ViewModel.LEDInjectionData.Count; i++)
            {
                // Rows with no sensors are skipped, and only the first sensor of each row is
                // measured. For example, first-sensor LED lists of 3 and 5 give maxLedCount 5.
                if (this.ViewModel.LEDInjectionData?[i]?.Sensors.Count > 0)
                {
                    IList<int> tmpLedCountList = this.ViewModel.LEDInjectionData?[i]?.Sensors?.First()?.LEDs;
                    if (tmpLedCountList != null)
                    {
                        maxLedCount = Math.Max(maxLedCount, this.ViewModel.LEDInjectionData[i].Sensors.First().LEDs.Count);
                    }
                }
            }

            for (int i = 0; i < maxLedCount; i++)
            {
                // In that example the columns are headed L0 to L4, each bound to the matching LEDs
                // index of the row item, with sorting turned off.
                DataGridTextColumn column = new DataGridTextColumn()
                {
                    Header = $"L{i}",
                    Binding = new Binding($"LEDs[{i}]"),
                    CanUserSort = false
                };

                dataGrid.Columns.Add(column);
            }
        }
    }
}
