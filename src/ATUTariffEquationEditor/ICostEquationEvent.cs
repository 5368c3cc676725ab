/*
 * Defines a dispatch-only COM interface with a fixed GUID whose single method receives a button
 * click and its CancelChanges flag.
 */
using System;
using System.Runtime.InteropServices;

namespace BelneLia.ATUTariffEquationEditor
{
    [Guid("B469AEA3-9BFD-438E-A768-C7EE79804FF4")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICostEquationEvent
    {

        void OnClickButton(bool CancelChanges);

    }
}
