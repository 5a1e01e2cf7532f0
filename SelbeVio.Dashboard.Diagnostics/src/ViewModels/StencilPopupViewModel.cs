/*
 * Builds a list of stencils by draining the enumerator from ReactiveStencil.Scan during
 * construction, then selects the first one. Two commands open and close a popup by flipping
 * StencilPopUpOpen. Both commands are held in a CompositeDisposable that Dispose releases. The
 * finalizer path only marks the object disposed.
 */
using SelbeVio.Dashboard.Core.Models;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    public class StencilPopupViewModel : ReactiveObject, IDisposable
    {
        private ReactiveList<ReactiveStencil> stencilList = new ReactiveList<ReactiveStencil>();

        private ReactiveStencil currentStencil;

        private bool stencilPopUpOpen;

        private CompositeDisposable disposables = new CompositeDisposable();

        private bool disposed;

        #region View Properties

        /// <summary>
        /// Once the constructor's loop ends, this enumerator is left past its last item.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ReactiveStencil> StencilEnumerator { get; private set; }

        public ReactiveStencil CurrentStencil
        {
            get => currentStencil;
            set => this.RaiseAndSetIfChanged(ref currentStencil, value);
        }

        public ReactiveList<ReactiveStencil> StencilList
        {
            get => stencilList;
            set => this.RaiseAndSetIfChanged(ref stencilList, value);
        }

        public bool StencilPopUpOpen
        {
            get => stencilPopUpOpen;
            set => this.RaiseAndSetIfChanged(ref stencilPopUpOpen, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenStencilPopUp { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseStencilPopUp { get; private set; }

        #endregion

        public StencilPopupViewModel()
        {
            // Scanning runs synchronously in the constructor, so construction blocks until the
            // enumerator is exhausted. Every yielded item is appended in order.
            StencilEnumerator = ReactiveStencil.Scan();

            while (StencilEnumerator.MoveNext())
            {
                StencilList.Add(StencilEnumerator.Current);
            }

            // This is null when the scan yielded nothing, so bindings on CurrentStencil must cope
            // with that.
            CurrentStencil = StencilList.FirstOrDefault();

            OpenStencilPopUp = ReactiveCommand.Create(() =>
            {
                StencilPopUpOpen = true;
            }).DisposeWith(disposables);

            CloseStencilPopUp = ReactiveCommand.Create(() =>
            {
                StencilPopUpOpen = false;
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

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. Passing
        /// false skips releasing the managed CompositeDisposable.
        /// </summary>
        ~StencilPopupViewModel()
        {
            Dispose(false);
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
