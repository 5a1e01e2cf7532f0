/*
 * Keeps a fixed list of MAX_SHAPES slots, one per id, and refills those slots from the buffer
 * service's touch and shape reports, which arrive as dictionaries keyed by id. Each report puts
 * clones of its entries into the matching slots, sets the other slots to null, and pushes the same
 * list instance through TouchShapeObservable; a main-thread subscriber then recomputes
 * TouchShapeIsNullOrUp. Six collection-wide display switches are copied onto every slot whenever
 * they change. ClearVisibleProperties reads flags set by the report handlers and shows or hides
 * touches and shapes in each slot by whether data arrived since its previous call. Disposing ends
 * all subscriptions and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Splat;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Dashboard.Visualization.ViewModels;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Models
{
	public class TouchShapeCollection : ReactiveObject, IDisposable
	{
		#region New
		/// <summary>
		/// Source of touch and shape reports: the constructor argument, or the instance registered
		/// in Splat's locator when that argument is null.
		/// </summary>
		private VisualizationBufferService DataService { get; set; }

		private bool touchShapeIsNullOrUp;

		/// <summary>
		/// True when the last published list had a null slot or a touch or shape in state UP;
		/// recomputed on the main thread for each non-null list from TouchShapeObservable.
		/// </summary>
		public bool TouchShapeIsNullOrUp
		{
			get => touchShapeIsNullOrUp;
			set => this.RaiseAndSetIfChanged(ref touchShapeIsNullOrUp, value);
		}

		private ReactiveList<TouchShapeItem> touchShapeList;

		public ReactiveList<TouchShapeItem> TouchShapeList
		{
			get => touchShapeList;
			set => this.RaiseAndSetIfChanged(ref touchShapeList, value);
		}

		/// <summary>
		/// Whether a touch frame or a non-empty shape report arrived since the last
		/// ClearVisibleProperties call; both start true, so the first call shows touches and shapes
		/// in every slot.
		/// </summary>
		private bool gotTouchData = true;
		private bool gotShapeData = true;
		//Software Flags
		private bool enableTouchVisual = true;

		/// <summary>
		/// Collection-wide switch copied to IsTouchEnabled of every slot; each Enable* property
		/// below works the same way for its matching slot property.
		/// </summary>
		public bool EnableTouchVisual
		{
			get => enableTouchVisual;
			set => this.RaiseAndSetIfChanged(ref enableTouchVisual, value);
		}
		private bool enableTouchInfoVisual = true;

		public bool EnableTouchInfoVisual
		{
			get => enableTouchInfoVisual;
			set => this.RaiseAndSetIfChanged(ref enableTouchInfoVisual, value);
		}
		private bool enableShapeVisual = true;

		public bool EnableShapeVisual
		{
			get => enableShapeVisual;
			set => this.RaiseAndSetIfChanged(ref enableShapeVisual, value);
		}
		private bool enableShapeInfoVisual = true;

		public bool EnableShapeInfoVisual
		{
			get => enableShapeInfoVisual;
			set => this.RaiseAndSetIfChanged(ref enableShapeInfoVisual, value);
		}
		private bool enableVertexVisual = true;

		public bool EnableVertexVisual
		{
			get => enableVertexVisual;
			set => this.RaiseAndSetIfChanged(ref enableVertexVisual, value);
		}
		private bool enableVertexInfoVisual = true;

		public bool EnableVertexInfoVisual
		{
			get => enableVertexInfoVisual;
			set => this.RaiseAndSetIfChanged(ref enableVertexInfoVisual, value);
		}

		public TouchShapeCollection(VisualizationBufferService bufferService)
		{
			// Operator precedence makes DisposeWith apply only to the located service, so a
			// service passed in is not disposed with this collection; the field initializer has
			// already created disposables when this line runs.
			DataService = bufferService ?? Splat.Locator.Current.GetService<VisualizationBufferService>().DisposeWith(disposables);

			TouchShapeList = new ReactiveList<TouchShapeItem>();
			touchShapeIsNullOrUp = false;
			// Slot i holds id i, so the report handlers can index the list directly by dictionary
			// key; keys outside 0 to MAX_SHAPES-1 never reach a slot.
			for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; i++) TouchShapeList.Add(new TouchShapeItem(i));

			// WhenAnyValue emits the current value on subscription, so each slot's flags, which
			// are false in a new TouchShapeItem, take the collection's value once the main-thread
			// scheduler runs the callback; later changes follow the same path.
			this.WhenAnyValue(x => x.EnableTouchVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsTouchEnabled = x;
				}).DisposeWith(disposables);
			this.WhenAnyValue(x => x.EnableTouchInfoVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsTouchInfoEnable = x;
				}).DisposeWith(disposables);
			this.WhenAnyValue(x => x.EnableShapeVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsShapeEnabled = x;
				}).DisposeWith(disposables);
			this.WhenAnyValue(x => x.EnableShapeInfoVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsShapeInfoEnabled = x;
				}).DisposeWith(disposables);
			this.WhenAnyValue(x => x.EnableVertexVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsVertexEnabled = x;
				}).DisposeWith(disposables);
			this.WhenAnyValue(x => x.EnableVertexInfoVisual).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
						TouchShapeList[i].IsVertexInfoEnabled = x;
				}).DisposeWith(disposables);

			// The report handlers are subscribed without ObserveOn, so they run on whatever thread
			// the service emits on.
			DataService.BufferTouchReportObservable.Subscribe(x => OnTouchFrame(x)).DisposeWith(disposables);
			DataService.BufferShapeReportObservable.Subscribe(x => OnShapeReport(x)).DisposeWith(disposables);

			// Subject behind TouchShapeObservable; it is disposed together with the subscriptions.
			touchShapeSubject = new Subject<ReactiveList<TouchShapeItem>>().DisposeWith(disposables);
			TouchShapeObservable.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Where(c => (c != null)).Subscribe(c =>
			{
				TouchShapeIsNullOrUp = false;
				// OR-accumulates over all slots: if slot 2 has a touch in state UP and no other
				// slot is null or UP, the flag ends true.
				foreach (var item in c) TouchShapeIsNullOrUp = TouchShapeIsNullOrUp || item == null || (item.Touch?.State == TouchState.UP) || (item.Shape?.State == ShapeState.UP);
			}).DisposeWith(disposables);
		}

		/// <summary>
		/// Sets each slot's visibility from whether data arrived since the previous call, then
		/// clears both flags, so the next call hides touches or shapes unless a new report comes in
		/// first. While DataService.Paused is true the flags are kept, so visibility stays as it
		/// was.
		/// </summary>
		public void ClearVisibleProperties()
		{
			for (int i = 0; i < TouchShapeList.Count; ++i)
			{
				TouchShapeList[i].IsTouchVisible = gotTouchData;
				TouchShapeList[i].IsShapeVisible = gotShapeData;
			}
			if (!DataService.Paused)
			{
				gotTouchData = false;
				gotShapeData = false;
			}
		}

		private void OnShapeReport(Dictionary<Int32, SelbeVioShape> shapes)
		{
			// Unlike touch frames, an empty shape report counts as no data, so the next
			// ClearVisibleProperties call hides shapes.
			gotShapeData = shapes.Count > 0;
			// Example: keys 0 and 3 put clones into slots 0 and 3 and null into every other slot,
			// which drops shapes left from the previous report.
			for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
			{
				if (shapes.ContainsKey(i))
				{
					// The slot gets the result of Clone rather than the instance held in the
					// report dictionary.
					TouchShapeList[i].Shape = shapes[i].Clone();
				}
				else
				{
					TouchShapeList[i].Shape = null;
				}
			}
			// Publishes the same list instance each time, not a snapshot, so subscribers see the
			// slot contents as they are when they read them.
			touchShapeSubject.OnNext(TouchShapeList);
		}

		private void OnTouchFrame(Dictionary<Int32, SelbeVioTouch> touches)
		{
			// Set even for an empty frame, so the next ClearVisibleProperties call keeps touches
			// visible while every slot holds null.
			gotTouchData = true;

			// Same slot mapping as OnShapeReport: ids present in the frame get a clone, and all
			// other slots get null.
			for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; ++i)
			{
				if (touches.ContainsKey(i))
				{
					TouchShapeList[i].Touch = touches[i].Clone();
				}
				else
				{
					TouchShapeList[i].Touch = null;
				}
			}
			touchShapeSubject.OnNext(TouchShapeList);
		}

		private Subject<ReactiveList<TouchShapeItem>> touchShapeSubject;
		public IObservable<ReactiveList<TouchShapeItem>> TouchShapeObservable => touchShapeSubject;

		#endregion New

		#region IDisposable Support
		private bool disposed; // To detect redundant calls
		private CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// With disposing true, empties and drops the list and disposes every subscription and the
		/// subject; from the finalizer only the disposed flag is set. Repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					(TouchShapeList)?.Clear();
					TouchShapeList = null;
					disposables.Dispose();
				}
				disposed = true;
			}
		}
		~TouchShapeCollection()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Support
	}

	/// <summary>
	/// One slot of the collection: the current touch and shape for its id, plus display switches
	/// and visibility flags a view can bind to.
	/// </summary>
	public class TouchShapeItem : ReactiveObject, IDisposable
	{
		private Int32 id;

		public int Id
		{
			get => id;
			set => this.RaiseAndSetIfChanged(ref id, value);
		}

		private bool isEnabled = true;

		public bool IsEnabled
		{
			get => isEnabled;
			set => this.RaiseAndSetIfChanged(ref isEnabled, value);
		}
		private SelbeVioTouch touch;

		public SelbeVioTouch Touch
		{
			get => touch;
			set => this.RaiseAndSetIfChanged(ref touch, value);
		}

		private SelbeVioShape shape;

		public SelbeVioShape Shape
		{
			get => shape;
			set => this.RaiseAndSetIfChanged(ref shape, value);
		}

		private bool isTouchEnabled = false;

		public bool IsTouchEnabled
		{
			get => isTouchEnabled;
			set => this.RaiseAndSetIfChanged(ref isTouchEnabled, value);
		}
		private bool isTouchInfoEnable = false;

		public bool IsTouchInfoEnable
		{
			get => isTouchInfoEnable;
			set => this.RaiseAndSetIfChanged(ref isTouchInfoEnable, value);
		}
		private bool isShapeEnabled = false;

		public bool IsShapeEnabled
		{
			get => isShapeEnabled;
			set => this.RaiseAndSetIfChanged(ref isShapeEnabled, value);
		}
		private bool isShapeInfoEnabled = false;

		public bool IsShapeInfoEnabled
		{
			get => isShapeInfoEnabled;
			set => this.RaiseAndSetIfChanged(ref isShapeInfoEnabled, value);
		}
		private bool isVertexEnabled = false;

		public bool IsVertexEnabled
		{
			get => isVertexEnabled;
			set => this.RaiseAndSetIfChanged(ref isVertexEnabled, value);
		}
		private bool isVertexInfoEnabled = false;

		public bool IsVertexInfoEnabled
		{
			get => isVertexInfoEnabled;
			set => this.RaiseAndSetIfChanged(ref isVertexInfoEnabled, value);
		}
		private bool isTouchVisible;

		public bool IsTouchVisible
		{
			get => isTouchVisible;
			set => this.RaiseAndSetIfChanged(ref isTouchVisible, value);
		}
		private bool isShapeVisible;

		public bool IsShapeVisible
		{
			get => isShapeVisible;
			set => this.RaiseAndSetIfChanged(ref isShapeVisible, value);
		}


		/// <summary>
		/// Writes backing fields directly, so construction raises no change notifications; the
		/// visibility flags start false.
		/// </summary>
		public TouchShapeItem(Int32 id)
		{
			this.id = id;
			isEnabled = true;
			isTouchEnabled = false;
			isTouchInfoEnable = false;
			isShapeEnabled = false;
			isShapeInfoEnabled = false;
			isVertexEnabled = false;
			isVertexInfoEnabled = false;
		}

		/// <summary>
		/// Copies every property and calls Clone on Touch and Shape when they are not null, keeping
		/// null otherwise.
		/// </summary>
		public TouchShapeItem Clone()
		{
			return new TouchShapeItem(this.Id)
			{
				Id = this.Id,
				IsEnabled = this.IsEnabled,
				Touch = this.Touch != null ? this.Touch.Clone() : null,
				Shape = this.Shape != null ? this.Shape.Clone() : null,
				IsTouchEnabled = this.IsTouchEnabled,
				IsTouchInfoEnable = this.IsTouchInfoEnable,
				IsShapeEnabled = this.IsShapeEnabled,
				IsShapeInfoEnabled = this.IsShapeInfoEnabled,
				IsVertexEnabled = this.IsVertexEnabled,
				IsVertexInfoEnabled = this.IsVertexInfoEnabled,
				IsTouchVisible = this.IsTouchVisible,
				IsShapeVisible = this.IsShapeVisible
			};
		}
		#region IDisposable Support
		private bool disposed; // To detect redundant calls
		private CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// Only the first call does anything; from the finalizer only the disposed flag is set.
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
		~TouchShapeItem()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Support
	}
}
