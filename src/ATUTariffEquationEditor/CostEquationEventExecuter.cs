/*
 * Defines a dispatch-only COM interface with a fixed GUID whose single method raises a
 * button-click event carrying a CancelChanges flag.
 */
using System;
using System.Runtime.InteropServices;

namespace BelneLia.ATUTariffEquationEditor
{
    [Guid("190DC4AD-F954-4D1A-9972-B115E9182F0C")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICostEquationEventExecuter
    {
        void FireButtonClickEvent(bool CancelChanges);
    }
}
