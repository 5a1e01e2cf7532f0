/*
 * Drives the port settings page: it decides whether the page is shown, reports seconds since the
 * last motion, and keeps a baud-rate list and status flags for each of the RS232 and TTL ports.
 * The constructor does all the wiring. Each time the device monitor reports a device, it
 * subscribes to sensor status, virtual-button changes, port functions and baud rates, and holds
 * those subscriptions in deviceDisposables so the next device change can drop them. Enabling a
 * virtual button for a port forces that port's function to None. Selecting mirror mode turns off
 * that port's virtual buttons and caps its baud rate at mirrorBaudRateLimit.
 */
namespace SelbeVio.Dashboard.Configuration.ViewModels {
	using Dashboard.Core.Models;
	using Dashboard.Core.ViewModels;
	using Diagnostics.ViewModels;
	using MaterialDesignThemes.Wpf;
	using ReactiveUI;
	using System;
	using System.Collections.Generic;
	using Dashboard.Core;
	using Dashboard.Core.Helpers;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Linq;
	using System.Reactive.Subjects;
	using SelbeVio.Upgrade;
	using Splat;

	public class PortConfigurationViewModel : SettingsViewModelBase {
		/// <summary>
		/// Backs ShowItem. It is fed by the combined device-support and view-mode stream built in
		/// the constructor.
		/// </summary>
		ObservableAsPropertyHelper<bool> showItem;
		/// <summary>
		/// Filled with 1 through 7 at the end of the constructor and exposed through Index.
		/// </summary>
		List<Int32> index = new List<Int32>();
		public ushort timeSinseLastMotion;
		public ReactiveList<uint> rS232SupportedBaudRates;
		public ReactiveList<uint> tTLSupportedBaudRates;
		/// <summary>
		/// Highest baud rate allowed in mirror mode, set to 38400 in the constructor. Rates above
		/// it are removed from the supported lists, and a port's rate is clamped to it while that
		/// port is in mirror mode.
		/// </summary>
		public uint mirrorBaudRateLimit;
		public bool isRS232VirtualButtonEnabled;
		public bool isTTLVirtualButtonEnabled;
		public bool incompatibleRS232MirrorBaudRate;
		public bool incompatibleTTLMirrorBaudRate;

		/// <summary>
		/// Subscriptions that live as long as the view model, including the device-monitor
		/// subscription itself.
		/// </summary>
		private readonly CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// Subscriptions tied to the current device. They are cleared whenever the monitor reports
		/// a different device.
		/// </summary>
		private readonly CompositeDisposable deviceDisposables = new CompositeDisposable();

		/// <summary>
		/// Design-time constructor that passes in design-mode device support, the All view mode and
		/// designer settings.
		/// </summary>
		[Obsolete("Only use for design mode support")]
		public PortConfigurationViewModel()
			: this( new DeviceSupports( true ), Observable.Return(ConfigurationViewMode.All), SelbeVioSettings.CreateDesignerSettings( true ) ) {
		}

