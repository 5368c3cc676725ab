/*
 * Opens the tariff equation editor in a window for one contract, tier and cost type taken from the
 * command line. Its OK and Cancel buttons report to the editor through a CostEquationEvent. After
 * the window closes it prints the error flag, the equation count and each named cost value, then
 * unloads the evaluation engine.
 */
using System;
using System.Windows.Forms;
using BelneLia.ATUTariffEquationEditor;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Form form = new Form();
		form.Text = "Tariff Cost Equations";
		form.Size = new System.Drawing.Size(720, 520);
		EquationEditorControl control = new EquationEditorControl();
		control.Dock = DockStyle.Fill;
		CostEquationEvent costEquationEvent = new CostEquationEvent();
		control.AddEventSink(costEquationEvent);
		// The length check lets the optional fourth argument be left out; args[0] to args[2] are
		// required, and args[2] must parse as an integer.
		control.UseExcel = args.Length > 3 && args[3] == "excel";
		FlowLayoutPanel buttons = new FlowLayoutPanel();
		buttons.Dock = DockStyle.Bottom;
		buttons.Height = 34;
		// Each iteration captures its own cancelChanges, so OK fires false and Cancel fires true;
		// a rejected change surfaces as CostEquationException and is shown in a message box.
		foreach (bool cancelChanges in new bool[] { false, true })
		{
			Button button = new Button();
			button.Text = cancelChanges ? "Cancel" : "OK";
			button.Click += delegate
			{
				try
				{
					costEquationEvent.FireButtonClickEvent(cancelChanges);
				}
				catch (CostEquationException ex)
				{
					MessageBox.Show(ex.Message, "Tariff Cost Equation");
				}
			};
			buttons.Controls.Add(button);
		}
		form.Controls.Add(control);
		form.Controls.Add(buttons);
		control.SetCurrentContractTier(args[0], args[1], int.Parse(args[2]));
		control.PopulateGrid();
		Application.Run(form);

		Console.WriteLine("ErrorExists: " + control.ErrorExists());
		Console.WriteLine("Equations: " + control.GetNumOfEquations());
		double[] costValues = new double[control.GetNumOfEquations()];
		string[] costNames = new string[costValues.Length];
		if (control.RetrieveCostValues(ref costValues, ref costNames))
		{
			for (int i = 0; i < costValues.Length; i++)
			{
				Console.WriteLine(costNames[i] + " = " + costValues[i]);
			}
		}
		else
		{
			Console.WriteLine("The cost values are not available.");
		}
		control.UnloadEvaluationEngine();
	}
}
