/*
 * Holds one camera's LED list, expected LED count and sensor state, moving the state to Ready once
 * enough LEDs have arrived and to Selected when its select command runs. The constructor adds a
 * LED-count subscription and the SelectCamera command to a shared CompositeDisposable, so Dispose
 * must be called to detach them. Selecting publishes a CameraSelectedEvent on the ReactiveUI
 * message bus with the id, the LED list and the instance id.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Core.Models;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class CameraViewModel : ReactiveObject, IDisposable
    {

        private int totalLeds;
        private ReactiveList<Led> leds = new ReactiveList<Led>();
        private CameraState sensorState;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        #region Reactive Properties

        public int Id { get; private set; }
        public Guid InstanceId { get; private set; }

        #endregion

        public CameraViewModel(int id, int totalLeds, Guid instanceId)
        {

            Id = id;
            TotalLeds = totalLeds;
            InstanceId = instanceId;

            // On each LED count change the state becomes Ready once the count reaches TotalLeds,
            // but Selected is never overwritten, so a selected camera stays selected as more LEDs
            // arrive. Example: with TotalLeds 4, adding the fourth LED while not Selected gives
            // Ready.
            Leds.CountChanged.ObserveOn( RxApp.MainThreadScheduler ).Subscribe(x => {
                if (Leds.Count >= TotalLeds && SensorState != CameraState.Selected)
                    SensorState = CameraState.Ready;
            }).DisposeWith(disposables);

            // The command can execute in every state except Loading, and this is observed on the
            // UI scheduler so CanExecute changes reach bound controls there.
            IObservable<bool> isChargeCommandValid =

                this.WhenAnyValue(cvm => cvm.SensorState, s => s != CameraState.Loading).ObserveOn(RxApp.MainThreadScheduler);

            SelectCamera = ReactiveCommand.CreateFromTask( async () => {
                return await ProcessSelectCameraCommand();
            }, isChargeCommandValid, RxApp.MainThreadScheduler)
            .DisposeWith( disposables );
        }

        #region Ui Properties
        /// <summary>
        /// Gets or sets the total number of leds of the camera.
        /// </summary>
        public int TotalLeds
        {
            get => totalLeds;
            set => this.RaiseAndSetIfChanged( ref totalLeds, value );
        }

        /// <summary>
        /// Gets or sets the ui leds which is already connected on
        /// the underlying display.
        /// </summary>
        public ReactiveList<Led> Leds
        {
            get => leds;
            set => this.RaiseAndSetIfChanged( ref leds, value );            
        }

        /// <summary>
        /// Gets or sets the current state of the sensor.
        /// </summary>
        public CameraState SensorState
        {
            get => sensorState;
            set => this.RaiseAndSetIfChanged( ref sensorState, value );
        }
        #endregion

        #region Commands
        
        /// <summary>
        /// Gets the command that selects this camera.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectCamera
        {
            get;
            protected set;
        }

        /// <summary>
        /// Uses the same count test as the constructor's subscription but ignores the state, so
        /// with TotalLeds 0 it returns true even for an empty list.
        /// </summary>
        public bool GetLedsReady()
        {
            return Leds.Count >= TotalLeds;
        }

        #endregion

        #region UI Methods
        /// <summary>
        /// Marks this camera as selected and publishes a camera selected event with its leds.
        /// </summary>
        private Task<System.Reactive.Unit> ProcessSelectCameraCommand()
        {
            // Task.Run runs this on a thread-pool thread, so the SensorState change notification
            // and the bus message are raised off the UI thread.
            return Task.Run(() => {

                SensorState = CameraState.Selected;
                MessageBus.Current.SendMessage(new CameraSelectedEvent(Id, Leds, InstanceId));

                return System.Reactive.Unit.Default;
            });
        }
        #endregion

        #region IDisposable
        private bool disposed = false;

        /// <summary>
        /// Subscriptions and the command are disposed only on an explicit Dispose. The finalizer
        /// path just sets the flag, and repeat calls do nothing.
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

        ~CameraViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
