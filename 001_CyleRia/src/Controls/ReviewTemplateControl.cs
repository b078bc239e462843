/*
 * Wraps a single ReviewTemplateView as its content and forwards state into it. The binding context
 * is copied on every change. ReplyToReviewCommand and OpenReplyCommand are pushed into the inner
 * view from their property-changed callbacks. ViewAllCommentsCommand has no callback, so its value
 * is stored on this control but not handed to the inner view.
 */
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Views.ReviewViews;

namespace CyleRia.Controls
{
    public class ReviewTemplateControl : ContentView
    {
        /// <summary>
        /// The inner view is created once in the constructor and kept for the control's lifetime;
        /// both forwarding callbacks write into it.
        /// </summary>
        private ReviewTemplateView _template;

        public ReviewTemplateControl()
        {
            _template = new ReviewTemplateView();
            Content = _template;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Gives the inner view the same binding context as this control after each change, so
            // its bindings resolve against the same object.
            _template.BindingContext = BindingContext;
        }

        public static readonly BindableProperty ViewAllCommentsCommandProperty = BindableProperty
            .Create(nameof(ViewAllCommentsCommand),
            typeof(ICommand), typeof(ReviewTemplateControl),
            default(ICommand),
            BindingMode.TwoWay);

        public ICommand ViewAllCommentsCommand
        {
            get => (ICommand)GetValue(ViewAllCommentsCommandProperty);
            set => SetValue(ViewAllCommentsCommandProperty, value);
        }


        public static readonly BindableProperty ReplyToReviewCommandProperty = BindableProperty
            .Create(nameof(ReplyToReviewCommand),
            typeof(ICommand), typeof(ReviewTemplateControl),
            default(ICommand),
            BindingMode.TwoWay, propertyChanged: OnReplyToReviewCommandChanged);

        public ICommand ReplyToReviewCommand
        {
            get => (ICommand)GetValue(ReplyToReviewCommandProperty);
            set => SetValue(ReplyToReviewCommandProperty, value);
        }

        /// <summary>
        /// Copies the value back out through the property rather than using newValue; both hold the
        /// same command once the set has completed.
        /// </summary>
        private static void OnReplyToReviewCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as ReviewTemplateControl;
            if (view._template != null)
            {
                view._template.ReplyToReviewCommand = view.ReplyToReviewCommand;
            }
        }


        public static readonly BindableProperty OpenReplyCommandProperty = BindableProperty
            .Create(nameof(OpenReplyCommand),
            typeof(ICommand), typeof(ReviewTemplateControl),
            default(ICommand),
            BindingMode.TwoWay, propertyChanged: OnOpenReplayCommandChanged);

        public ICommand OpenReplyCommand
        {
            get => (ICommand)GetValue(OpenReplyCommandProperty);
            set => SetValue(OpenReplyCommandProperty, value);
        }

        /// <summary>
        /// Forwards into a property that the inner view spells OpenReplayCommand, copying the
        /// current OpenReplyCommand value; the callback's name carries the same spelling.
        /// </summary>
        private static void OnOpenReplayCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as ReviewTemplateControl;
            if (view._template != null)
            {
                view._template.OpenReplayCommand = view.OpenReplyCommand;
            }
        }
    }
}
