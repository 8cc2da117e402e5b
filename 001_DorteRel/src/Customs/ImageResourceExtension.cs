/*
 * A XAML markup extension that turns a resource name into an ImageSource loaded from the embedded
 * resources of the assembly containing this class. A null Source yields null.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace DorteRel.Customs
{
    /// <summary>
    /// The ContentProperty attribute lets the resource name be written as the extension's content.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            var imageSource = ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);

            return imageSource;
        }
    }
}
