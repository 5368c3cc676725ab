using System;

namespace BelneLia.ATUTariffEquationEditor

{

    public class CostEquationException : ApplicationException

    {

        // Contructors take Message only or Message and inner exception.

        public CostEquationException(string msg) : base(msg)

        {

        }
        /// <summary>
        /// Keeps the underlying failure as InnerException, so its stack trace survives the
        /// wrapping.
        /// </summary>
        public CostEquationException(string msg, Exception innerException) : base(msg, innerException)

        {

        }

    }

}
