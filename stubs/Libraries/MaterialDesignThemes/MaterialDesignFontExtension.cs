// Stand-in for MaterialDesignThemes' MaterialDesignFontExtension (MaterialDesignThemes.Wpf), written
// for this project. The real one hands out the Roboto family that ships inside the library; no font
// file can ship here, so this hands out the composite family of Roboto.CompositeFont (a resource of
// this assembly): three faces drawn with Segoe UI. WPF names a composite family's faces from their
// weight and stretch, so their en-US FaceNames are "Regular", "Bold" and "Condensed", the names the
// rulers, meters and markers look up.
// The family is named (loaded by URI) on purpose: the typefaces that GetTypefaces returns for a
// family built in code with new FontFamily() cannot report FaceNames.
using System.IO.Packaging;
using System.Windows.Markup;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public class MaterialDesignFontExtension : MarkupExtension
{
    private static FontFamily? _family;

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        // Reading UriSchemePack first registers the pack: scheme with Uri.
        _family ??= new FontFamily(
            new Uri(PackUriHelper.UriSchemePack + "://application:,,,/Libraries;component/MaterialDesignThemes/"),
            "./Roboto.CompositeFont#Roboto");
}
