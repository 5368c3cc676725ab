/*
 * A multiline text box with a variable list docked to its right and a label beneath it.
 * Double-clicking an item or pressing Enter in the list types the item's display text at the
 * caret, replacing any selected text, and selecting an item shows its description and value fields
 * in the label. Callers set VariableList and the member names first, then call PopulateListBox to
 * bind them.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace BelneLia.IntellisenseBox
{
	public class MagicTextBox : UserControl
	{
		public TextBox TextBox = new TextBox();
		private ListBox m_VariableListBox = new ListBox();
		private Label m_VariableLabel = new Label();
		public bool UserEdit;
		public string VariableVisibilityMember;
		public DataTable VariableList;
		public string VariableDisplayMember;
		public string VariableDescriptionMember;
		public string VariableValueMember;

		public MagicTextBox()
		{
			TextBox.Multiline = true;
			TextBox.ScrollBars = ScrollBars.Vertical;
			TextBox.Dock = DockStyle.Fill;
			m_VariableListBox.Dock = DockStyle.Right;
			m_VariableListBox.Width = 160;
			m_VariableLabel.Dock = DockStyle.Bottom;
			m_VariableListBox.DoubleClick += delegate { InsertVariable(); };
			m_VariableListBox.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
					InsertVariable();
			};
			m_VariableListBox.SelectedIndexChanged += delegate
			{
				DataRowView drv = m_VariableListBox.SelectedItem as DataRowView;
				m_VariableLabel.Text = drv == null ? "" : FieldText(drv, VariableDescriptionMember) + "  " + FieldText(drv, VariableValueMember);
			};
			// Added first so that it is docked last and fills the space left by the list and the
			// label.
			Controls.Add(TextBox);
			Controls.Add(m_VariableListBox);
			Controls.Add(m_VariableLabel);
		}

		public string mtbText
		{
			get { return TextBox.Text; }
			set { TextBox.Text = value; }
		}

		private static string FieldText(DataRowView drv, string member)
		{
			// An unset member name gives an empty string rather than indexing the row with it.
			return string.IsNullOrEmpty(member) ? "" : drv[member].ToString();
		}

		public void PopulateListBox()
		{
			m_VariableListBox.DisplayMember = VariableDisplayMember;
			// Without a display member the list stays unbound, since a bound list would show each
			// row as System.Data.DataRowView.
			m_VariableListBox.DataSource = string.IsNullOrEmpty(VariableDisplayMember) ? null : VariableList;
		}

		private void InsertVariable()
		{
			if (m_VariableListBox.SelectedItem != null)
			{
				TextBox.SelectedText = m_VariableListBox.GetItemText(m_VariableListBox.SelectedItem);
				TextBox.Focus();
			}
		}
	}
}
