/*
 * A one-row control that shows a parameter name in a label and lets the user edit its value as
 * text, read back with GetParamValue.
 */
using System.Windows.Forms;

namespace FolderWatcherPluginLib
{
    public partial class FunctionParamForm : UserControl
    {
        public FunctionParamForm(string pParamName, string pParamValue)
        {
            InitializeComponent();
            ParamName.Text = pParamName;
            ParamValueTextBox.Text = pParamValue;

        }

        public string GetParamValue()
        {
            return ParamValueTextBox.Text;
        }
    }
}
