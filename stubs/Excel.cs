// Stand-in for Microsoft Excel's Application, a host program that can't be had here: only Evaluate and Quit,
// with the arithmetic handed to System.Data's expression engine.
using System;
using System.Data;

namespace Microsoft.Office.Interop.Excel
{
	public class Application
	{
		private const int ErrorValue = -2146826259;
		private bool m_Quit;

		public object Evaluate(object Name)
		{
			if (m_Quit)
				throw new InvalidOperationException("Excel has quit.");
			try
			{
				return Convert.ToDouble(new DataTable().Compute(Convert.ToString(Name), null));
			}
			catch (Exception)
			{
				return ErrorValue;
			}
		}

		public void Quit()
		{
			m_Quit = true;
		}
	}
}
