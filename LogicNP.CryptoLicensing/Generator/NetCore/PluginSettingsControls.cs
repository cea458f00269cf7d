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
	/// A text box whose text the plugins read and write as Value.
	/// </summary>
	internal class TextField : TextBox
	{
		internal string Value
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
	/// A grid edited in place: LoadRows fills it from the plugin, every edit is written back to the plugin.
	/// </summary>
	internal class EditorGrid : DataGridView
	{
		internal MethodInvoker readRows;
		internal MethodInvoker writeRows;
		private bool loading = true;

		internal void LoadRows()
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
	internal class DefaultUserDataPanel : SettingsPanel
	{
		internal TextField currentProvider = new TextField();

		internal DefaultUserDataPanel()
		{
			currentProvider.ReadOnly = true;
			currentProvider.BorderStyle = BorderStyle.None;
			AddRow(string.Empty, currentProvider, true);
		}
	}

	/// <summary>
	/// Settings of "Basic" (BasicSettingsPlugin): split the license code, template string.
	/// </summary>
	internal class BasicSettings : SettingsPanel
	{
		internal BasicSettingsPlugin plugin;
		private CheckBox split = new CheckBox { Text = "Split the license code", AutoSize = true };
		private NumericUpDown chars = new NumericUpDown { Minimum = 1, Maximum = 10000 };
		private TextBox template = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both };

		internal BasicSettings()
		{
			AddRow(string.Empty, split, false);
			AddRow("Characters per line:", chars, false);
			AddRow("Template:", template, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			split.Checked = plugin.splitLicenseCode;
			chars.Value = plugin.charsPerLine;
			template.Text = plugin.templateString;
			split.CheckedChanged += (s, a) => plugin.splitLicenseCode = split.Checked;
			chars.ValueChanged += (s, a) => plugin.charsPerLine = (int)chars.Value;
			template.TextChanged += (s, a) => plugin.templateString = template.Text;
		}
	}

	/// <summary>
	/// User-data UI of "Simple Text" (BasicUserDataPlugin): the text.
	/// </summary>
	internal class BasicUserDataEditor : SettingsPanel
	{
		internal BasicUserDataPlugin plugin;
		internal TextField userData = new TextField { Multiline = true, ScrollBars = ScrollBars.Both };

		internal BasicUserDataEditor()
		{
			AddRow("User data:", userData, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			userData.Value = plugin.text;
			userData.TextChanged += (s, a) => plugin.text = userData.Value;
		}
	}

	/// <summary>
	/// Settings of "Save To File" (GenerateFilePlugin): template file, one file per code or one for all, file path, overwrite or append.
	/// </summary>
	internal class GenerateFileSettings : SettingsPanel
	{
		internal GenerateFilePlugin plugin;
		private TextBox templateFile = new TextBox();
		private ComboBox generateType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private TextBox filePath = new TextBox();
		private ComboBox fileMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		internal GenerateFileSettings()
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
			templateFile.Text = plugin.templateFile;
			generateType.SelectedIndex = (int)plugin.generateType;
			filePath.Text = plugin.generateFilePath;
			fileMode.SelectedIndex = (int)plugin.fileMode;
			templateFile.TextChanged += (s, a) => plugin.templateFile = templateFile.Text;
			generateType.SelectedIndexChanged += (s, a) => plugin.generateType = (SaveFileGenerateType)generateType.SelectedIndex;
			filePath.TextChanged += (s, a) => plugin.generateFilePath = filePath.Text;
			fileMode.SelectedIndexChanged += (s, a) => plugin.fileMode = (SaveFileMode)fileMode.SelectedIndex;
		}
	}

	/// <summary>
	/// Settings of "Run External Programs" (ExternalProgramsPlugin): path, arguments and shell execution of each program.
	/// </summary>
	internal class ExternalProgramsSettings : SettingsPanel
	{
		internal ExternalProgramsPlugin plugin;
		private EditorGrid programs = new EditorGrid();

		internal ExternalProgramsSettings()
		{
			programs.Columns.Add("Path", "Path");
			programs.Columns.Add("Arguments", "Arguments");
			programs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Use Shell Execute" });
			programs.readRows = delegate
			{
				foreach (ExternalProgram program in plugin.programs)
				{
					programs.Rows.Add(program.path, program.arguments, program.useShellExecute);
				}
			};
			programs.writeRows = delegate
			{
				plugin.programs.Clear();
				foreach (DataGridViewRow row in programs.Rows)
				{
					if (!row.IsNewRow)
					{
						ExternalProgram program = new ExternalProgram();
						program.path = Convert.ToString(row.Cells[0].Value);
						program.arguments = Convert.ToString(row.Cells[1].Value);
						program.useShellExecute = Convert.ToBoolean(row.Cells[2].Value);
						plugin.programs.Add(program);
					}
				}
			};
			AddRow("Programs:", programs, true);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			programs.LoadRows();
		}
	}

	/// <summary>
	/// Settings of "Update License Service Database" (UpdateLicenseDatabasePlugin): enabled, critical.
	/// </summary>
	internal class UpdateLicenseDatabaseSettings : SettingsPanel
	{
		internal UpdateLicenseDatabasePlugin plugin;
		private CheckBox enabled = new CheckBox { Text = "Add generated licenses to the license service database", AutoSize = true };
		private CheckBox critical = new CheckBox { Text = "Critical: fail the generation if this fails", AutoSize = true };

		internal UpdateLicenseDatabaseSettings()
		{
			AddRow(string.Empty, enabled, false);
			AddRow(string.Empty, critical, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			enabled.Checked = plugin.Enabled;
			critical.Checked = plugin.critical;
			enabled.CheckedChanged += (s, a) => plugin.Enabled = enabled.Checked;
			critical.CheckedChanged += (s, a) => plugin.critical = critical.Checked;
		}
	}

	/// <summary>
	/// Settings of "HTTP Post" (HttpPostPlugin): enabled, URL, form data.
	/// </summary>
	internal class HttpPostSettings : SettingsPanel
	{
		internal HttpPostPlugin plugin;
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
			enabled.Checked = plugin.Enabled;
			url.Text = plugin.url;
			postData.Text = plugin.postData;
			enabled.CheckedChanged += (s, a) => plugin.Enabled = enabled.Checked;
			url.TextChanged += (s, a) => plugin.url = url.Text;
			postData.TextChanged += (s, a) => plugin.postData = postData.Text;
		}
	}

	/// <summary>
	/// UI of "Local Machine Code" (LocalMachineCodePlugin): shows the machine code of this machine.
	/// </summary>
	internal class LocalMachineCodeView : SettingsPanel
	{
		internal LocalMachineCodePlugin plugin;
		private TextField machineCode = new TextField { ReadOnly = true };

		internal LocalMachineCodeView()
		{
			AddRow("Machine code:", machineCode, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.Value = Convert.ToBase64String(plugin.GetMachineCode());
		}
	}

	/// <summary>
	/// UI of "Explicitly Specified Machine Code" (ExplicitMachineCodePlugin): the machine code and its encoding.
	/// </summary>
	internal class ExplicitMachineCodeSettings : SettingsPanel
	{
		internal ExplicitMachineCodePlugin plugin;
		private TextField machineCode = new TextField();
		private ComboBox encoding = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		internal ExplicitMachineCodeSettings()
		{
			encoding.Items.AddRange(new object[] { "Base64", "Base32", "Text (UTF-8)" });
			AddRow("Machine code:", machineCode, false);
			AddRow("Encoding:", encoding, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.Value = plugin.machineCode;
			encoding.SelectedIndex = (int)plugin.encoding;
			machineCode.TextChanged += (s, a) => plugin.machineCode = machineCode.Value;
			encoding.SelectedIndexChanged += (s, a) => plugin.encoding = (MachineCodeEncoding)encoding.SelectedIndex;
		}
	}

	/// <summary>
	/// UI of "Test Mode" (TestModeMachineCodePlugin): the one-byte test machine code.
	/// </summary>
	internal class TestModeMachineCodeSettings : SettingsPanel
	{
		internal TestModeMachineCodePlugin plugin;
		private NumericUpDown machineCode = new NumericUpDown { Minimum = 0, Maximum = 255 };

		internal TestModeMachineCodeSettings()
		{
			AddRow("Test machine code:", machineCode, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			machineCode.Value = plugin.machineCode;
			machineCode.ValueChanged += (s, a) => plugin.machineCode = (byte)machineCode.Value;
		}
	}

	/// <summary>
	/// User-data UI of "Data Fields" (PropertiesPlugin): the fields, and the user data they make.
	/// </summary>
	internal class PropertiesEditor : SettingsPanel
	{
		internal PropertiesPlugin plugin;
		internal EditorGrid fields = new EditorGrid();
		private TextField userData = new TextField { ReadOnly = true };

		internal PropertiesEditor()
		{
			fields.Columns.Add("Name", "Name");
			fields.Columns.Add("Value", "Value");
			fields.Columns.Add("DefaultValue", "Default Value");
			fields.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Save In Profile" });
			fields.readRows = delegate
			{
				foreach (Property prop in plugin.properties)
				{
					fields.Rows.Add(prop.name, prop.currentValue, prop.defaultValue, prop.saveInProfile);
				}
			};
			fields.writeRows = delegate
			{
				plugin.properties.Clear();
				foreach (DataGridViewRow row in fields.Rows)
				{
					if (!row.IsNewRow && !String.IsNullOrEmpty(Convert.ToString(row.Cells[0].Value)))
					{
						Property prop = new Property(Convert.ToString(row.Cells[0].Value));
						prop.currentValue = Convert.ToString(row.Cells[1].Value);
						prop.defaultValue = Convert.ToString(row.Cells[2].Value);
						prop.saveInProfile = Convert.ToBoolean(row.Cells[3].Value);
						plugin.properties.Add(prop);
					}
				}
				RefreshUserData();
			};
			AddRow("Data fields:", fields, true);
			AddRow("User data:", userData, false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			fields.LoadRows();
			RefreshUserData();
		}

		internal void RefreshUserData()
		{
			userData.Value = plugin.GetUserData();
		}
	}

	/// <summary>
	/// Hosts the native settings window (HWND) of a COM plugin.
	/// </summary>
	internal class NativeWindowHost : Control
	{
		private nint childWindow;

		[DllImport("user32.dll")]
		private static extern nint SetParent(nint child, nint parent);

		[DllImport("user32.dll")]
		private static extern bool MoveWindow(nint hwnd, int x, int y, int width, int height, bool repaint);

		internal NativeWindowHost(nint hwnd)
		{
			childWindow = hwnd;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			SetParent(childWindow, Handle);
			MoveWindow(childWindow, 0, 0, Width, Height, true);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (IsHandleCreated)
			{
				MoveWindow(childWindow, 0, 0, Width, Height, true);
			}
		}
	}
}
