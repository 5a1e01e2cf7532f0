/*
 * Holds one virtual button's settings as properties that raise a change notification only when set
 * to a different value, so bindings and the list's change tracking see each edit. Changing the
 * margins inside ButtonMask notifies on the mask object, not on the button.
 */
using ReactiveUI;
using SelbeVio;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// One virtual button: an area of the screen (ButtonMask, margins in percent) that sends the
    /// Control sequence of its Type when touched.
    /// </summary>
    public class ReactiveVirtualButton : ReactiveObject
    {
        private int id;
        private bool buttonEnabled;
        private VirtualButtonType type = VirtualButtonType.NoAssignment;
        /// <summary>
        /// Each button gets its own zero-margin mask, so editing one button's margins cannot change
        /// another's.
        /// </summary>
        private ReactiveScreenMask buttonMask = new ReactiveScreenMask();
        private string control = string.Empty;

        public int Id
        {
            get => id;
            set => this.RaiseAndSetIfChanged(ref id, value);
        }

        public bool ButtonEnabled
        {
            get => buttonEnabled;
            set => this.RaiseAndSetIfChanged(ref buttonEnabled, value);
        }

        public VirtualButtonType Type
        {
            get => type;
            set => this.RaiseAndSetIfChanged(ref type, value);
        }

        public ReactiveScreenMask ButtonMask
        {
            get => buttonMask;
            // ReactiveScreenMask keeps the default reference equality, so this raises only when a
            // different mask object is assigned.
            set => this.RaiseAndSetIfChanged(ref buttonMask, value);
        }

        public string Control
        {
            get => control;
            set => this.RaiseAndSetIfChanged(ref control, value);
        }
    }
}
