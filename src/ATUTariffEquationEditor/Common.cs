/*
 * Declares a callback delegate, hidden from COM, taking one CancelChanges flag.
 */
namespace BelneLia.ATUTariffEquationEditor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ButtonClick(bool CancelChanges);
}
