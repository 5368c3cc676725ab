// Stand-in for Infragistics' UltraWinGrid, a commercial grid that no registry serves: only the members
// that EquationEditorControl uses, with the work handed to WinForms' own DataGridView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win
{
	public enum DefaultableBoolean { Default, False, True }
	public enum UIElementBorderStyle { Solid, Dotted }
	public enum GradientStyle { Vertical, Horizontal }
	public enum GradientAlignment { Element }
	public enum TextTrimming { EllipsisCharacter }
	public enum HeaderStyle { XPThemed }
	public enum HAlign { Center }

	public class Appearance
	{
		public Color BackColor, BackColor2, BorderColor, ForeColor;
		public GradientStyle BackGradientStyle;
		public GradientAlignment BackGradientAlignment;
		public TextTrimming TextTrimming;
		public string TextHAlignAsString;
		public HAlign TextHAlign;
	}

	public class ValueList
	{
		public List<object> ValueListItems = new List<object>();
	}
}

namespace Infragistics.Win.UltraWinGrid
{
	public enum AllowAddNew { Default, FixedAddRowOnTop }
	public enum Activation { AllowEdit, Disabled }
	public enum CellClickAction { EditAndSelectText }
	public enum HeaderClickAction { SortMulti }
	public enum ScrollBounds { ScrollToFill }
	public enum ScrollStyle { Immediate }
	public enum ViewStyleBand { OutlookGroupBy }