		public PortConfigurationViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
			: base( settings ) {

			this.Group = SettingsGroup.Port;
			this.Name = LocalizationProviderHelper.GetLocalizedValue<String>( "Port1" );
			this.Icon = MaterialDesignThemes.Wpf.PackIconKind.UsbPort;

			// True only when AuxiliaryPortData is true and the mode is NormalEssentials or All.
			// CombineLatest emits only after both sources have produced a value.
			this.showItem = ds.WhenAnyValue( x => x.AuxiliaryPortData ).CombineLatest( cm, ( s, m ) => {
				return (m == ConfigurationViewMode.NormalEssentials || m == ConfigurationViewMode.All) && s; } ).ObserveOn(RxApp.MainThreadScheduler)
				.ToProperty( this, x => x.ShowItem )
				.DisposeWith( this.disposables );

			// The monitor may be absent. In that case the null-conditional call below skips every
			// device subscription, and both lists keep every BaudRates value.
			var monitor = Splat.Locator.Current.GetService<IReactiveDeviceMonitor>();
			this.mirrorBaudRateLimit = 38400;

			this.rS232SupportedBaudRates = new ReactiveList<UInt32>();
			// Each list starts with every BaudRates value, in enum order.
			foreach(UInt32 b in Enum.GetValues(typeof(BaudRates)))
				this.rS232SupportedBaudRates.Add(b);

			this.tTLSupportedBaudRates = new ReactiveList<UInt32>();
			foreach(UInt32 b in Enum.GetValues(typeof(BaudRates)))
				this.tTLSupportedBaudRates.Add(b);

			// Only update info if device is valid.
			monitor
				?.WhenAnyValue( d => d.Device )
				.Subscribe( d => {

					// Disposes the previous device's handlers before new ones are attached, so a
					// device change does not stack duplicate subscriptions. A null device leaves
					// nothing subscribed.
					this.deviceDisposables.Clear();
					if(d != null) {

						// Update time
						monitor.Device.SensorStatusObservable
							.ObserveOn( RxApp.MainThreadScheduler )
							.Where(x => x != null)
							.Subscribe(x => {
								// Reports 0 whenever the motion sensor is disabled, whatever the
								// reported seconds are.
								if(x.MotionSensorEnable) {
									this.TimeSinseLastMotion = x.SecondsSinceLastMotion;
								} else {
									this.TimeSinseLastMotion = 0;
								}
						})
						.DisposeWith( this.deviceDisposables );

						// Disable functions on RS232 and TTL if they are also virtual buttons.
						base.SelbeVioSettings.VirtualButtonList.Buttons.ItemChanged.Subscribe(	x => {
							// Becomes true if at least one RS232-type button is enabled.
							bool found1 = false;
							foreach(ReactiveVirtualButton b in this.SelbeVioSettings.VirtualButtonList.Buttons) {
								if(b.Type == VirtualButtonType.RS232)
									found1 |= b.ButtonEnabled;
							}

							if(found1)
								this.SelbeVioSettings.PortRS232.Function = AuxPortFunction.None;

							bool found2 = false;
							foreach(ReactiveVirtualButton b in this.SelbeVioSettings.VirtualButtonList.Buttons) {
								if(b.Type == VirtualButtonType.TTL)
									found2 |= b.ButtonEnabled;
							}

							if(found2)
								this.SelbeVioSettings.PortTTL.Function = AuxPortFunction.None;

							// These flags are watched by the two function subscriptions below, so
							// a change here re-runs their baud-rate filtering.
							this.IsRS232VirtualButtonEnabled = found1;
							this.IsTTLVirtualButtonEnabled = found2;
						}).DisposeWith(this.deviceDisposables);

						// If RS232 isn't mirror mode, then remove / add baud rate limit.
						this.WhenAnyValue( x => x.SelbeVioSettings.PortRS232.Function, y => y.IsRS232VirtualButtonEnabled )
							.ObserveOn(RxApp.MainThreadScheduler)
							.Subscribe(observer => {

							// In case the button has been pressed during deniedt o use the port.
							foreach(UInt32 b in Enum.GetValues( typeof( BaudRates ) )) {
								// With the limit at 38400, mirror mode removes a rate such as
								// 57600 and keeps 38400. Outside mirror mode, any rate that is
								// missing is put back with Add, which appends it to the end of the
								// list rather than restoring enum order.
								if(observer.Item1 == AuxPortFunction.MirrorMode && b > this.MirrorBaudRateLimit) {
									this.RS232SupportedBaudRates.Remove( b );
								} else if(!this.RS232SupportedBaudRates.Contains( b )) {
									this.RS232SupportedBaudRates.Add( b );
								}
							}

							// in case the port has been in mirror port and the user changes the baud rate,
							// then a new certain bas rate can be selected, otherwise it needs to be changed first
							if(observer.Item1 == AuxPortFunction.MirrorMode) {
								// A port at 115200 that enters mirror mode is set to 38400. A port
								// already at or below the limit is left alone.
								if(this.SelbeVioSettings.PortRS232.BaudRate > this.MirrorBaudRateLimit) {
									this.SelbeVioSettings.PortRS232.BaudRate = this.MirrorBaudRateLimit;
								}

								// Remove virtual button operation.
								foreach(ReactiveVirtualButton b in this.SelbeVioSettings.VirtualButtonList.Buttons) {
									// Turning these buttons off raises ItemChanged again, so the
									// handler above recomputes the flag, and
									// IsRS232VirtualButtonEnabled becomes false.
									if(b.ButtonEnabled && b.Type == VirtualButtonType.RS232) {
										b.ButtonEnabled = false;
									}
								}
							}
						})
						.DisposeWith( this.deviceDisposables );

						// Same filtering, clamping and button shutdown as the RS232 subscription,
						// applied to the TTL port and TTL-type buttons.
						this.WhenAnyValue( x => x.SelbeVioSettings.PortTTL.Function, y => y.IsTTLVirtualButtonEnabled )
							.ObserveOn(RxApp.MainThreadScheduler)
							.Subscribe(observer => {

							// In case the button has been pressed during deniedt o use the port.
							foreach(UInt32 b in Enum.GetValues( typeof( BaudRates ) )) {
								if(observer.Item1 == AuxPortFunction.MirrorMode && b > this.MirrorBaudRateLimit) {
									this.TTLSupportedBaudRates.Remove( b );
								} else if(!this.TTLSupportedBaudRates.Contains( b )) {
									this.TTLSupportedBaudRates.Add( b );
								}
							}

							// in case the port has been in mirror port and the user changes the baud rate,
							// then a new certain bas rate can be selected, otherwise it needs to be changed first
							if(observer.Item1 == AuxPortFunction.MirrorMode) {
								if(this.SelbeVioSettings.PortTTL.BaudRate > this.MirrorBaudRateLimit) {
									this.SelbeVioSettings.PortTTL.BaudRate = this.MirrorBaudRateLimit;
								}

								// Remove virtual button operation.
								foreach(ReactiveVirtualButton b in this.SelbeVioSettings.VirtualButtonList.Buttons) {
									if(b.ButtonEnabled && b.Type == VirtualButtonType.TTL) {
										b.ButtonEnabled = false;
									}
								}
							}
						})
						.DisposeWith( this.deviceDisposables );

						// Show incompatible mirror baudrate.
						this.SelbeVioSettings.PortRS232.WhenAnyValue( x => x.BaudRate )
							.ObserveOn(RxApp.MainThreadScheduler)
							.Subscribe(x => {
							// Depends only on the rate, not on the port function. For example,
							// 38400 gives false and 57600 gives true.
							if(x <= this.MirrorBaudRateLimit) {
								this.IncompatibleRS232MirrorBaudRate = false;
							} else {
								this.IncompatibleRS232MirrorBaudRate = true;
							}
						})
						.DisposeWith( this.deviceDisposables );

						// TTL counterpart of the RS232 incompatibility flag above.
						this.SelbeVioSettings.PortTTL.WhenAnyValue( x => x.BaudRate )
							.ObserveOn(RxApp.MainThreadScheduler)
							.Subscribe(x => {

							if(x <= this.MirrorBaudRateLimit) {
								this.IncompatibleTTLMirrorBaudRate = false;
							} else {
								this.IncompatibleTTLMirrorBaudRate = true;
							}
						})
						.DisposeWith( this.deviceDisposables );

					}

				} )
				.DisposeWith( this.disposables );

			// Index ends up holding 1 through 7.
			for(int i = 0; i < 7; i++) index.Add(i + 1);
		}

