/*
 * Builds the tariff schema in code: five named tables whose text columns default to an empty
 * string and whose number columns hold doubles, ready for DataManager's ReadXml. TariffTable makes
 * a DataTable create rows of a chosen DataRow subclass, and those row classes reach their columns
 * by name through typed properties, so foreach over a table yields typed rows.
 */
using System;
using System.Collections;
using System.Data;

namespace BelneLia.ATUDataManager.TariffData
{
	public class TariffDataSet : DataSet
	{
		public readonly TariffTable<tblCostEquationRow> tblCostEquation = new TariffTable<tblCostEquationRow>("tblCostEquation");
		/// <summary>
		/// A plain DataTable, so its rows are ordinary DataRow objects with no typed properties.
		/// </summary>
		public readonly DataTable tblCostComponent = new DataTable("tblCostComponent");
		public readonly TariffTable<tblContractsRow> tblContracts = new TariffTable<tblContractsRow>("tblContracts");
		public readonly TariffTable<TiersRow> Tiers = new TariffTable<TiersRow>("Tiers");
		public readonly TariffTable<PeriodsRow> Periods = new TariffTable<PeriodsRow>("Periods");

		public TariffDataSet()
		{
			DataSetName = "TariffData";
			AddTable(tblCostEquation, "ContractID TierID CostType EquationString RHSValue EquationName Notes", "");
			AddTable(tblCostComponent, "CostName CostDescription", "CostValue");
			AddTable(tblContracts, "UtilityRef", "");
			AddTable(Tiers, "UtilityRef TierID", "VariableCostFrom FixedCostFrom MinRateFrom MaxRateFrom MinUsageFrom MaxUsageFrom");
			AddTable(Periods, "ID", "OrderNumber");
		}

		/// <summary>
		/// Number names are split with empty entries removed, so an empty list such as
		/// tblCostEquation's adds no columns. Text columns default to "" so that new rows hold an
		/// empty string rather than DBNull, which the row properties' string casts would reject;
		/// number columns have no default and stay DBNull until set.
		/// </summary>
		private void AddTable(DataTable table, string textColumns, string numberColumns)
		{
			foreach (string name in textColumns.Split(' '))
			{
				table.Columns.Add(name, typeof(string)).DefaultValue = "";
			}
			foreach (string name in numberColumns.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				table.Columns.Add(name, typeof(double));
			}
			Tables.Add(table);
		}
	}

	public class TariffTable<TRow> : DataTable, IEnumerable where TRow : DataRow
	{
		public TariffTable(string tableName) : base(tableName)
		{
		}

		/// <summary>
		/// DataTable is not enumerable by itself; this hands out the Rows enumerator.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Rows.GetEnumerator();
		}

		protected override Type GetRowType()
		{
			return typeof(TRow);
		}

		/// <summary>
		/// DataTable calls this for every new row, including rows loaded by ReadXml. Activator
		/// needs a public constructor on TRow taking one DataRowBuilder, which every row class
		/// below has; without one, row creation throws.
		/// </summary>
		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return (DataRow)Activator.CreateInstance(typeof(TRow), builder);
		}
	}

	public class tblCostEquationRow : DataRow
	{
		public tblCostEquationRow(DataRowBuilder rb) : base(rb)
		{
		}

		public string ContractID { get { return (string)this["ContractID"]; } }
		public string TierID { get { return (string)this["TierID"]; } }
		public string CostType { get { return (string)this["CostType"]; } }
		public string EquationString { get { return (string)this["EquationString"]; } set { this["EquationString"] = value; } }
		public string RHSValue { get { return (string)this["RHSValue"]; } }
		public string EquationName { get { return (string)this["EquationName"]; } set { this["EquationName"] = value; } }
	}

	public class tblContractsRow : DataRow
	{
		public tblContractsRow(DataRowBuilder rb) : base(rb)
		{
		}

		public string UtilityRef { get { return (string)this["UtilityRef"]; } }
	}

	public class TiersRow : DataRow
	{
		public TiersRow(DataRowBuilder rb) : base(rb)
		{
		}

		public string TierID { get { return (string)this["TierID"]; } }
		/// <summary>
		/// These are write-only, so the values can be set through the row but only read back
		/// through the indexer.
		/// </summary>
		public double VariableCostFrom { set { this["VariableCostFrom"] = value; } }
		public double FixedCostFrom { set { this["FixedCostFrom"] = value; } }
		public double MinRateFrom { set { this["MinRateFrom"] = value; } }
		public double MaxRateFrom { set { this["MaxRateFrom"] = value; } }
		public double MinUsageFrom { set { this["MinUsageFrom"] = value; } }
		public double MaxUsageFrom { set { this["MaxUsageFrom"] = value; } }
	}

	public class PeriodsRow : DataRow
	{
		public PeriodsRow(DataRowBuilder rb) : base(rb)
		{
		}

		public string ID { get { return (string)this["ID"]; } }
	}
}
