/*
 * Backs a settings page for the list of virtual buttons. The constructor derives page visibility
 * from device support and view mode, then builds one-based button numbers, eight fill brushes and
 * the selectable button types. Whenever the monitored device changes, it re-subscribes to the
 * auxiliary port settings and to button edits. Both subscriptions keep one rule: while the RS232
 * or TTL port is enabled with the Trigger function, that port's type leaves the selectable types,
 * and buttons that are not enabled and still use it fall back to Split. ResetCommand clears every
 * button, and Dispose ends both groups of subscriptions.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using Splat;
using System.Windows.Media;
using System.Reactive;


namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class VirtualButtonsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Guards Dispose so the subscriptions are torn down at most once.
        /// </summary>
        bool disposed;

        ObservableAsPropertyHelper<bool> _showItem;
        /// <summary>
        /// Read-only; its value comes from the CombineLatest pipeline built in the constructor.
        /// </summary>
        public override bool ShowItem
        {
            get { return _showItem.Value; }
        }


        /// <summary>
        /// One entry per button, holding its Id plus one; for example, Ids 0, 1 and 2 give 1, 2 and
        /// 3.
        /// </summary>
        List<int> virtualButtonNumber = new List<int>();
        public List<int> VirtualButtonNumber
        {
            get { return virtualButtonNumber; }
            set 
            {
                this.RaiseAndSetIfChanged(ref virtualButtonNumber, value);
            }

        }

        public ReactiveList<VirtualButtonType> supportedVirtualButtonType;

        /// <summary>
        /// Starts as every VirtualButtonType except Norm_Direct and Cross_Point.
        /// updateSupportedTypes then adds or removes RS232 and TTL in place, so bound views see the
        /// list change rather than being replaced.
        /// </summary>
        public ReactiveList<VirtualButtonType> SupportedVirtualButtonType
        {
            get { return supportedVirtualButtonType; }
            set
            {
                this.RaiseAndSetIfChanged(ref supportedVirtualButtonType, value);
            }
        }

        /// <summary>
        /// Holds eight translucent brushes, filled in the constructor in a fixed order.
        /// </summary>
        List<Brush> virtualButtonFill = new List<Brush>();

        public List<Brush> VirtualButtonFill
        {
            get { return virtualButtonFill; }
            set
            {
                this.RaiseAndSetIfChanged(ref virtualButtonFill, value);
            }

        }

        int controlByteLength;
        /// <summary>
        /// Set once in the constructor to SelbeVioSettings.ControlSequenceMaxBytes.
        /// </summary>
        public int ControlByteLength
        {
            get { return controlByteLength; }
            set
            {
                this.RaiseAndSetIfChanged(ref controlByteLength, value);
            }
        }

        int controlLength;
        /// <summary>
        /// Computed as 3N-1 for N maximum bytes. For example, N = 4 gives 11, the length of four
        /// two-character groups joined by three single characters.
        /// </summary>
        public int ControlLength
        {
            get { return controlLength; }
            set
            {
                this.RaiseAndSetIfChanged(ref controlLength, value);
            }
        }

        public ReactiveCommand<Unit, Unit> ResetCommand { get; private set; }


        /// <summary>
        /// Passes Expert mode, so in design mode ShowItem depends only on the designer device's
        /// VirtualButtonData.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public VirtualButtonsViewModel()
            : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Expert), SelbeVioSettings.CreateDesignerSettings(true))
        {
        }

        #region internal
        /// <summary>
        /// Page-lifetime subscriptions: the visibility property, the reset command and the device
        /// monitor subscription.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Subscriptions tied to the current device, cleared and rebuilt on each device change.
        /// </summary>
        readonly CompositeDisposable deviceDisposables = new CompositeDisposable();
        #endregion

        public VirtualButtonsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
                : base(settings)
        {
            Group = SettingsGroup.Rule;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Port2");
            Icon = (PackIconKind)250;

            // ShowItem is true only when the device reports VirtualButtonData and the mode is
            // Professional or Expert. CombineLatest emits nothing until both sources have produced
            // a value.
            ds.WhenAnyValue(x => x.VirtualButtonData)
                .CombineLatest(cm, (s, m) => (m == ConfigurationViewMode.Professional || m == ConfigurationViewMode.Expert) && s)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out _showItem)
                .DisposeWith(disposables);

            controlByteLength = SelbeVioSettings.ControlSequenceMaxBytes;
            controlLength = SelbeVioSettings.ControlSequenceMaxBytes * 3 - 1;
            // The reset runs through ProcessReset, which does its work on a thread-pool task.
            ResetCommand = ReactiveCommand.CreateFromTask(async _ => await ProcessReset()).DisposeWith(disposables);

            for (int i = 0; i < SelbeVioSettings.VirtualButtonList.Buttons.Count; i++)
            {
                VirtualButtonNumber.Add(SelbeVioSettings.VirtualButtonList.Buttons[i].Id + 1);
            }

            // Alpha is integer arithmetic, 255 * 40 / 100 = 102, so every brush is about 40
            // percent opaque.
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 128, 186, 69)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 65, 177, 225)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 255, 215, 000)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 255, 140, 000)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 214, 82, 045)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 107, 069, 114)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 151, 123, 044)));
            virtualButtonFill.Add(new SolidColorBrush(Color.FromArgb(255 * 40 / 100, 46, 143, 145)));

            supportedVirtualButtonType = new ReactiveList<VirtualButtonType>();

            // Norm_Direct and Cross_Point are never offered. RS232 and TTL begin present because
            // they fall into the default branch.
            foreach (var item in Enum.GetValues(typeof(VirtualButtonType)))
            {
                switch ((VirtualButtonType)item)
                {
                    case VirtualButtonType.Norm_Direct:
                    case VirtualButtonType.Cross_Point:
                        break;

                    default:
                        SupportedVirtualButtonType.Add((VirtualButtonType)item);
                        break;
                }

            }

            // If no IReactiveDeviceMonitor is registered, the null-conditional cuts off the whole
            // chain and nothing is subscribed.
            Splat.Locator.Current.GetService<IReactiveDeviceMonitor>()?.WhenAnyValue(v => v.Device)
            .Subscribe(d =>
            {
                // Disposes the previous device's subscriptions before any new ones are made, so
                // handlers never pile up across device switches. A null device leaves none active.
                deviceDisposables.Clear();

                if (d != null)
                {
                    // The tuple is (RS232 enable, RS232 function, TTL enable, TTL function).
                    // WhenAnyValue emits the current values at once, so the rule is applied as
                    // soon as a device appears.
                    SelbeVioSettings.WhenAnyValue(x1 => x1.PortRS232.Enable, (y1) => y1.PortRS232.Function, x2 => x2.PortTTL.Enable, (y2) => y2.PortTTL.Function)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        // Runs before the loop, so the RS232 and TTL entries are already adjusted
                        // when buttons are reassigned.
                        updateSupportedTypes();

                        foreach (var item in SelbeVioSettings.VirtualButtonList.Buttons)
                        {
                            // Enabled buttons keep their type; only buttons that are not enabled
                            // are moved to Split.
                            if (!item.ButtonEnabled)
                            {
                                if (observer.Item1 && observer.Item2 == AuxPortFunction.Trigger)
                                {
                                    if (item.Type == VirtualButtonType.RS232)
                                    {
                                        item.Type = VirtualButtonType.Split;
                                    }
                                }

                                if (observer.Item3 && observer.Item4 == AuxPortFunction.Trigger)
                                {
                                    if (item.Type == VirtualButtonType.TTL)
                                    {
                                        item.Type = VirtualButtonType.Split;
                                    }
                                }
                            }
                        }
                    })
                    .DisposeWith(deviceDisposables);

                    // Reapplies the same rule after any button edit, reading the port settings
                    // directly because this stream carries no port values.
                    SelbeVioSettings.VirtualButtonList.Buttons.ItemChanged
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(observer =>
                    {
                        foreach (var item in SelbeVioSettings.VirtualButtonList.Buttons)
                        {
                            if (!item.ButtonEnabled)
                            {
                                if (SelbeVioSettings.PortRS232.Enable && SelbeVioSettings.PortRS232.Function == AuxPortFunction.Trigger)
                                {
                                    if (item.Type == VirtualButtonType.RS232)
                                    {
                                        item.Type = VirtualButtonType.Split;
                                    }
                                }
                                if (SelbeVioSettings.PortTTL.Enable && SelbeVioSettings.PortTTL.Function == AuxPortFunction.Trigger)
                                {
                                    if (item.Type == VirtualButtonType.TTL)
                                    {
                                        item.Type = VirtualButtonType.Split;
                                    }
                                }
                            }
                        }

                        // Runs after the reassignment here, which is the reverse of the
                        // port-settings handler.
                        updateSupportedTypes();
                    })
                    .DisposeWith(deviceDisposables);
                }
            })
            .DisposeWith(disposables);
        }

        /// <summary>
        /// The flags depend only on the port settings, not on the buttons being looped over. With
        /// an empty button list they stay false, so RS232 and TTL are re-added.
        /// </summary>
        void updateSupportedTypes()
        {
            bool isRS232Selected = false;
            bool isTTLSelected = false;

            foreach (var item in SelbeVioSettings.VirtualButtonList.Buttons)
            {
                if (SelbeVioSettings.PortRS232.Enable && SelbeVioSettings.PortRS232.Function == AuxPortFunction.Trigger)
                {
                    isRS232Selected = true;
                }

                if (SelbeVioSettings.PortTTL.Enable && SelbeVioSettings.PortTTL.Function == AuxPortFunction.Trigger)
                {
                    isTTLSelected = true;
                }
            }

            // The Contains checks keep each type present at most once, so repeated calls never add
            // duplicates or remove entries that are absent.
            if (isRS232Selected && SupportedVirtualButtonType.Contains(VirtualButtonType.RS232))
            {
                SupportedVirtualButtonType.Remove(VirtualButtonType.RS232);
            }
            else if (!isRS232Selected && !SupportedVirtualButtonType.Contains(VirtualButtonType.RS232))
            {
                SupportedVirtualButtonType.Add(VirtualButtonType.RS232);
            }

            if (isTTLSelected && SupportedVirtualButtonType.Contains(VirtualButtonType.TTL))
            {
                SupportedVirtualButtonType.Remove(VirtualButtonType.TTL);
            }
            else if (!isTTLSelected && !SupportedVirtualButtonType.Contains(VirtualButtonType.TTL))
            {
                SupportedVirtualButtonType.Add(VirtualButtonType.TTL);
            }
        }

        /// <summary>
        /// Resets every button to disabled, Split, a zero mask and an empty control string, then
        /// returns Unit so it fits the command's signature.
        /// </summary>
        public async Task<Unit> ProcessReset()
        {
            return await Task.Run(() =>
            {
                for (int i = 0; i < SelbeVioSettings.VirtualButtonList.Buttons.Count; i++)
                {
                    SelbeVioSettings.VirtualButtonList.Buttons[i].ButtonEnabled = false;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].Type = VirtualButtonType.Split;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].ButtonMask.Left = 0;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].ButtonMask.Top = 0;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].ButtonMask.Right = 0;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].ButtonMask.Bottom = 0;
                    SelbeVioSettings.VirtualButtonList.Buttons[i].Control = string.Empty;
                }

                return Unit.Default;
            });

        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Device-level subscriptions are disposed first, then the page-level ones.
                    deviceDisposables.Dispose();
                    disposables.Dispose();
                }

                disposed = true;
            }
        }
    }
}
