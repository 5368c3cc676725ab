/*
 * Raises a COM-visible button-click event: FireButtonClickEvent forwards the cancel flag to
 * OnClickButton subscribers, exposed to COM through ICostEquationEvent.
 */
using System.Runtime.InteropServices;







namespace BelneLia.ATUTariffEquationEditor

{
    [ProgId("ATUTariffEquationEditor.CostEquationEvent"), GuidAttribute("43F38EA3-61CA-4706-ABF2-0E67B3807AB9")]

    [ClassInterface(ClassInterfaceType.None)]

    [ComSourceInterfaces(typeof(ICostEquationEvent))]

    public class CostEquationEvent : ICostEquationEventExecuter

    {

        public event ButtonClick OnClickButton;



        public virtual void FireButtonClickEvent(bool CancelChanges)

        {

            // With no subscribers the event is null, so skipping the call avoids a null-reference
            // exception.
            if (OnClickButton != null)

                OnClickButton(CancelChanges);

        }

    }

}
