/*
 * Evaluates arithmetic equations after swapping known variable names for their values, using
 * either System.Data's expression engine or an Excel Application that is created on first use and
 * kept until UnloadExcel. InitializeVariables must run after Variables and both field names are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BelneLia.EquationLibrary
{
	public class EvaluationControl
	{
		private Dictionary<string, double> m_Variables = new Dictionary<string, double>();
		private Microsoft.Office.Interop.Excel.Application m_Excel;
		public DataTable Variables;
		public string VariableNameField;
		public string VariableValueField;
		public bool IsInitialized;

		public void InitializeVariables()
		{
			m_Variables.Clear();
			foreach (DataRow dr in Variables.Rows)
			{
				// A repeated name keeps its last value.
				m_Variables[(string)dr[VariableNameField]] = Convert.ToDouble(dr[VariableValueField]);
			}
		}

		private string SubstituteVariables(string equation)
		{
			// Known names become parenthesized invariant-culture values, e.g. 1 + TaxRate with 0.1
			// gives 1 + (0.1); unknown names stay as written so the engine reports them.
			return Regex.Replace(equation, @"[A-Za-z_]\w*", m => m_Variables.ContainsKey(m.Value) ? "(" + m_Variables[m.Value].ToString("R", CultureInfo.InvariantCulture) + ")" : m.Value);
		}

		public double EvaluateEx(string equation)
		{
			return Convert.ToDouble(new DataTable().Compute(SubstituteVariables(equation), null));
		}

		public double Evaluate(string equation)
		{
			if (m_Excel == null)
			{
				m_Excel = new Microsoft.Office.Interop.Excel.Application();
			}
			object result = m_Excel.Evaluate(SubstituteVariables(equation));
			if (!(result is double))
			{
				throw new ArgumentException("Excel cannot evaluate the equation.");
			}
			return (double)result;
		}

		public void UnloadExcel()
		{
			if (m_Excel != null)
			{
				m_Excel.Quit();
				m_Excel = null;
			}
		}
	}
}
