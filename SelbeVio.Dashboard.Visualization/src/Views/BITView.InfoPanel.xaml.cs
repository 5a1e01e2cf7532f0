/*
 * Wires the hover behaviour of a BITView. Pointer entry and exit run the view model's hover
 * commands. While the view is active, it replays the info panel fade-in whenever VisualInfoVisible
 * emits and sets the LED bar's opacity from VisualInfoVisible and VisualMaxVisible.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using System.Windows.Media.Animation;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Views
{
    /// <summary>
    /// Interaction logic for BITView.xaml
    /// </summary>
    public partial class BITView
    {
        /// <summary>
        /// The hover panel part of the BITView constructor (BITView.xaml.cs calls it).
        /// </summary>
        private void ActivateInfoPanel()
        {
            this.WhenActivated(d =>
            {
                // WhenAnyValue also emits the current value, so the fade-in runs on activation and
                // on every later change, showing or hiding; if the resource is missing, the cast
                // gives null and nothing starts.
                this.WhenAnyValue(x => x.ViewModel.VisualInfoVisible).Subscribe(newVal =>
                {
                    (FindResource("InfoFadeIn") as Storyboard)?.Begin(VisualInfoPanel);
                }).DisposeWith(d);

                // The two conditions are complements, so exactly one subscription fires per
                // change: full opacity only while the panel is shown and VisualMaxVisible is
                // false, half otherwise.
                this.WhenAnyValue(x => x.ViewModel.VisualInfoVisible, x => x.ViewModel.VisualMaxVisible,
                    (info, max) => info && !max).Where(x => x).Subscribe(x =>
                    LedVisual.Opacity = 1).DisposeWith(d);

                this.WhenAnyValue(x => x.ViewModel.VisualInfoVisible, x => x.ViewModel.VisualMaxVisible,
                    (info, max) => !info || max).Where(x => x).Subscribe(x =>
                    LedVisual.Opacity = 0.5).DisposeWith(d);
            });
        }

        private void LedVisual_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.MouseOnCommand?.Execute();
        }
        
        private void Viusal_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.MouseOffCommand?.Execute();
        }
    }
}
