/*
 * Builds its editors by reflection instead of a designer file and keeps, for each one, the object
 * and field it was read from, so SaveParamsToSettingsObj writes every value back to the same
 * place. The test button saves first, so the plugin's test runs against the edited settings.
 */
using PluginsLib.Forms;
using PluginsLib.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GetIzvestajiMailPluginLib
{
    /// <summary>
    /// Settings panel of GetIzvestajiMailPlugin: one editor, named after its field, per public field
    /// of the settings and of their loginSettings (a check box for a bool, a text box otherwise), and
    /// a button that runs the plugin's InfoTest with the edited values and shows its answer.
    /// </summary>
    public class GetIzvestajiMailForm : BasePluginForm
    {
        private GetIzvestajiMailPlugin Plugin;
        /// <summary>
        /// One entry per editor: the object holding the field (the settings or their
        /// loginSettings), the field itself, and its control.
        /// </summary>
        private List<Tuple<object, FieldInfo, Control>> Editors = new List<Tuple<object, FieldInfo, Control>>();
        public Label InfoTestResultLabel = new Label { Name = "InfoTestResultLabel", AutoSize = true };

        public GetIzvestajiMailForm(GetIzvestajiMailSettings pSettings, GetIzvestajiMailPlugin pPlugin) : base(pSettings)
        {
            Plugin = pPlugin;
            int y = 4;
            // Rows stack 26 pixels apart starting at y = 4, so the third editor sits at y = 56 and
            // the test button follows the last one.
            foreach (object owner in new object[] { pSettings, pSettings.loginSettings })
            {
                foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // The loginSettings field itself gets no editor; its own fields come in the
                    // second pass.
                    if (field.FieldType == typeof(LoginSettings))
                        continue;
                    ContainerPanel.Controls.Add(new Label { Text = field.Name, Location = new Point(4, y + 3), AutoSize = true });
                    // Convert.ToString turns a null field value into an empty text.
                    Control editor = field.FieldType == typeof(bool)
                        ? new CheckBox { Checked = (bool)field.GetValue(owner) }
                        : (Control)new TextBox { Text = Convert.ToString(field.GetValue(owner)), Width = 300 };
                    editor.Name = field.Name;
                    editor.Location = new Point(160, y);
                    ContainerPanel.Controls.Add(editor);
                    Editors.Add(Tuple.Create(owner, field, editor));
                    y += 26;
                }
            }
            Button infoTestButton = new Button { Name = "InfoTestButton", Text = "InfoTest", Location = new Point(4, y + 4) };
            infoTestButton.Click += InfoTestButton_Click;
            ContainerPanel.Controls.Add(infoTestButton);
            InfoTestResultLabel.Location = new Point(90, y + 9);
            ContainerPanel.Controls.Add(InfoTestResultLabel);
        }

        private void InfoTestButton_Click(object sender, EventArgs e)
        {
            SaveParamsToSettingsObj();
            try
            {
                InfoTestResultLabel.Text = Plugin.InfoTest();
            }
            catch (Exception ex)
            {
                // A failing test shows its message in the label instead of leaving the click
                // handler.
                InfoTestResultLabel.Text = ex.Message;
            }
        }

        protected override void SaveParamsToSettingsObj()
        {
            foreach (var editor in Editors)
            {
                object value = editor.Item3 is CheckBox ? (object)((CheckBox)editor.Item3).Checked : editor.Item3.Text;
                // Text is converted to the field's type, so "30" fills an int field with 30, while
                // empty or non-numeric text for such a field throws FormatException.
                editor.Item2.SetValue(editor.Item1, Convert.ChangeType(value, editor.Item2.FieldType));
            }
        }

        protected override string GetPluginName()
        {
            return "GetIzvestajiMailPlugin";
        }
    }
}
