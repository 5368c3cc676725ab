/*
 * Edits the cost equations in the tariff data's tblCostEquation table through a bound grid and an
 * equation text box, and evaluates each equation against the cost components in tblCostComponent.
 * The constructor gets the shared DataManager, builds the controls and prepares the evaluator. A
 * host then calls SetCurrentContractTier and PopulateGrid, which binds the data, evaluates every
 * row, and selects or creates the row for the current contract, tier and cost type. Typing in the
 * text box writes the equation into the active row and evaluates it again at once. Evaluation
 * failures are stored as DataRow errors, which the bound ErrorProvider displays. A button event
 * from the event sink either rejects pending edits or renames the equation keys and saves them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win;
using BelneLia.ATUDataManager;
using BelneLia.ATUDataManager.TariffData;
using BelneLia.EquationLibrary;

namespace BelneLia.ATUTariffEquationEditor
{
	public class EquationEditorControl : System.Windows.Forms.UserControl, ICostEquationControl
	{
		private System.ComponentModel.IContainer components;

		public string Product_Version
		{
			get
			{
				return ProductAttributes.sProductVersion;
			}
		}

		/// <summary>
		/// The three parts of the current equation key. SetCurrentContractTier sets them and
		/// PopulateGrid reads them; while any of them is empty, PopulateGrid neither sets a caption
		/// nor selects or creates a row.
		/// </summary>
		private string m_CurrentContractName = string.Empty;
		private string m_CurrentTierName = string.Empty;
		private string m_CurrentCostType = string.Empty;
		private BelneLia.IntellisenseBox.MagicTextBox eqnTextBox;
		private System.Windows.Forms.ErrorProvider eqnErrorProvider;
		private System.Windows.Forms.Label eqnLbl;

		private BelneLia.ATUDataManager.DataManager atudmDataManager;
		/// <summary>
		/// PopulateGrid sets this to true when it catches an exception and resets it to false when
		/// it succeeds; ErrorExists returns it.
		/// </summary>
		private bool m_EquationErrorExists;
		private BelneLia.EquationLibrary.EvaluationControl EvalControl;
		/// <summary>
		/// CurrentRows excludes deleted rows, so the Periods lookup in SetCurrentContractTier
		/// ignores rows that were removed but not yet saved.
		/// </summary>
		DataViewRowState DATAVIEWROWSTATE_NOT_DELETED = DataViewRowState.CurrentRows;
		private CostEquationEvent eventSrc;
		private Infragistics.Win.UltraWinGrid.UltraGrid eqEquationGrid;
		/// <summary>
		/// Decides whether EvaluateEquation calls Evaluate or EvaluateEx, and whether
		/// UnloadEvaluationEngine calls UnloadExcel.
		/// </summary>
		private bool m_UseExcel;

		/// <summary>
		/// The data manager must be fetched first because InitializeEvaluationControl reads
		/// Tariff_Data. InitializeComponent must run before it because eqnTextBox is created there
		/// and InitializeEvaluationControl hooks its inner TextBox.
		/// </summary>
		public EquationEditorControl()
		{
			atudmDataManager = DataManager.GetDataManager();
			InitializeComponent();
			MapDataFieldsToGridColumns();
			InitializeEvaluationControl();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// This subscription happens here and not in the constructor because ParentForm is only
			// known once the control sits on a form.
			this.ParentForm.FormClosing += new FormClosingEventHandler(ParentForm_FormClosing);
		}

		private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (eqEquationGrid.ActiveCell != null && eqEquationGrid.ActiveCell.IsInEditMode)
			{
				//force the grid to loose focus which will force any edited cell to loose focus
				//which will force a check of the edited text.
				eqEquationGrid.ActiveRow = null;
			}
		}

		private void MapDataFieldsToGridColumns()
		{
		}

		/// <summary>
		/// Doubles single quotes for DataTable.Select filter literals, so a value like A'B becomes
		/// A''B and stays inside the quoted string; a null value is returned as null.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Called from the error paths of PopulateGrid and SaveData; when Excel is not in use it
		/// does nothing, and it returns true in every case.
		/// </summary>
		public virtual bool UnloadEvaluationEngine()
		{
			if (m_UseExcel == true)
			{
				EvalControl.UnloadExcel();
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Binds the evaluator's variables to tblCostComponent, so a name in an equation is
		/// resolved through the CostName column and its value comes from the CostValue column.
		/// </summary>
		private void InitializeEvaluationControl()
		{
			eqnTextBox.TextBox.TextChanged += new EventHandler(eqnTextBox_TextChanged);
			EvalControl = new EvaluationControl();
			EvalControl.Variables = atudmDataManager.Tariff_Data.tblCostComponent;
			EvalControl.VariableNameField = "CostName";
			EvalControl.VariableValueField = "CostValue";
			EvalControl.InitializeVariables();
			EvalControl.IsInitialized = true;
			EvalControl.InitializeVariables();
		}

		public void PopulateGrid()
		{
			try
			{
				if (EvalControl == null)
				{
					InitializeEvaluationControl();
				}
				// Accepting the changes here makes the loaded table the baseline, so a later
				// RejectChanges from the cancel button rolls back only to this point.
				atudmDataManager.Tariff_Data.tblCostEquation.AcceptChanges();

				LoadData();
				EvaluateAllEquations();

				if (m_CurrentCostType != string.Empty && m_CurrentTierName != string.Empty && m_CurrentContractName != string.Empty)
				{
					eqEquationGrid.Text = string.Format("Contract: {0} Tier: {1} Cost Type: {2}", m_CurrentContractName, m_CurrentTierName, m_CurrentCostType);
				}
				else
				{
					eqEquationGrid.Text = string.Empty;
				}

				if (m_CurrentCostType != string.Empty && m_CurrentTierName != string.Empty && m_CurrentContractName != string.Empty)
				{
					// The key has the form Contract.Tier.CostType; for example, C1, T2 and Fixed
					// Cost give C1.T2.Fixed Cost. The quotes are escaped so that names containing
					// apostrophes still match.
					tblCostEquationRow[] dr = (tblCostEquationRow[])atudmDataManager.Tariff_Data.tblCostEquation.Select("EquationName='" + EscapeFilterValue(string.Format("{0}.{1}.{2}", m_CurrentContractName, m_CurrentTierName, m_CurrentCostType)) + "'");
					if (dr.Length == 0)
					{
						// When no equation exists yet for the current key, a new row is created
						// with the equation "0" and a value of 0, so the user starts from a valid
						// equation.
						System.Data.DataRow adr = atudmDataManager.Tariff_Data.tblCostEquation.NewRow();
						adr["ContractID"] = m_CurrentContractName;
						adr["TierID"] = m_CurrentTierName;
						adr["CostType"] = m_CurrentCostType;
						adr["EquationString"] = "0";
						adr["RHSValue"] = 0;
						adr["EquationName"] = string.Format("{0}.{1}.{2}", m_CurrentContractName, m_CurrentTierName, m_CurrentCostType);
						atudmDataManager.Tariff_Data.tblCostEquation.Rows.Add(adr);
					}
					else
					{
						// Selects the grid row at the same position as the table row, which relies
						// on the grid rows staying in table order.
						int iIndex = atudmDataManager.Tariff_Data.tblCostEquation.Rows.IndexOf(dr[0]);
						eqEquationGrid.Rows[iIndex].Selected = true;
					}
				}

				m_EquationErrorExists = false;
			}
			catch (CostEquationException ce)
			{
				UnloadEvaluationEngine();
				eqnTextBox.Enabled = false;
				m_EquationErrorExists = true;
				MessageBox.Show(ce.Message,
					"Tariff Cost Equation",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2);
			}
            catch (System.Exception ex)
            {
                UnloadEvaluationEngine();
                this.eqnTextBox.Enabled = false;
                this.m_EquationErrorExists = true;
                MessageBox.Show(ex.Message,
                    "Tariff Cost Equation",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2);
            }
		}

		/// <summary>
		/// Evaluates one row and stores the result in RHSValue as text. For example, a result of
		/// 6.5 is stored as "6.5", and a failure is stored as "". Old errors are cleared first so
		/// that a corrected equation loses its error mark. Deleted rows are skipped because their
		/// current values cannot be read. The assignment happens only when the text differs, so an
		/// unchanged row is not written again.
		/// </summary>
		public bool EvaluateEquation(DataRow dr)
		{
			double dVal = 0;
			bool bSuccess = true;
			dr.ClearErrors();
			if (dr.RowState != DataRowState.Deleted)
			{
				try
				{
					if (m_UseExcel == true)
					{
						dVal = EvalControl.Evaluate((string)dr["EquationString"]);
					}
					else
					{
						dVal = EvalControl.EvaluateEx((string)dr["EquationString"]);
					}
				}
				catch (System.Exception ex)
				{
					// The row error appears on the whole row, and the evaluator's message is
					// attached to the EquationString field for the ErrorProvider.
					SetErrorProviderInformation(dr,
						"The equation contains errors. See Equation fields exclamation for details.",
						"EquationString",
						ex.Message,
						true);
					bSuccess = false;
				}
				string sVal = bSuccess ? dVal.ToString() : "";
				if (sVal != (string)dr["RHSValue"])
				{
					dr["RHSValue"] = sVal;
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Returns true even when some rows fail; failures show up only as row errors and as empty
		/// RHSValue entries.
		/// </summary>
		public bool EvaluateAllEquations()
		{
			foreach (DataRow dr in atudmDataManager.Tariff_Data.tblCostEquation)
			{
				this.EvaluateEquation(dr);
			}
			return true;
		}

		private void SetErrorProviderInformation(DataRow dr, string sRowMessage, string sFieldName, string sFieldMessage, bool bError)
		{
			dr.RowError = sRowMessage;
			dr.SetColumnError(sFieldName, sFieldMessage);
		}

		public bool UseExcel
		{
			get { return m_UseExcel; }
			set { m_UseExcel = value; }
		}

		/// <summary>
		/// A null sink is replaced with a new CostEquationEvent, so the handler always has
		/// something to subscribe to.
		/// </summary>
		public virtual void AddEventSink(CostEquationEvent eventSink)
		{
			if (eventSink == null)
			{
				eventSink = new CostEquationEvent();
			}
			eventSrc = eventSink;
			eventSrc.OnClickButton += new ButtonClick(eventSrc_OnClickButton);
		}

		private void eventSrc_OnClickButton(bool CancelChanges)
		{
			// Cancelling returns tblCostEquation to its state at the last AcceptChanges, which
			// happens in PopulateGrid.
			if (CancelChanges)
			{
				atudmDataManager.Tariff_Data.tblCostEquation.RejectChanges();
			}
			else
			{
				// Keys are rebuilt before saving so that EquationName matches any edited contract,
				// tier or type. A CostEquationException raised by an empty field is not caught
				// here and propagates to whatever raised the event.
				SetEquationNames();
				SaveData(false);
			}
		}

		/// <summary>
		/// Covers only the fixed and variable cost types; the int overload maps the other equation
		/// types.
		/// </summary>
		public virtual void SetCurrentContractTier(string ctrctName, string tierName, bool IsFixedCost)
		{
			this.m_CurrentContractName = ctrctName;
			this.m_CurrentTierName = tierName;
			if (IsFixedCost)
			{
				this.m_CurrentCostType = "Fixed Cost";
			}
			else
			{
				this.m_CurrentCostType = "Variable Cost";
			}
		}

		/// <summary>
		/// Maps the values 1 to 6 to the names used in the CostType value list. For 7, eqnType - 6
		/// gives OrderNumber 1, exactly one non-deleted Periods row must match that number, and its
		/// ID becomes the cost type. Any other value, including 0 or a negative number, falls back
		/// to Fixed Cost.
		/// </summary>
		public virtual void SetCurrentContractTier(string ctrctName, string tierName, int eqnType)
		{
			PeriodsRow[] periodRows;

			this.m_CurrentContractName = ctrctName;
			this.m_CurrentTierName = tierName;
			switch (eqnType)
			{
				case 1:
					m_CurrentCostType = "Fixed Cost";
					break;
				case 2:
					m_CurrentCostType = "Variable Cost";
					break;
				case 3:
					m_CurrentCostType = "Min Usage";
					break;
				case 4:
					m_CurrentCostType = "Max Usage";
					break;
				case 5:
					m_CurrentCostType = "Min Rate";
					break;
				case 6:
					m_CurrentCostType = "Max Rate";
					break;
				case 7:
					periodRows = (PeriodsRow[])atudmDataManager.Tariff_Data.Periods.Select("OrderNumber = " + Convert.ToString(eqnType - 6), null, DATAVIEWROWSTATE_NOT_DELETED);
					if (periodRows.Length != 1)
					{
						throw new System.Exception("Either no records or multiple records exist in Periods for OrderNumber = " + Convert.ToString(eqnType - 6));
					}
					PeriodsRow periodRow = (PeriodsRow)periodRows.GetValue(0);
					m_CurrentCostType = periodRow.ID;
					break;
				default:
					m_CurrentCostType = "Fixed Cost";
					break;
			}
		}

		/// <summary>
		/// Rows.Count still includes rows marked deleted, so they are subtracted; for example, 5
		/// rows with 2 deleted give 3.
		/// </summary>
		public virtual int GetNumOfEquations()
		{
			DataRow[] deletedRows = atudmDataManager.Tariff_Data.tblCostEquation.Select(null, null, DataViewRowState.Deleted);

			return atudmDataManager.Tariff_Data.tblCostEquation.Rows.Count - deletedRows.Length;
		}

		/// <summary>
		/// Fills the arrays in table order and skips deleted rows, so each array needs at least
		/// GetNumOfEquations slots. The method returns false at the first row whose value is ""
		/// (what EvaluateEquation writes on failure) or "(null)"; entries written before that point
		/// stay in the arrays.
		/// </summary>
		public virtual bool RetrieveCostValues(ref double[] costValues, ref string[] costNames)
		{
			int i = 0;
			if (costValues.Length == 0 || costNames.Length == 0)
			{
				return false;
			}
			foreach (tblCostEquationRow dr in atudmDataManager.Tariff_Data.tblCostEquation.Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					if (dr.RHSValue.Equals("") || dr.RHSValue.Equals("(null)"))//there is null value in the column, which is unsaved
					{
						return false;
					}
					else
					{
						costValues.SetValue(Convert.ToDouble(dr.RHSValue), i);
						costNames.SetValue(dr.EquationName, i);
						i = i + 1;
					}
				}
			}

			return true;
		}

		public virtual bool ErrorExists()
		{
			return this.m_EquationErrorExists;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
			this.eqnLbl = new System.Windows.Forms.Label();
			this.eqnTextBox = new BelneLia.IntellisenseBox.MagicTextBox();
			this.eqnErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.eqEquationGrid = new Infragistics.Win.UltraWinGrid.UltraGrid();
			((System.ComponentModel.ISupportInitialize)(this.eqnErrorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eqEquationGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// eqnLbl
			// 
			this.eqnLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.eqnLbl.Location = new System.Drawing.Point(3, 274);
			this.eqnLbl.Name = "eqnLbl";
			this.eqnLbl.Size = new System.Drawing.Size(88, 24);
			this.eqnLbl.TabIndex = 5;
			this.eqnLbl.Text = "Cost Equation = ";
			// 
			// eqnTextBox
			// 
			this.eqnTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.eqnTextBox.Location = new System.Drawing.Point(6, 296);
			this.eqnTextBox.mtbText = "";
			this.eqnTextBox.Name = "eqnTextBox";
			this.eqnTextBox.Size = new System.Drawing.Size(551, 93);
			this.eqnTextBox.TabIndex = 0;
			this.eqnTextBox.UserEdit = false;
			this.eqnTextBox.VariableDescriptionMember = "";
			this.eqnTextBox.VariableDisplayMember = "";
			this.eqnTextBox.VariableList = null;
			this.eqnTextBox.VariableValueMember = "";
			this.eqnTextBox.VariableVisibilityMember = "";
			// 
			// eqnErrorProvider
			// 
			this.eqnErrorProvider.ContainerControl = this;
			// 
			// eqEquationGrid
			// 
			this.eqEquationGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			appearance1.BackColor = System.Drawing.SystemColors.Window;
			appearance1.BorderColor = System.Drawing.SystemColors.InactiveCaption;
			this.eqEquationGrid.DisplayLayout.Appearance = appearance1;
			this.eqEquationGrid.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			this.eqEquationGrid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.True;
			appearance2.BackColor = System.Drawing.SystemColors.ActiveBorder;
			appearance2.BackColor2 = System.Drawing.SystemColors.ControlDark;
			appearance2.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
			appearance2.BorderColor = System.Drawing.SystemColors.Window;
			this.eqEquationGrid.DisplayLayout.GroupByBox.Appearance = appearance2;
			appearance3.ForeColor = System.Drawing.SystemColors.GrayText;
			this.eqEquationGrid.DisplayLayout.GroupByBox.BandLabelAppearance = appearance3;
			this.eqEquationGrid.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			this.eqEquationGrid.DisplayLayout.GroupByBox.Hidden = true;
			appearance4.BackColor = System.Drawing.SystemColors.ControlLightLight;
			appearance4.BackColor2 = System.Drawing.SystemColors.Control;
			appearance4.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
			appearance4.ForeColor = System.Drawing.SystemColors.GrayText;
			this.eqEquationGrid.DisplayLayout.GroupByBox.PromptAppearance = appearance4;
			this.eqEquationGrid.DisplayLayout.MaxColScrollRegions = 1;
			this.eqEquationGrid.DisplayLayout.MaxRowScrollRegions = 1;
			appearance5.BackColor = System.Drawing.SystemColors.Window;
			appearance5.ForeColor = System.Drawing.SystemColors.ControlText;
			this.eqEquationGrid.DisplayLayout.Override.ActiveCellAppearance = appearance5;
			appearance6.BackColor = System.Drawing.SystemColors.Highlight;
			appearance6.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.eqEquationGrid.DisplayLayout.Override.ActiveRowAppearance = appearance6;
			this.eqEquationGrid.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.FixedAddRowOnTop;
			this.eqEquationGrid.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.True;
			this.eqEquationGrid.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
			this.eqEquationGrid.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
			appearance7.BackColor = System.Drawing.SystemColors.Window;
			this.eqEquationGrid.DisplayLayout.Override.CardAreaAppearance = appearance7;
			appearance8.BorderColor = System.Drawing.Color.Silver;
			appearance8.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
			this.eqEquationGrid.DisplayLayout.Override.CellAppearance = appearance8;
			this.eqEquationGrid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
			this.eqEquationGrid.DisplayLayout.Override.CellPadding = 0;
			appearance9.BackColor = System.Drawing.SystemColors.Control;
			appearance9.BackColor2 = System.Drawing.SystemColors.ControlDark;
			appearance9.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
			appearance9.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
			appearance9.BorderColor = System.Drawing.SystemColors.Window;
			this.eqEquationGrid.DisplayLayout.Override.GroupByRowAppearance = appearance9;
			appearance10.TextHAlignAsString = "Left";
			this.eqEquationGrid.DisplayLayout.Override.HeaderAppearance = appearance10;
			this.eqEquationGrid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			this.eqEquationGrid.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.XPThemed;
			appearance11.BackColor = System.Drawing.SystemColors.Window;
			appearance11.BorderColor = System.Drawing.Color.Silver;
			this.eqEquationGrid.DisplayLayout.Override.RowAppearance = appearance11;
			appearance12.BackColor = System.Drawing.SystemColors.ControlLight;
			this.eqEquationGrid.DisplayLayout.Override.TemplateAddRowAppearance = appearance12;
			this.eqEquationGrid.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
			this.eqEquationGrid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.eqEquationGrid.DisplayLayout.ViewStyleBand = Infragistics.Win.UltraWinGrid.ViewStyleBand.OutlookGroupBy;
			this.eqEquationGrid.Location = new System.Drawing.Point(0, 0);
			this.eqEquationGrid.Name = "eqEquationGrid";
			this.eqEquationGrid.Size = new System.Drawing.Size(560, 266);
			this.eqEquationGrid.TabIndex = 6;
			this.eqEquationGrid.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.eqEquationGrid_InitializeLayout);
			this.eqEquationGrid.BeforeRowsDeleted += new Infragistics.Win.UltraWinGrid.BeforeRowsDeletedEventHandler(this.eqEquationGrid_BeforeRowsDeleted);
			this.eqEquationGrid.BeforeRowActivate += new Infragistics.Win.UltraWinGrid.RowEventHandler(this.eqEquationGrid_BeforeRowActivate);
			this.eqEquationGrid.AfterRowActivate += new System.EventHandler(this.eqEquationGrid_AfterRowActivate);
			this.eqEquationGrid.AfterCellUpdate += new Infragistics.Win.UltraWinGrid.CellEventHandler(this.eqEquationGrid_AfterCellUpdate);
			// 
			// EquationEditorControl
			// 
			this.Controls.Add(this.eqEquationGrid);
			this.Controls.Add(this.eqnTextBox);
			this.Controls.Add(this.eqnLbl);
			this.Name = "EquationEditorControl";
			this.Size = new System.Drawing.Size(560, 392);
			((System.ComponentModel.ISupportInitialize)(this.eqnErrorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eqEquationGrid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Grid Event handlers

		/// <summary>
		/// Finds the table row through the active grid row's EquationName and not through the grid
		/// row itself. Every keystroke updates EquationString and evaluates it again, so the Value
		/// column follows the typing.
		/// </summary>
		private void eqnTextBox_TextChanged(object sender, EventArgs e)
		{
			string strNewText = this.eqnTextBox.TextBox.Text;
			tblCostEquationRow[] dr;
			if(eqEquationGrid.ActiveRow != null && eqEquationGrid.ActiveRow.Cells["EquationName"].Value!= null)
			{
				string equationName = eqEquationGrid.ActiveRow.Cells["EquationName"].Value.ToString();
				dr = (tblCostEquationRow[])this.atudmDataManager.Tariff_Data.tblCostEquation.Select("EquationName = '" + EscapeFilterValue(equationName) + "'");
				if (dr.Length != 0)
				{
					dr[0].EquationString = strNewText;
					this.EvaluateEquation(dr[0]);
				}
			}
		}

		/// <summary>
		/// Binds the grid to tblCostEquation and fills the drop-down lists. Contracts come from the
		/// non-deleted UtilityRef values in tblContracts, and cost types are the six fixed names
		/// without any period IDs.
		/// </summary>
		private void LoadData()
		{
			this.eqEquationGrid.DataBindings.Clear();
			this.eqEquationGrid.DataSource = this.atudmDataManager.Tariff_Data.tblCostEquation;

			#region Contracts ValueList binding
			ValueList ctrctValueList = new ValueList();
			foreach (tblContractsRow dr in atudmDataManager.Tariff_Data.tblContracts.Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					ctrctValueList.ValueListItems.Add(dr.UtilityRef);
				}
			}
			this.eqEquationGrid.DisplayLayout.Bands[0].Columns["ContractID"].ValueList = ctrctValueList;
			#endregion

			#region Cost Types ValueList binding
			ValueList valueList = new ValueList();
			valueList.ValueListItems.Add("Variable Cost");
			valueList.ValueListItems.Add("Fixed Cost");
			valueList.ValueListItems.Add("Min Usage");
			valueList.ValueListItems.Add("Max Usage");
			valueList.ValueListItems.Add("Min Rate");
			valueList.ValueListItems.Add("Max Rate");
			this.eqEquationGrid.DisplayLayout.Bands[0].Columns["CostType"].ValueList = valueList;

			#endregion

			// Binding the ErrorProvider to tblCostEquation lets the row and column errors set by
			// SetErrorProviderInformation show on the control.
			this.eqnErrorProvider.DataSource = this.atudmDataManager.Tariff_Data;
			this.eqnErrorProvider.DataMember = "tblCostEquation";
			// The text box offers tblCostComponent names for completion, which are the same names
			// the evaluator resolves.
			this.eqnTextBox.VariableList = this.atudmDataManager.Tariff_Data.tblCostComponent;
			this.eqnTextBox.VariableDisplayMember = "CostName";
			this.eqnTextBox.VariableDescriptionMember = "CostDescription";
			this.eqnTextBox.VariableValueMember = "CostValue";
			this.eqnTextBox.PopulateListBox();
		}

		/// <summary>
		/// if the contract name, Tier name or cost type key changes, then this will update the equation name
		/// to maintain the proper relationships.
		/// </summary>
		private void SetEquationNames()
		{
			string msg;
			string equationName;

			foreach (tblCostEquationRow dr in atudmDataManager.Tariff_Data.tblCostEquation.Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					// Checking stops at the first row with an empty contract, tier or type; rows
					// handled before it keep any new name they were given.
					if (dr.ContractID.Equals(""))
					{
						msg = "Contract is not selected for equation " + dr.EquationName;
						throw new CostEquationException(msg);
					}
					if (dr.TierID.Equals(""))
					{
						msg = "Tier is not selected for equation " + dr.EquationName;
						throw new CostEquationException(msg);
					}
					if (dr.CostType.Equals(""))
					{
						msg = "Cost type is not selected for equation " + dr.EquationName;
						throw new CostEquationException(msg);
					}
					equationName = dr.ContractID + ".";
					equationName = equationName + dr.TierID + ".";
					equationName = equationName + dr.CostType;

					// Only rows whose key actually changed are assigned a new name.
					if (equationName != dr.EquationName)
					{
						dr.EquationName = equationName;
					}
				}
			}
		}

		/// <summary>
		/// With ShowMessage false, the answer stays Yes and the save runs without a prompt. Only
		/// DBConcurrencyException is handled here; any other exception reaches the caller.
		/// </summary>
		private void SaveData(bool ShowMessage)
		{
			string msg = "Are you sure you want to save the changes?";
			DialogResult dr = DialogResult.Yes;
			try
			{
				if (ShowMessage)
				{
					dr = MessageBox.Show(msg,
					"Save Cost Equations",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2);
				}
				if (dr == DialogResult.Yes)
				{
					atudmDataManager.SaveTariffDataCostEquationsTable();
				}
			}
			catch (DBConcurrencyException ex)
			{
				UnloadEvaluationEngine();
				MessageBox.Show(ex.Message, "Save Cost Equations", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Hides every column, then shows six of them in this order: Contract, Tier, Type,
		/// Equation, Value and Notes. EquationName stays hidden. The Equation column is disabled,
		/// so equations are typed only in the text box.
		/// </summary>
		private void eqEquationGrid_InitializeLayout(object sender, Infragistics.Win.UltraWinGrid.InitializeLayoutEventArgs e)
		{
			foreach (UltraGridColumn column in eqEquationGrid.DisplayLayout.Bands[0].Columns)
			{
				column.Hidden = true;
				column.Header.Appearance.TextHAlign = Infragistics.Win.HAlign.Center;
				switch (column.Key)
				{
					case "ContractID":
						column.Hidden = false;
						column.Header.Caption = "Contract";
						column.Header.VisiblePosition = 0;
						break;
					case "TierID":
						column.Hidden = false;
						column.Header.Caption = "Tier";
						column.Header.VisiblePosition = 1;
						break;
					case "CostType":
						column.Hidden = false;
						column.Header.Caption = "Type";
						column.Header.VisiblePosition = 2;
						break;
					case "RHSValue":
						column.Hidden = false;
						column.Header.Caption = "Value";
						column.Header.VisiblePosition = 4;
						column.DefaultCellValue = "";
						break;
					case "EquationString":
						column.Hidden = false;
						column.Header.Caption = "Equation";
						column.Header.VisiblePosition = 3;
						column.CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
						column.DefaultCellValue = "";
						break;
					case "Notes":
						column.Hidden = false;
						column.Header.Caption = "Notes";
						column.Header.VisiblePosition = 5;
						break;
				}
			}
		}

		/// <summary>
		/// The branches test the header captions set in InitializeLayout, so renaming a caption
		/// there changes which branch runs. After any cell edit, the EquationName key is rebuilt
		/// from the three key cells.
		/// </summary>
		private void eqEquationGrid_AfterCellUpdate(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
		{
			string equationName;
			if (e.Cell.Column.Header.Caption == "Contract")
			{
				string ctrctid = e.Cell.Value.ToString();
				if (ctrctid == string.Empty)
				{
					throw new CostEquationException("Contract must not be empty.");
				}

				#region Tier ValueList binding
				// Changing the contract rebuilds that row's tier list from the Tiers rows for that
				// contract and selects the first tier, so the tier cannot stay pointing at another
				// contract.
				ValueList tierValueList = new ValueList();
				TiersRow[] tlist = (TiersRow[])atudmDataManager.Tariff_Data.Tiers.Select("UtilityRef='" + EscapeFilterValue(ctrctid) + "'");
				foreach (TiersRow dr in tlist)
				{
					tierValueList.ValueListItems.Add(dr.TierID);
				}
				e.Cell.Row.Cells["TierID"].ValueList = tierValueList;
				if (tierValueList.ValueListItems.Count > 0)
					e.Cell.Row.Cells["TierID"].Value = tierValueList.ValueListItems[0].ToString();
				#endregion
			}

			equationName = string.Format("{0}.{1}.{2}", e.Cell.Row.Cells["ContractID"].Value.ToString(), e.Cell.Row.Cells["TierID"].Value.ToString(), e.Cell.Row.Cells["CostType"].Value.ToString());
			e.Cell.Row.Cells["EquationName"].Value = equationName;

			if (e.Cell.Column.Header.Caption == "Equation")
			{
				e.Cell.Row.Cells["RHSValue"].Value = EvalControl.Evaluate(e.Cell.Value.ToString());
			}
		}

		private void eqEquationGrid_AfterRowActivate(object sender, System.EventArgs e)
		{
			if (eqEquationGrid.ActiveRow != null)
			{
				// Setting this text fires eqnTextBox_TextChanged, which writes the same text back
				// to the row and evaluates it again.
				eqnTextBox.TextBox.Text = eqEquationGrid.ActiveRow.Cells["EquationString"].Value.ToString();
			}
		}

		/// <summary>
		/// For each deleted equation, the matching Tiers row has the From field of that cost type
		/// set to 0. Period cost types have no case, so their tiers are left unchanged.
		/// </summary>
		private void eqEquationGrid_BeforeRowsDeleted(object sender, Infragistics.Win.UltraWinGrid.BeforeRowsDeletedEventArgs e)
		{
			string equationName;
			string tierName;
			string ctrctName;
			string costType;
			
            foreach (UltraGridRow dr in e.Rows)
			{
				equationName = dr.Cells["EquationName"].Value.ToString();
				tierName = dr.Cells["TierID"].Value.ToString();
				ctrctName = dr.Cells["ContractID"].Value.ToString();
				costType = dr.Cells["CostType"].Value.ToString();

				TiersRow[] tr = (TiersRow[])atudmDataManager.Tariff_Data.Tiers.Select("TierID = '" + EscapeFilterValue(tierName) + "' AND UtilityRef = '" + EscapeFilterValue(ctrctName) + "'");
				if (tr.Length != 0)
				{
					switch (costType)
					{
						case "Variable Cost":
							tr[0].VariableCostFrom = 0;
							break;
						case "Fixed Cost":
							tr[0].FixedCostFrom = 0;
							break;
						case "Min Rate":
							tr[0].MinRateFrom = 0;
							break;
						case "Max Rate":
							tr[0].MaxRateFrom = 0;
							break;
						case "Min Usage":
							tr[0].MinUsageFrom = 0;
							break;
						case "Max Usage":
							tr[0].MaxUsageFrom = 0;
							break;
					}
				}
			}
		}

		private void eqEquationGrid_BeforeRowActivate(object sender, Infragistics.Win.UltraWinGrid.RowEventArgs e)
		{
			this.eqEquationGrid.DisplayLayout.Override.ActiveRowAppearance = e.Row.Appearance;
		}
		#endregion
    }
}
