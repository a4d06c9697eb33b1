/*
 * Lets an implementer hand out a WinForms UserControl through GetForm.
 */
using System.Windows.Forms;

namespace PluginsLib.Interfaces
{
	public interface IForm
	{
		UserControl GetForm();
	}
}
