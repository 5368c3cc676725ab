/*
 * Lazily creates one shared manager that loads TariffData.xml from the program's folder into a
 * TariffDataSet and saves the whole set back to that file.
 */
using System;
using System.IO;
using BelneLia.ATUDataManager.TariffData;

namespace BelneLia.ATUDataManager
{
	public class DataManager
	{
		private static DataManager m_DataManager;
		private string m_FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TariffData.xml");
		public TariffDataSet Tariff_Data = new TariffDataSet();

		private DataManager()
		{
			// A missing or unreadable file makes this throw, so GetDataManager throws too, leaves
			// the field null and tries again on its next call.
			Tariff_Data.ReadXml(m_FileName);
			Tariff_Data.AcceptChanges();
		}

		public static DataManager GetDataManager()
		{
			if (m_DataManager == null)
			{
				m_DataManager = new DataManager();
			}
			return m_DataManager;
		}

		public void SaveTariffDataCostEquationsTable()
		{
			Tariff_Data.WriteXml(m_FileName);
			Tariff_Data.tblCostEquation.AcceptChanges();
		}
	}
}
