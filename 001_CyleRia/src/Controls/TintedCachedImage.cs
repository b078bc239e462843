using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Cached image drawn in a single colour; this class only stores TintColor, the platform
    /// renderer applies it. Transparent (the default) means no tint.
    /// </summary>
    public class TintedCachedImage : CachedImage
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(
                nameof(TintColor),
                typeof(Color),
                typeof(TintedCachedImage),
                Color.Transparent);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
