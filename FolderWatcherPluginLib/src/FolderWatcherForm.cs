/*
 * Copies the folder, filter and event settings into the designer's controls, joining each list
 * with commas, and offers the methods of Functions as the function choice. Selecting a function
 * rebuilds one parameter row per parameter. SaveParamsToSettingsObj goes the other way: it splits
 * the lists and converts each row's text to its parameter's type, so the rows must stay in
 * parameter order.
 */
using PluginsLib.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FolderWatcherPluginLib
{
    /// <summary>
    /// Settings panel of FolderWatcherPlugin. Lists are edited as comma-separated text; the function
    /// is one of the public methods of Functions, with one FunctionParamForm row per parameter.
    /// </summary>
    public partial class FolderWatcherForm : BasePluginForm
    {
        public FolderWatcherForm(FolderWatcherSettings pSettings) : base(pSettings)
        {
            // Must run first, because it creates the controls filled below and wires
            // SelectedIndexChanged, which the SelectedItem assignment at the end relies on.
            InitializeComponent();
            SourceFolderTextBox.Text = pSettings.SourceFolder;
            FileExtensionsTextBox.Text = string.Join(",", pSettings.FileExtensions);
            NameStartsWithFilterTextBox.Text = string.Join(",", pSettings.NameStartsWithFilter);
            NameEndsWithFilterTextBox.Text = string.Join(",", pSettings.NameEndsWithFilter);
            OnCreatedCheckBox.Checked = pSettings.OnCreated;
            OnDeletedCheckBox.Checked = pSettings.OnDeleted;
            OnRenamedCheckBox.Checked = pSettings.OnRenamed;
            // DeclaredOnly keeps out methods inherited from object, such as ToString, so only
            // methods declared on Functions are offered.
            foreach (MethodInfo method in typeof(Functions).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                FunctionNameComboBox.Items.Add(method.Name);
            }
            // Selecting a saved name that is in the list raises SelectedIndexChanged, which builds
            // the parameter rows.
            FunctionNameComboBox.SelectedItem = pSettings.FunctionName;
        }

        private void FunctionNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FolderWatcherSettings settings = (FolderWatcherSettings)PluginSettings;
            // Saved values are used only for the function they were saved with. Picking another
            // function shows its defaults, and picking the saved one again restores the saved
            // values, since the settings change only on save.
            bool savedFunction = FunctionNameComboBox.SelectedItem.Equals(settings.FunctionName) && settings.FunctionParams != null;
            FunctionParamsPanel.Controls.Clear();
            foreach (ParameterInfo param in typeof(Functions).GetMethod((string)FunctionNameComboBox.SelectedItem).GetParameters())
            {
                object value = param.HasDefaultValue ? param.DefaultValue : "";
                // A saved array shorter than the parameter list leaves the extra parameters at
                // their defaults.
                if (savedFunction && param.Position < settings.FunctionParams.Length)
                {
                    value = settings.FunctionParams[param.Position];
                }
                FunctionParamsPanel.Controls.Add(new FunctionParamForm(param.Name, Convert.ToString(value)));
            }
        }

        private static List<string> SplitList(string pText)
        {
            // Entries are trimmed after splitting: "jpg, png," gives [jpg, png].
            return pText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        protected override void SaveParamsToSettingsObj()
        {
            FolderWatcherSettings settings = (FolderWatcherSettings)PluginSettings;
            settings.SourceFolder = SourceFolderTextBox.Text;
            settings.FileExtensions = SplitList(FileExtensionsTextBox.Text);
            settings.NameStartsWithFilter = SplitList(NameStartsWithFilterTextBox.Text);
            settings.NameEndsWithFilter = SplitList(NameEndsWithFilterTextBox.Text);
            settings.OnCreated = OnCreatedCheckBox.Checked;
            settings.OnDeleted = OnDeletedCheckBox.Checked;
            settings.OnRenamed = OnRenamedCheckBox.Checked;
            if (FunctionNameComboBox.SelectedItem != null)
            {
                settings.FunctionName = (string)FunctionNameComboBox.SelectedItem;
                // Each value is converted to its parameter's type, so MethodInfo.Invoke accepts it.
                ParameterInfo[] parameters = typeof(Functions).GetMethod(settings.FunctionName).GetParameters();
                // Row i is paired with parameter i, so this relies on the panel holding only the
                // rows built by the handler, in order; text "5" for an int parameter becomes 5,
                // while text that does not parse throws FormatException.
                settings.FunctionParams = FunctionParamsPanel.Controls.Cast<FunctionParamForm>()
                    .Select((row, i) => Convert.ChangeType(row.GetParamValue(), parameters[i].ParameterType)).ToArray();
            }
        }

        protected override string GetPluginName()
        {
            return "FolderWatcherPlugin";
        }
    }
}
