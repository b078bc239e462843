/*
 * Code-behind page whose constructor only loads its XAML-defined layout.
 */
using CyleRia.Controls;

namespace CyleRia.Views
{
	public partial class JoinPage : CustomContentPage
	{
		public JoinPage()
		{
			// Named XAML elements stay null until this generated call runs.
			InitializeComponent();
		}
	}
}
