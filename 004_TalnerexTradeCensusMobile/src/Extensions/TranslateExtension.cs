/*
 * XAML markup extension that turns a resource key in Text into a localized string. The culture is
 * fixed when the extension is built, and each lookup reads the app's resource set for it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Talnerex.TradeCensus.Mobile.Common;
using Ninject;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo _ci;

        public TranslateExtension()
        {
            // The DI container must already hold an ILocalize binding before any XAML using this
            // extension is loaded.
            var localize = App.Container.Get<ILocalize>();
            _ci = localize.GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no key, the result is an empty string rather than an error.
            if (Text == null)
                return string.Empty;

            // A new ResourceManager is built on every call, reading from this assembly's embedded
            // resources.
            var resourceManager =
                new ResourceManager(Constants.ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var translation = resourceManager.GetString(Text, _ci);

            // A missing key throws instead of falling back, so a typo in XAML shows up as soon as
            // the page loads.
            if (translation == null)
            {
                throw new ArgumentException(
                    "Key '" + Text + "' was not found in resources '" + Constants.ResourceId + "' for culture '" +
                    _ci.Name + "'.", "Text");
            }

            return translation;
        }
    }
}
