/*
 * XAML markup extension that looks up Text as a key in an embedded string resource, using the
 * culture supplied by the app's localize service.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Services;

namespace CyleRia.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "TemplateFormsProject.Resources.StringResource";
        public string Text { get; set; }

        public TranslateExtension()
        {
            // If the app, its container or the service is unavailable, ci stays null and lookups
            // fall back to the current UI culture.
            if ((Xamarin.Forms.Application.Current as App)?.Container?.Resolve(typeof(ILocalizeService)) is ILocalizeService loc) {
                ci = loc.GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // No key set gives an empty string.
            if (Text == null)
                return string.Empty;

            var translation = ResMgr.Value.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
        /// <summary>
        /// Created once on first lookup and shared by all instances, so the resource set loads only
        /// when first needed.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() =>
          new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
    }
}