		/// <summary>
		/// Reads the latest value pushed through the helper, which is observed on the main thread.
		/// </summary>
		public override Boolean ShowItem => this.showItem.Value;
		public ushort TimeSinseLastMotion { get => this.timeSinseLastMotion; set => this.RaiseAndSetIfChanged( ref this.timeSinseLastMotion, value ); }
		public ReactiveList<UInt32> RS232SupportedBaudRates { get => this.rS232SupportedBaudRates; set => this.RaiseAndSetIfChanged( ref this.rS232SupportedBaudRates, value ); }
		public ReactiveList<UInt32> TTLSupportedBaudRates { get => this.tTLSupportedBaudRates; set => this.RaiseAndSetIfChanged( ref this.tTLSupportedBaudRates, value ); }
		public UInt32 MirrorBaudRateLimit { get => this.mirrorBaudRateLimit; set => this.RaiseAndSetIfChanged( ref this.mirrorBaudRateLimit, value ); }
		public Boolean IsRS232VirtualButtonEnabled { get => this.isRS232VirtualButtonEnabled; set => this.RaiseAndSetIfChanged( ref this.isRS232VirtualButtonEnabled, value ); }
		public Boolean IsTTLVirtualButtonEnabled { get => this.isTTLVirtualButtonEnabled; set => this.RaiseAndSetIfChanged( ref this.isTTLVirtualButtonEnabled, value ); }
		public Boolean IncompatibleRS232MirrorBaudRate { get => this.incompatibleRS232MirrorBaudRate; set => this.RaiseAndSetIfChanged( ref this.incompatibleRS232MirrorBaudRate, value ); }
		public Boolean IncompatibleTTLMirrorBaudRate { get => this.incompatibleTTLMirrorBaudRate; set => this.RaiseAndSetIfChanged( ref this.incompatibleTTLMirrorBaudRate, value ); }
		public List<Int32> Index { get => this.index; set => this.RaiseAndSetIfChanged( ref this.index, value ); }

		private bool disposed = false;

		/// <summary>
		/// The disposed flag makes repeated calls do nothing. Both subscription sets are released
		/// only when disposing is true.
		/// </summary>
		protected override void Dispose(Boolean disposing) {
			if(!this.disposed) {
				if(disposing) {
					this.deviceDisposables.Dispose();
					this.disposables.Dispose();
				}

				this.disposed = true;
			}
		}

	}
}
