using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The device's virtual buttons, Id 0 to Count - 1. Changes to a button's properties are
    /// reported through Buttons.ItemChanged.
    /// </summary>
    public class ReactiveVirtualButtonList : ReactiveObject
    {
        /// <summary>
        /// The number of virtual buttons a device holds.
        /// </summary>
        public const int Count = 8;

        public ReactiveVirtualButtonList()
        {
            Buttons = new ReactiveList<ReactiveVirtualButton> { ChangeTrackingEnabled = true };
            for (int i = 0; i < Count; i++)
            {
                Buttons.Add(new ReactiveVirtualButton { Id = i });
            }
        }

        public ReactiveList<ReactiveVirtualButton> Buttons { get; }
    }
}
