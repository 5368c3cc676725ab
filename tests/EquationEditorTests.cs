/*
 * Drives the tariff equation editor control against the data set from
 * DataManager.GetDataManager(), loaded from TariffData.xml beside the test binaries. The
 * constructor rewrites that file from its starting contents, reloads the data set and builds a new
 * control, then locates the grid, its DataGridView and the equation box by type. Dispose closes
 * the form and rewrites the file again. Test parallelization is off, and every test shares the one
 * file. Input arrives either by setting cells and box text directly or by calling protected On*
 * handlers through Raise.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelneLia.ATUDataManager;
using BelneLia.ATUDataManager.TariffData;
using BelneLia.ATUTariffEquationEditor;
using BelneLia.EquationLibrary;
using BelneLia.IntellisenseBox;
using Infragistics.Win.UltraWinGrid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EquationEditorTests : IDisposable
{
	/// <summary>
	/// Read once when the class loads, before any test writes, so the constructor and Dispose can
	/// restore the file after tests that save into it.
	/// </summary>
	private static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TariffData.xml");
	private static readonly string ShippedData = File.ReadAllText(DataFile);
	private TariffDataSet m_Data = DataManager.GetDataManager().Tariff_Data;
	private Form m_Form = new Form();
	private EquationEditorControl m_Control;
	private UltraGrid m_Grid;
	private DataGridView m_View;
	private MagicTextBox m_Box;

	public EquationEditorTests()
	{
		File.WriteAllText(DataFile, ShippedData);
		m_Data.Clear();
		m_Data.ReadXml(DataFile);
		// Marks every reloaded row Unchanged, so only a test's own edits are pending.
		m_Data.AcceptChanges();
		m_Control = new EquationEditorControl();
		m_Form.Controls.Add(m_Control);
		// Single throws unless the control holds exactly one grid, one DataGridView inside it and
		// one equation box.
		m_Grid = m_Control.Controls.OfType<UltraGrid>().Single();
		m_View = m_Grid.Controls.OfType<DataGridView>().Single();
		m_Box = m_Control.Controls.OfType<MagicTextBox>().Single();
	}

	public void Dispose()
	{
		m_Form.Dispose();
		File.WriteAllText(DataFile, ShippedData);
	}

	private void Populate(string contract, string tier, int eqnType)
	{
		m_Control.SetCurrentContractTier(contract, tier, eqnType);
		m_Control.PopulateGrid();
	}

	private tblCostEquationRow Equation(string name)
	{
		// Deleted rows are skipped because their current field values cannot be read; Single
		// throws when the name is missing or repeated.
		return m_Data.tblCostEquation.Rows.Cast<tblCostEquationRow>().Single(r => r.RowState != DataRowState.Deleted && r.EquationName == name);
	}

	private static void Raise(Control control, string method, object e)
	{
		// Looks up a non-public instance method taking exactly the argument's runtime type, such
		// as OnKeyDown(KeyEventArgs), and calls it to simulate user input.
		control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new[] { e });
	}

	[Fact]
	public void PopulateGridShowsTheEquationsAndSelectsTheCurrentOne()
	{
		Populate("Residential", "Tier1", 2);

		Assert.Equal(new[] { "Contract", "Tier", "Type", "Equation", "Value", "Notes" }, m_View.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText));
		Assert.Equal("Contract: Residential Tier: Tier1 Cost Type: Variable Cost", m_Grid.Text);
		Assert.Equal("Residential.Tier1.Variable Cost", m_Grid.ActiveRow.Cells["EquationName"].Value);
		Assert.Equal("EnergyRate * (1 + TaxRate)", m_Box.TextBox.Text);
		Assert.False(m_Control.ErrorExists());
	}

	[Fact]
	public void PopulateGridAddsAZeroEquationForAMissingCurrentOne()
	{
		Populate("Commercial", "Tier1", 1);

		Assert.Equal("0", Equation("Commercial.Tier1.Fixed Cost").EquationString);
		Assert.Equal("0", Equation("Commercial.Tier1.Fixed Cost").RHSValue);
		// Three equations plus the added zero one.
		Assert.Equal(4, m_View.Rows.Count);

		Populate("", "", 1);
		Assert.Equal("", m_Grid.Text);
	}

	[Fact]
	public void AFailingPopulateIsShownDisablesTheBoxAndSetsErrorExists()
	{
		// A null value in the third equation makes populating fail. The error dialog is modal, so
		// a 200 ms WinForms timer, which ticks while that dialog's message loop runs, closes every
		// modal form to let Populate return.
		m_Data.tblCostEquation.Rows[2]["RHSValue"] = DBNull.Value;
		Timer closer = new Timer();
		closer.Interval = 200;
		closer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
				form.Close();
		};
		closer.Start();

		Populate("Residential", "Tier1", 2);
		closer.Stop();

		Assert.True(m_Control.ErrorExists());
		Assert.False(m_Box.Enabled);
	}

	[Fact]
	public void SetCurrentContractTierChoosesTheCostType()
	{
		// Indexed by eqnType - 1; type 8 is expected to fall back to Fixed Cost, and the bool
		// overload with false to Variable Cost.
		string[] types = { "Fixed Cost", "Variable Cost", "Min Usage", "Max Usage", "Min Rate", "Max Rate", "Summer", "Fixed Cost" };
		for (int eqnType = 1; eqnType <= 8; eqnType++)
		{
			Populate("Residential", "Tier1", eqnType);
			Assert.EndsWith("Cost Type: " + types[eqnType - 1], m_Grid.Text);
		}
		m_Control.SetCurrentContractTier("Residential", "Tier1", false);
		m_Control.PopulateGrid();
		Assert.EndsWith("Variable Cost", m_Grid.Text);
	}

	[Fact]
	public void APeriodCostTypeNeedsExactlyOnePeriodWithOrderNumberOne()
	{
		// A second period with OrderNumber 1 makes the Summer type (7) fail, as does having no
		// periods at all.
		m_Data.Periods.Rows[1]["OrderNumber"] = 1;
		Assert.Contains("OrderNumber = 1", Assert.Throws<Exception>(() => m_Control.SetCurrentContractTier("Residential", "Tier1", 7)).Message);

		m_Data.Periods.Clear();
		Assert.Throws<Exception>(() => m_Control.SetCurrentContractTier("Residential", "Tier1", 7));
	}

	[Fact]
	public void TheEquationBoxWritesAndEvaluatesTheSelectedEquation()
	{
		Populate("Residential", "Tier1", 2);
		tblCostEquationRow row = Equation("Residential.Tier1.Variable Cost");

		// The caret after "2 * " is where a double-clicked variable is inserted; with DemandCharge
		// at 15 the stored value becomes 2 * 15 = 30.
		m_Box.TextBox.Text = "2 * ";
		m_Box.TextBox.SelectionStart = 4;
		ListBox variables = m_Box.Controls.OfType<ListBox>().Single();
		Assert.Equal(4, variables.Items.Count);
		variables.SelectedIndex = 2;
		Raise(variables, "OnDoubleClick", EventArgs.Empty);
		Assert.Equal("2 * DemandCharge", row.EquationString);
		Assert.Equal("30", row.RHSValue);
		Assert.False(row.HasErrors);

		// An incomplete expression clears the value and marks both the column and the row with
		// errors, and RetrieveCostValues then returns false.
		m_Box.TextBox.Text = "DemandCharge +";
		Assert.Equal("", row.RHSValue);
		double[] costValues = new double[3];
		string[] costNames = new string[3];
		Assert.False(m_Control.RetrieveCostValues(ref costValues, ref costNames));
		Assert.Contains("Missing operand", row.GetColumnError("EquationString"));
		Assert.NotEqual("", row.RowError);

		m_Box.TextBox.Text = "Unknown * 2";
		Assert.Contains("Unknown", row.GetColumnError("EquationString"));
	}

	[Fact]
	public void EditingARowPicksFromListsAndRenamesTheEquation()
	{
		Populate("Residential", "Tier1", 2);
		Assert.Equal(new object[] { "Residential", "Commercial" }, ((DataGridViewComboBoxColumn)m_View.Columns["ContractID"]).Items.Cast<object>());
		Assert.Equal(6, ((DataGridViewComboBoxColumn)m_View.Columns["CostType"]).Items.Count);

		// Changing the contract refills the row's tier list and rebuilds EquationName as
		// contract.tier.cost type.
		m_View.Rows[2].Cells["ContractID"].Value = "Residential";
		Assert.Equal(new object[] { "Tier1", "Tier2" }, ((DataGridViewComboBoxCell)m_View.Rows[2].Cells["TierID"]).Items.Cast<object>());
		Assert.Equal("Residential.Tier1.Fixed Cost", m_Data.tblCostEquation.Rows[2]["EquationName"]);

		m_View.Rows[2].Cells["CostType"].Value = "Max Rate";
		Assert.Equal("Residential.Tier1.Max Rate", m_Data.tblCostEquation.Rows[2]["EquationName"]);

		// An empty contract is rejected by throwing out of the cell assignment itself.
		Assert.Equal("Contract must not be empty.", Assert.Throws<CostEquationException>(() => m_View.Rows[2].Cells["ContractID"].Value = "").Message);

		// Clicking the grid's only button takes the grid from three rows to four.
		Raise(m_Grid.Controls.OfType<Button>().Single(), "OnClick", EventArgs.Empty);
		Assert.Equal(4, m_View.Rows.Count);
	}

	[Fact]
	public void DeletingRowsClearsTheTiersCostFromFields()
	{
		Populate("Residential", "Tier1", 2);
		m_View.ClearSelection();
		m_View.Rows[0].Selected = true;
		m_View.Rows[1].Selected = true;

		// Deleting two of three rows leaves one and is expected to zero the tier's FixedCostFrom
		// and VariableCostFrom.
		Raise(m_View, "OnKeyDown", new KeyEventArgs(Keys.Delete));

		DataRow tier = m_Data.Tiers.Select("UtilityRef = 'Residential' AND TierID = 'Tier1'")[0];
		Assert.Equal(0.0, tier["FixedCostFrom"]);
		Assert.Equal(0.0, tier["VariableCostFrom"]);
		Assert.Equal(1, m_Control.GetNumOfEquations());
	}

	[Fact]
	public void EvaluateAllEquationsRecomputesEveryValue()
	{
		Populate("Residential", "Tier1", 2);
		// The edited equation is not the current one, so only EvaluateAllEquations gives it a
		// value: DemandCharge yields 15.
		Equation("Commercial.Tier2.Fixed Cost").EquationString = "DemandCharge";

		Assert.True(m_Control.EvaluateAllEquations());
		Assert.Equal("15", Equation("Commercial.Tier2.Fixed Cost").RHSValue);
	}

	[Fact]
	public void GetNumOfEquationsLeavesDeletedOnesOut()
	{
		Populate("Residential", "Tier1", 2);
		Equation("Commercial.Tier2.Fixed Cost").Delete();

		Assert.Equal(2, m_Control.GetNumOfEquations());
	}

	[Fact]
	public void RetrieveCostValuesFillsTheHostsArrays()
	{
		Populate("Residential", "Tier1", 2);
		double[] costValues = new double[3];
		string[] costNames = new string[3];
		double[] none = new double[0];

		Assert.True(m_Control.RetrieveCostValues(ref costValues, ref costNames));
		// Row order: 9.5, then EnergyRate * (1 + TaxRate) = 0.132, then 39.5; an empty target
		// array or a blank value makes the call return false.
		Assert.Equal(new[] { 9.5, 0.132, 39.5 }, costValues);
		Assert.Equal("Commercial.Tier2.Fixed Cost", costNames[2]);
		Assert.False(m_Control.RetrieveCostValues(ref none, ref costNames));

		Equation("Commercial.Tier2.Fixed Cost")["RHSValue"] = "";
		Assert.False(m_Control.RetrieveCostValues(ref costValues, ref costNames));
	}

	[Fact]
	public void UseExcelEvaluatesThroughExcelUntilUnloaded()
	{
		// Excel is switched on before populating; after UnloadEvaluationEngine, edits still
		// evaluate.
		m_Control.UseExcel = true;
		Populate("Residential", "Tier1", 2);
		tblCostEquationRow row = Equation("Residential.Tier1.Variable Cost");
		Assert.Equal("0.132", row.RHSValue);

		m_Box.TextBox.Text = "EnergyRate +";
		Assert.Equal("", row.RHSValue);
		Assert.True(row.HasErrors);

		Assert.True(m_Control.UnloadEvaluationEngine());
		m_Box.TextBox.Text = "TaxRate";
		Assert.Equal("0.1", row.RHSValue);
	}

	[Fact]
	public void TheHostsOkSavesAndCancelDropsTheChanges()
	{
		CostEquationEvent costEquationEvent = new CostEquationEvent();
		bool? heard = null;
		costEquationEvent.OnClickButton += delegate(bool cancelChanges) { heard = cancelChanges; };
		m_Control.AddEventSink(costEquationEvent);
		Populate("Residential", "Tier1", 2);

		m_Box.TextBox.Text = "TaxRate * 3";
		// OK writes the data to the file; Cancel returns the equation to the last saved text, and
		// the host handler hears the flag either way.
		costEquationEvent.FireButtonClickEvent(false);
		Assert.False(heard);
		Assert.Contains("<EquationString>TaxRate * 3</EquationString>", File.ReadAllText(DataFile));

		m_Box.TextBox.Text = "1";
		costEquationEvent.FireButtonClickEvent(true);
		Assert.True(heard);
		Assert.Equal("TaxRate * 3", Equation("Residential.Tier1.Variable Cost").EquationString);

		string saved = File.ReadAllText(DataFile);
		// A validation failure throws and leaves the file as it was; the message names the first
		// offending row.
		m_Data.tblCostEquation.Rows[0]["CostType"] = "";
		m_Data.tblCostEquation.Rows[1]["EquationString"] = "2";
		Assert.Equal("Cost type is not selected for equation Residential.Tier1.Fixed Cost", Assert.Throws<CostEquationException>(() => costEquationEvent.FireButtonClickEvent(false)).Message);
		Assert.Equal(saved, File.ReadAllText(DataFile));
	}

	[Fact]
	public void ClosingTheFormCommitsTheCellBeingEdited()
	{
		// The form is shown so the grid can open a real editing control; closing it must commit
		// the pending text.
		m_Form.Show();
		Populate("Residential", "Tier1", 2);
		m_View.CurrentCell = m_View.Rows[0].Cells["Notes"];
		m_View.BeginEdit(false);
		m_View.EditingControl.Text = "edited";

		m_Form.Close();

		Assert.Equal("edited", m_Data.tblCostEquation.Rows[0]["Notes"]);
	}

	[Fact]
	public void ProductVersionIs38()
	{
		Assert.Equal("38.0", ((ICostEquationControl)m_Control).Product_Version);
	}

	[Fact]
	public void TheEvaluatorHandlesPrecedenceAndReportsWhatIsWrong()
	{
		EvaluationControl evaluator = new EvaluationControl();
		evaluator.Variables = m_Data.tblCostComponent;
		evaluator.VariableNameField = "CostName";
		evaluator.VariableValueField = "CostValue";
		evaluator.InitializeVariables();

		// Multiplication binds first: 9.5 + 15 * 2 = 39.5.
		Assert.Equal(39.5, evaluator.EvaluateEx("CustomerCharge + DemandCharge * 2"));
		Assert.Equal(-0.25, evaluator.EvaluateEx("(1 - 2) / 4"));
		Assert.Contains("closing parenthesis", Assert.ThrowsAny<Exception>(() => evaluator.EvaluateEx("2 * (3")).Message);
		// An unknown name is left in place by substitution, so the engine's message names it;
		// Evaluate throws as well.
		Assert.Contains("CustomerChargeX", Assert.ThrowsAny<Exception>(() => evaluator.EvaluateEx("CustomerChargeX")).Message);
		Assert.ThrowsAny<Exception>(() => evaluator.Evaluate("CustomerChargeX"));
	}
}
