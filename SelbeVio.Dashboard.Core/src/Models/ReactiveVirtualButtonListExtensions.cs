/*
 * Converts virtual buttons between the reactive list model and plain VirtualButtonData records, in
 * both directions. The button's enabled flag is carried inside the data's Type field, with Off
 * meaning disabled.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;


namespace SelbeVio.Dashboard.Core.Models
{
    public static class ReactiveVirtualButtonListExtensions
    {
        public static List<VirtualButtonData> ConvertVirtualButtonList(this ReactiveList<ReactiveVirtualButton> rvbl)
        {
            List<VirtualButtonData> result = new List<VirtualButtonData>();

            foreach (ReactiveVirtualButton rvb in rvbl)
            {
                // A disabled button is written with type Off whatever its stored type, and Id is
                // narrowed to a byte.
                result.Add(new VirtualButtonData()
                {
                    Id = (byte)rvb.Id,
                    Type = (rvb.ButtonEnabled ? rvb.Type : VirtualButtonType.Off),
                    Button = rvb.ButtonMask.ConvertToSelbeVioScreenMask(),
                    Control = rvb.Control
                });
            }

            return result;
        }

        public static ReactiveVirtualButton ConvertToReactiveVirtualButton(this VirtualButtonData vb)
        {
            ReactiveVirtualButton rvb = new ReactiveVirtualButton();

            rvb.Id = vb.Id;
            // Off in the data becomes a disabled button whose type is reset to NoAssignment.
            rvb.ButtonEnabled = (vb.Type != VirtualButtonType.Off);
            rvb.Type = (vb.Type == VirtualButtonType.Off ? VirtualButtonType.NoAssignment : vb.Type);

            rvb.ButtonMask.Left = vb.Button.Left;
            rvb.ButtonMask.Top = vb.Button.Top;
            // Right and Bottom are taken as 100 minus the data value, so a data Right of 30 gives
            // a mask Right of 70.
            rvb.ButtonMask.Right = 100 - vb.Button.Right;
            rvb.ButtonMask.Bottom = 100 - vb.Button.Bottom;
            rvb.ButtonMask.Left = vb.Button.Left;
            rvb.ButtonMask.Top = vb.Button.Top;
            rvb.ButtonMask.Right = 100 - vb.Button.Right;
            rvb.ButtonMask.Bottom = 100 - vb.Button.Bottom;

            rvb.Control = vb.Control;

            return rvb;
        }
    }
}
