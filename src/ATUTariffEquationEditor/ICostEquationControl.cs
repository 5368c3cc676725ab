/*
 * Declares the operations a cost-equation component offers its host: event registration, equation
 * evaluation and error checks, reading computed costs, contract-tier selection and grid display.
 */
namespace BelneLia.ATUTariffEquationEditor
{
    public interface ICostEquationControl
    {
        void AddEventSink(CostEquationEvent eventSink);
        bool EvaluateAllEquations();        
        bool ErrorExists();
        int GetNumOfEquations();
        /// <summary>
        /// Both arrays are passed by ref, so an implementation may replace them with new arrays.
        /// </summary>
        bool RetrieveCostValues(ref double[] costValues, ref string[] costNames);
        void SetCurrentContractTier(string ctrctName, string tierName, int eqnType);
        void SetCurrentContractTier(string ctrctName, string tierName, bool IsFixedCost);
        bool UnloadEvaluationEngine();
        void PopulateGrid();
        bool UseExcel { get; set; }
        string Product_Version { get;  }


    };
}
