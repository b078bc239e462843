/*
 * Renders a TruncatedLabel with a line limit and an ending ellipsis, and switches between
 * truncated and full text when NumberOfLines changes. Width and height changes capture the label's
 * full-text measured size and its first laid-out height. The NumberOfLines handler then uses those
 * values to restore either height, so they must have arrived before the first toggle.
 */
using Android.Content;
using Android.Text;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyleRia.Controls;

namespace CyleRia.Droid.Renderers
{
    public class TruncatedLabelRenderer : LabelRenderer
    {
        TruncatedLabel _label;
        /// <summary>
        /// Size measured at the first width with unlimited height, which is the height the whole
        /// text needs.
        /// </summary>
        SizeRequest _elementDesiredSize;
        /// <summary>
        /// First nonzero laid-out height, which is the height of the label while truncated.
        /// </summary>
        private double _height;
        public TruncatedLabelRenderer(Context context) : base(context)
        {

        }
        public TruncatedLabelRenderer(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            // The pattern match yields null for a plain Label, so _label stays unset and the later
            // checks do nothing.
            if (e.NewElement is TruncatedLabel truncatedLabel)
            {
                _label = truncatedLabel;
                if (_label?.NumberOfLines != null)
                {
                    Control.SetMaxLines(_label.NumberOfLines.Value);
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.WidthProperty.PropertyName)
            {
                // Measures only once, while Request is still the default zero size, so later width
                // changes do not update it.
                if (_elementDesiredSize.Request == default(Size))
                {
                    _elementDesiredSize = Element.Measure(Element.Width, double.PositiveInfinity);
                }
            }

            if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                // Keeps the first height seen. Later expansions therefore cannot overwrite the
                // truncated height.
                if (_height == 0)
                {
                    _height = Element.Height;
                }
            }

            if (e.PropertyName == TruncatedLabel.NumberOfLinesProperty.PropertyName)
            {
                if (_label?.NumberOfLines != null)
                {
                    Control.SetMaxLines(_label.NumberOfLines.Value);
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                    // Pins the label back to the captured height; for example, a label first laid
                    // out 40 high returns to 40 when a limit is set again.
                    Element.HeightRequest = _height;
                    Element.MinimumHeightRequest = _height;
                }
                else
                {
                    Control.Ellipsize = null;
                    // int.MaxValue lifts the line limit, and a HeightRequest of -1 lets layout
                    // choose the height.
                    Control.SetMaxLines(int.MaxValue);
                    Element.HeightRequest = -1;
                    // Uses the full-text height as the minimum so that the expanded label does not
                    // stay at its truncated size.
                    Element.MinimumHeightRequest = _elementDesiredSize.Request.Height;

                }
            }

        }
    }
}