	public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);
	public delegate void BeforeRowsDeletedEventHandler(object sender, BeforeRowsDeletedEventArgs e);
	public delegate void RowEventHandler(object sender, RowEventArgs e);
	public delegate void CellEventHandler(object sender, CellEventArgs e);

	public class InitializeLayoutEventArgs : EventArgs { }
	/// <summary>
	/// No Cancel member, unlike Infragistics, where these arguments can cancel the deletion; here
	/// the event is raised only for the Delete key with whole rows selected.
	/// </summary>
	public class BeforeRowsDeletedEventArgs : EventArgs { public UltraGridRow[] Rows; }
	public class RowEventArgs : EventArgs { public UltraGridRow Row; }
	public class CellEventArgs : EventArgs { public UltraGridCell Cell; }

	public class GroupByBox
	{
		public Appearance Appearance, BandLabelAppearance, PromptAppearance;
		public UIElementBorderStyle BorderStyle;
		public bool Hidden;
	}

	public class UltraGridOverride
	{
		/// <summary>
		/// Appearance, border, padding and click settings are stored but never drawn or acted on,
		/// unlike Infragistics, which renders them; of this class the stub reads only AllowAddNew
		/// and AllowUpdate.
		/// </summary>
		public Appearance ActiveCellAppearance, ActiveRowAppearance, CardAreaAppearance, CellAppearance, GroupByRowAppearance, HeaderAppearance, RowAppearance, TemplateAddRowAppearance;
		public AllowAddNew AllowAddNew;
		public DefaultableBoolean AllowUpdate;
		public UIElementBorderStyle BorderStyleCell, BorderStyleRow;
		public CellClickAction CellClickAction;
		public int CellPadding;
		public HeaderClickAction HeaderClickAction;
		public HeaderStyle HeaderStyle;
	}

	public class UltraGridLayout
	{
		public Appearance Appearance;
		public UIElementBorderStyle BorderStyle;
		public DefaultableBoolean CaptionVisible;
		public GroupByBox GroupByBox = new GroupByBox();
		public int MaxColScrollRegions, MaxRowScrollRegions;
		public UltraGridOverride Override = new UltraGridOverride();
		public ScrollBounds ScrollBounds;
		public ScrollStyle ScrollStyle;
		public ViewStyleBand ViewStyleBand;
		/// <summary>
		/// Always a single band, unlike Infragistics, whose grid adds child bands for related
		/// tables in a hierarchical source.
		/// </summary>
		public UltraGridBand[] Bands = { new UltraGridBand() };
	}

	public class UltraGridBand
	{
		public ColumnsCollection Columns = new ColumnsCollection();
	}

	public class ColumnsCollection : KeyedCollection<string, UltraGridColumn>
	{
		protected override string GetKeyForItem(UltraGridColumn item)
		{
			return item.Key;
		}
	}

	public class ColumnHeader
	{
		public Appearance Appearance = new Appearance();
		public string Caption;
		public int VisiblePosition;
	}

	public class UltraGridColumn
	{
		private UltraGrid m_Grid;
		private ValueList m_ValueList;
		public string Key;
		public bool Hidden;
		public ColumnHeader Header = new ColumnHeader();
		public Activation CellActivation;
		public object DefaultCellValue;

		internal UltraGridColumn(UltraGrid grid, string key)
		{
			m_Grid = grid;
			Key = key;
		}

		public ValueList ValueList
		{
			get { return m_ValueList; }
			set
			{
				m_ValueList = value;
				m_Grid.ApplyLayout();
			}
		}
	}

	public class UltraGridRow
	{
		internal DataGridViewRow m_Row;
		public Appearance Appearance = new Appearance();
		public Dictionary<string, UltraGridCell> Cells;

		internal UltraGridRow(UltraGrid grid, DataGridViewRow row)
		{
			m_Row = row;
			Cells = grid.DisplayLayout.Bands[0].Columns.ToDictionary(c => c.Key, c => new UltraGridCell(this, c));
		}

		public bool Selected
		{
			set
			{
				m_Row.DataGridView.CurrentCell = m_Row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
				m_Row.Selected = value;
			}
		}
	}

	public class UltraGridCell
	{
		public UltraGridRow Row;
		public UltraGridColumn Column;

		internal UltraGridCell(UltraGridRow row, UltraGridColumn column)
		{
			Row = row;
			Column = column;
		}

		public object Value
		{
			get { return ((DataRowView)Row.m_Row.DataBoundItem)[Column.Key]; }
			set { ((DataRowView)Row.m_Row.DataBoundItem)[Column.Key] = value; }
		}

		public bool IsInEditMode
		{
			get { return Row.m_Row.Cells[Column.Key].IsInEditMode; }
		}

		public ValueList ValueList
		{
			set
			{
				DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
				cell.Items.AddRange(value.ValueListItems.ToArray());
				DataGridViewCellCollection cells = Row.m_Row.Cells;
				int index = cells[Column.Key].ColumnIndex;
				cells[Column.Key] = cell;
				if (cells.Count > Row.m_Row.DataGridView.ColumnCount)
					cells.RemoveAt(index + 1);
			}
		}
	}

	public class UltraGrid : UserControl, ISupportInitialize
	{
		private DataGridView m_View = new DataGridView();
		private Label m_Caption = new Label();
		private Button m_AddButton = new Button();
		private int m_ActiveIndex = -1;
		private object m_EditValue;
		private object m_DataSource;
		public UltraGridLayout DisplayLayout = new UltraGridLayout();
		public event InitializeLayoutEventHandler InitializeLayout;
		public event BeforeRowsDeletedEventHandler BeforeRowsDeleted;
		public event RowEventHandler BeforeRowActivate;
		public event EventHandler AfterRowActivate;
		public event CellEventHandler AfterCellUpdate;

		public UltraGrid()
		{
			m_View.Dock = DockStyle.Fill;
			m_View.AutoGenerateColumns = false;
			m_View.AllowUserToAddRows = false;
			m_View.DataError += delegate { };
			m_View.RowEnter += delegate(object sender, DataGridViewCellEventArgs e)
			{
				if (BeforeRowActivate != null)
					BeforeRowActivate(this, new RowEventArgs { Row = new UltraGridRow(this, m_View.Rows[e.RowIndex]) });
			};
			m_View.CurrentCellChanged += delegate
			{
				int index = m_View.CurrentRow == null ? -1 : m_View.CurrentRow.Index;
				if (index != m_ActiveIndex)
				{
					m_ActiveIndex = index;
					if (AfterRowActivate != null)
						AfterRowActivate(this, EventArgs.Empty);
				}
			};
			m_View.CellBeginEdit += delegate { m_EditValue = m_View.CurrentCell.Value; };
			m_View.CellValueChanged += delegate(object sender, DataGridViewCellEventArgs e)
			{
				if (e.RowIndex >= 0 && AfterCellUpdate != null && !(m_View.IsCurrentCellInEditMode && Equals(m_EditValue, m_View.CurrentCell.Value)))
					AfterCellUpdate(this, new CellEventArgs { Cell = new UltraGridRow(this, m_View.Rows[e.RowIndex]).Cells[m_View.Columns[e.ColumnIndex].Name] });
			};
			m_View.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Delete && BeforeRowsDeleted != null && m_View.SelectedRows.Count > 0)
					BeforeRowsDeleted(this, new BeforeRowsDeletedEventArgs { Rows = m_View.SelectedRows.Cast<DataGridViewRow>().Select(r => new UltraGridRow(this, r)).ToArray() });
			};
			m_View.RowPrePaint += delegate(object sender, DataGridViewRowPrePaintEventArgs e)
			{
				DataGridViewRow row = m_View.Rows[e.RowIndex];
				DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;
				row.ErrorText = dataRow.RowError;
				foreach (DataGridViewCell cell in row.Cells)
					cell.ErrorText = dataRow.GetColumnError(cell.OwningColumn.Name);
			};
			m_AddButton.Text = "Add row";
			m_AddButton.Dock = DockStyle.Bottom;
			m_AddButton.Click += delegate
			{
				DataRow row = ((DataTable)m_DataSource).NewRow();
				foreach (UltraGridColumn column in DisplayLayout.Bands[0].Columns.Where(c => c.DefaultCellValue != null))
					row[column.Key] = column.DefaultCellValue;
				((DataTable)m_DataSource).Rows.Add(row);
			};
			m_Caption.Dock = DockStyle.Top;
			m_Caption.Visible = false;
			Controls.Add(m_View);
			Controls.Add(m_Caption);
			Controls.Add(m_AddButton);
		}

		public object DataSource
		{
			set
			{
				m_DataSource = value;
				DisplayLayout.Bands[0].Columns.Clear();
				// Only a DataTable works here, unlike Infragistics, which also binds DataSets,
				// DataViews and lists.
				foreach (DataColumn column in ((DataTable)value).Columns)
					DisplayLayout.Bands[0].Columns.Add(new UltraGridColumn(this, column.ColumnName));
				if (InitializeLayout != null)
					InitializeLayout(this, new InitializeLayoutEventArgs());
				// A fixed add-row on top becomes an Add row button under the grid, unlike
				// Infragistics, which shows a template row at the top.
				m_AddButton.Visible = DisplayLayout.Override.AllowAddNew != AllowAddNew.Default;
				m_View.ReadOnly = DisplayLayout.Override.AllowUpdate == DefaultableBoolean.False;
				ApplyLayout();
			}
		}

		internal void ApplyLayout()
		{
			m_View.DataSource = null;
			m_View.Columns.Clear();
			foreach (UltraGridColumn column in DisplayLayout.Bands[0].Columns.OrderBy(c => c.Header.VisiblePosition))
			{
				DataGridViewColumn view = new DataGridViewTextBoxColumn();
				if (column.ValueList != null)
				{
					DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn();
					combo.Items.AddRange(column.ValueList.ValueListItems.ToArray());
					view = combo;
				}
				view.Name = view.DataPropertyName = column.Key;
				view.HeaderText = column.Header.Caption ?? column.Key;
				view.Visible = !column.Hidden;
				view.ReadOnly = column.CellActivation == Activation.Disabled;
				m_View.Columns.Add(view);
			}
			m_View.DataSource = m_DataSource;
		}

		public UltraGridRow[] Rows
		{
			// Row and cell wrappers are built afresh on every access, unlike Infragistics, which
			// keeps one row object per data row, so two wrappers of the same row are never the
			// same reference.
			get { return m_View.Rows.Cast<DataGridViewRow>().Select(r => new UltraGridRow(this, r)).ToArray(); }
		}

		public UltraGridRow ActiveRow
		{
			get { return m_View.CurrentRow == null ? null : new UltraGridRow(this, m_View.CurrentRow); }
			set
			{
				m_View.EndEdit();
				if (value == null)
					m_View.CurrentCell = null;
				else
					value.Selected = true;
			}
		}

		public UltraGridCell ActiveCell
		{
			get { return m_View.CurrentCell == null ? null : ActiveRow.Cells[m_View.CurrentCell.OwningColumn.Name]; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			m_Caption.Text = Text;
			m_Caption.Visible = DisplayLayout.CaptionVisible == DefaultableBoolean.True;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
