/*
 * Code-behind for a class details page with recycled list cells, offering a command that opens a
 * comment popup for a review, passing along the view model's reply command.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Models.Views;
using CyleRia.ViewModels;
using CyleRia.Views.ReviewViews;

namespace CyleRia.Views.PhoneViews.ClassDetailsViews
{
    public partial class ClassDetailsView
    {
        public ClassDetailsView() : base(ListViewCachingStrategy.RecycleElement)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter builds a new command instance on every read.
        /// </summary>
        public ICommand OpenReplyCommand => new SingleExecutionCommand<ReviewModel>(async item =>
        {
            if (item == null)
            {
                return;
            }

            // Stops unless the binding context is a BaseContentViewModel whose access check
            // passes.
            if (!(BindingContext is BaseContentViewModel vm) || !await vm.AccessIsAllowed(true))
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new CommentPopupPage(vm.ReplyCommand, item));
        });
    }
}
