/*
 * Code-behind for a Xamarin.Forms StackLayout whose children come from its XAML markup.
 */
using Xamarin.Forms;

namespace CyleRia.Views.ReviewViews {
	public partial class CommentTemplateView : StackLayout {
		public CommentTemplateView() {
			// Without this call, the layout stays empty.
			InitializeComponent();
		}
	}
}
