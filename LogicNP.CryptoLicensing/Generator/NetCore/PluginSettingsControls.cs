using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// Base of the plugin settings controls: rows of a label and an editor. Each control reads its plugin's
	/// settings when it loads and writes every change straight back to the plugin.
	/// </summary>
	internal class SettingsPanel : UserControl
	{
		private TableLayoutPanel table = new TableLayoutPanel();

		internal SettingsPanel()
		{
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 2;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Controls.Add(table);
			Size = new Size(460, 260);
		}

		internal T AddRow<T>(string label, T control, bool fill) where T : Control
		{
			table.RowStyles.Add(fill ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
			table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top }, 0, table.RowCount);
			control.Dock = DockStyle.Fill;
			table.Controls.Add(control, 1, table.RowCount);
			table.RowCount++;
			return control;
		}
	}

	/// <summary>
	/// A text box whose text the plugins read and write as valuesMap.
	/// </summary>
	internal class TextField : TextBox
	{
		internal string valuesMap
		{
			get
			{
				return Text;
			}
			set
			{
				Text = value;
			}
		}
	}

	/// <summary>
	/// A grid edited in place: DisconnectGroup fills it from the plugin, every edit is written back to the plugin.
	/// </summary>
	internal class EditorGrid : DataGridView
	{
		internal MethodInvoker readRows;
		internal MethodInvoker writeRows;
		private bool loading = true;

		internal void DisconnectGroup()
		{
			loading = true;
			Rows.Clear();
			readRows();
			loading = false;
		}

		protected override void OnCurrentCellDirtyStateChanged(EventArgs e)
		{
			base.OnCurrentCellDirtyStateChanged(e);
			if (IsCurrentCellDirty && CurrentCell is DataGridViewCheckBoxCell)
			{
				CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
		{
			base.OnCellValueChanged(e);
			if (!loading)
			{
				writeRows();
			}
		}

		protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
		{
			base.OnRowsRemoved(e);
			// a user deletes a row above the new row; the grid's own removals (of its new row when it binds, of all
			// rows when it is disposed) leave no row after the removed ones and are not written back
			if (!loading && e.RowIndex < Rows.Count)
			{
				writeRows();
			}
		}
	}

	/// <summary>
	/// Default user-data UI: names the active user-data provider.
	/// </summary>
	internal class GroupToken : SettingsPanel
	{
		internal TextField namesSet = new TextField();

		internal GroupToken()
		{
			namesSet.ReadOnly = true;
			namesSet.BorderStyle = BorderStyle.None;
			AddRow(string.Empty, namesSet, true);
		}
	}

	/// <summary>
	/// Settings of "Basic" (Action): split the license code, template string.
	/// </summary>
	internal class ActivatorDesigner : SettingsPanel
	{
		internal Action userDataPosition;
		private CheckBox split = new CheckBox { Text = "Split the license code", AutoSize = true };
		private NumericUpDown chars = new NumericUpDown { Minimum = 1, Maximum = 10000 };
		private TextBox template = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both };

		internal ActivatorDesigner()
		{
			AddRow(string.Empty, split, false);
			AddRow("Characters per line:", chars, false);
			AddRow("Template:", template, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			split.Checked = userDataPosition.handlerSet;
			chars.Value = userDataPosition.childVariable;
			template.Text = userDataPosition.queryAvailable;
			split.CheckedChanged += (s, a) => userDataPosition.handlerSet = split.Checked;
			chars.ValueChanged += (s, a) => userDataPosition.childVariable = (int)chars.Value;
			template.TextChanged += (s, a) => userDataPosition.queryAvailable = template.Text;
		}
	}

	/// <summary>
	/// User-data UI of "Simple Text" (VectorEventArgs): the text.
	/// </summary>
	internal class TreeNodeList : SettingsPanel
	{
		internal VectorEventArgs userDataPosition;
		internal TextField dataHeader = new TextField { Multiline = true, ScrollBars = ScrollBars.Both };

		internal TreeNodeList()
		{
			AddRow("User data:", dataHeader, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dataHeader.valuesMap = userDataPosition.windowList;
			dataHeader.TextChanged += (s, a) => userDataPosition.windowList = dataHeader.valuesMap;
		}
	}

	/// <summary>
	/// Settings of "Save To File" (ToolbarLayout): template file, one file per code or one for all, file path, overwrite or append.
	/// </summary>
	internal class ContextSet : SettingsPanel
	{
		internal ToolbarLayout userDataPosition;
		private TextBox templateFile = new TextBox();
		private ComboBox generateType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private TextBox filePath = new TextBox();
		private ComboBox fileMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		internal ContextSet()
		{
			generateType.Items.AddRange(new object[] { "Each code to a separate file", "All codes to a single file" });
			fileMode.Items.AddRange(new object[] { "Overwrite", "Append" });
			AddRow("Template file:", templateFile, false);
			AddRow("Save:", generateType, false);
			AddRow("File path:", filePath, false);
			AddRow("File mode:", fileMode, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			templateFile.Text = userDataPosition.parentUrl;
			generateType.SelectedIndex = (int)userDataPosition.keywordsInitialized;
			filePath.Text = userDataPosition.logAvailable;
			fileMode.SelectedIndex = (int)userDataPosition.fontCollection;
			templateFile.TextChanged += (s, a) => userDataPosition.parentUrl = templateFile.Text;
			generateType.SelectedIndexChanged += (s, a) => userDataPosition.keywordsInitialized = (MemoryCollection)generateType.SelectedIndex;
			filePath.TextChanged += (s, a) => userDataPosition.logAvailable = filePath.Text;
			fileMode.SelectedIndexChanged += (s, a) => userDataPosition.fontCollection = (DeviceLayout)fileMode.SelectedIndex;
		}
	}

	/// <summary>
	/// Settings of "Run External Programs" (PluginContext): path, arguments and shell execution of each program.
	/// </summary>
	internal class TreeNodeStack : SettingsPanel
	{
		internal PluginContext userDataPosition;
		private EditorGrid programs = new EditorGrid();

		internal TreeNodeStack()
		{
			programs.Columns.Add("Path", "Path");
			programs.Columns.Add("Arguments", "Arguments");
			programs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Use Shell Execute" });
			programs.readRows = delegate
			{
				foreach (ConditionConverter program in userDataPosition.lineList)
				{
					programs.Rows.Add(program.namesSet, program.optionsHandle, program.userDataPosition);
				}
			};
			programs.writeRows = delegate
			{
				userDataPosition.lineList.Clear();
				foreach (DataGridViewRow row in programs.Rows)
				{
					if (!row.IsNewRow)
					{
						ConditionConverter program = new ConditionConverter();
						program.namesSet = Convert.ToString(row.Cells[0].Value);
						program.optionsHandle = Convert.ToString(row.Cells[1].Value);
						program.userDataPosition = Convert.ToBoolean(row.Cells[2].Value);
						userDataPosition.lineList.Add(program);
					}
				}
			};
			AddRow("Programs:", programs, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			programs.DisconnectGroup();
		}
	}

	/// <summary>
	/// Settings of "Update License Service Database" (ClientInfo): enabled, critical.
	/// </summary>
	internal class GroupOptions : SettingsPanel
	{
		internal ClientInfo userDataPosition;
		private CheckBox enabled = new CheckBox { Text = "Add generated licenses to the license service database", AutoSize = true };
		private CheckBox critical = new CheckBox { Text = "Critical: fail the generation if this fails", AutoSize = true };

		internal GroupOptions()
		{
			AddRow(string.Empty, enabled, false);
			AddRow(string.Empty, critical, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			enabled.Checked = userDataPosition.Enabled;
			critical.Checked = userDataPosition.wrapperSet;
			enabled.CheckedChanged += (s, a) => userDataPosition.Enabled = enabled.Checked;
			critical.CheckedChanged += (s, a) => userDataPosition.wrapperSet = critical.Checked;
		}
	}

	/// <summary>
	/// Settings of "HTTP Post" (HttpPostPlugin): enabled, URL, form data.
	/// </summary>
	internal class HttpPostSettings : SettingsPanel
	{
		internal HttpPostPlugin userDataPosition;
		private CheckBox enabled = new CheckBox { Text = "Post each generated code", AutoSize = true };
		private TextBox url = new TextBox();
		private TextBox postData = new TextBox();

		internal HttpPostSettings()
		{
			AddRow(string.Empty, enabled, false);
			AddRow("URL:", url, false);
			AddRow("Post data:", postData, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			enabled.Checked = userDataPosition.Enabled;
			url.Text = userDataPosition.lastQuery;
			postData.Text = userDataPosition.queryAvailable;
			enabled.CheckedChanged += (s, a) => userDataPosition.Enabled = enabled.Checked;
			url.TextChanged += (s, a) => userDataPosition.lastQuery = url.Text;
			postData.TextChanged += (s, a) => userDataPosition.queryAvailable = postData.Text;
		}
	}

	/// <summary>
	/// UI of "Local Machine Code" (LineInfo): shows the machine code of this machine.
	/// </summary>
	internal class AssemblyEventArgs : SettingsPanel
	{
		internal LineInfo m_cryptoSupport;
		private TextField machineCode = new TextField { ReadOnly = true };

		internal AssemblyEventArgs()
		{
			AddRow("Machine code:", machineCode, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.valuesMap = Convert.ToBase64String(m_cryptoSupport.OpenVector());
		}
	}

	/// <summary>
	/// UI of "Explicitly Specified Machine Code" (NetworkSite): the machine code and its encoding.
	/// </summary>
	internal class ResourceHelper : SettingsPanel
	{
		internal NetworkSite userDataPosition;
		private TextField machineCode = new TextField();
		private ComboBox encoding = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		internal ResourceHelper()
		{
			encoding.Items.AddRange(new object[] { "Base64", "Base32", "Text (UTF-8)" });
			AddRow("Machine code:", machineCode, false);
			AddRow("Encoding:", encoding, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.valuesMap = userDataPosition.namesHandle;
			encoding.SelectedIndex = (int)userDataPosition.containerToken;
			machineCode.TextChanged += (s, a) => userDataPosition.namesHandle = machineCode.valuesMap;
			encoding.SelectedIndexChanged += (s, a) => userDataPosition.containerToken = (NodeSet)encoding.SelectedIndex;
		}
	}

	/// <summary>
	/// UI of "Test Mode" (ReferenceToken): the one-byte test machine code.
	/// </summary>
	internal class FunctionResolver : SettingsPanel
	{
		internal ReferenceToken userDataPosition;
		private NumericUpDown machineCode = new NumericUpDown { Minimum = 0, Maximum = 255 };

		internal FunctionResolver()
		{
			AddRow("Test machine code:", machineCode, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.Value = userDataPosition.handlerSet;
			machineCode.ValueChanged += (s, a) => userDataPosition.handlerSet = (byte)machineCode.Value;
		}
	}

	/// <summary>
	/// User-data UI of "Data Fields" (PropertiesPlugin): the fields, and the user data they make.
	/// </summary>
	internal class PropertiesEditor : SettingsPanel
	{
		internal PropertiesPlugin userDataPosition;
		internal EditorGrid optionsHandle = new EditorGrid();
		private TextField userData = new TextField { ReadOnly = true };

		internal PropertiesEditor()
		{
			optionsHandle.Columns.Add("Name", "Name");
			optionsHandle.Columns.Add("Value", "Value");
			optionsHandle.Columns.Add("DefaultValue", "Default Value");
			optionsHandle.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Save In Profile" });
			optionsHandle.readRows = delegate
			{
				foreach (Property prop in userDataPosition.reasonCollection)
				{
					optionsHandle.Rows.Add(prop.namesSet, prop.userDataPosition, prop.optionsHandle, prop.valuesMap);
				}
			};
			optionsHandle.writeRows = delegate
			{
				userDataPosition.reasonCollection.Clear();
				foreach (DataGridViewRow row in optionsHandle.Rows)
				{
					if (!row.IsNewRow && !String.IsNullOrEmpty(Convert.ToString(row.Cells[0].Value)))
					{
						Property prop = new Property(Convert.ToString(row.Cells[0].Value));
						prop.userDataPosition = Convert.ToString(row.Cells[1].Value);
						prop.optionsHandle = Convert.ToString(row.Cells[2].Value);
						prop.valuesMap = Convert.ToBoolean(row.Cells[3].Value);
						userDataPosition.reasonCollection.Add(prop);
					}
				}
				NavigateDialog();
			};
			AddRow("Data fields:", optionsHandle, true);
			AddRow("User data:", userData, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			optionsHandle.DisconnectGroup();
			NavigateDialog();
		}

		internal void NavigateDialog()
		{
			userData.valuesMap = userDataPosition.GetUserData();
		}
	}

	/// <summary>
	/// Hosts the native settings window (HWND) of a COM plugin.
	/// </summary>
	internal class ReferenceAttribute : Control
	{
		private nint valuesMap;

		[DllImport("user32.dll")]
		private static extern nint SetParent(nint child, nint parent);

		[DllImport("user32.dll")]
		private static extern bool MoveWindow(nint hwnd, int x, int y, int width, int height, bool repaint);

		internal ReferenceAttribute(nint hwnd)
		{
			valuesMap = hwnd;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			SetParent(valuesMap, Handle);
			MoveWindow(valuesMap, 0, 0, Width, Height, true);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (IsHandleCreated)
			{
				MoveWindow(valuesMap, 0, 0, Width, Height, true);
			}
		}
	}
}
