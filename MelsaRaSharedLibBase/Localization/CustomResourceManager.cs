using System.Globalization;
using System.Reflection;
using System.Resources;

namespace MelsaRa.Shared.Lib.Base.Localization
{
    /// <summary>
    /// A resource manager whose strings carry the product replacements set through
    /// <see cref="AppResourceManager.SetReplacements"/> (e.g. "#APPNAME#").
    /// </summary>
    public class CustomResourceManager : ResourceManager
    {
        public CustomResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }

        public override string? GetString(string name) => GetString(name, null);

        public override string? GetString(string name, CultureInfo? culture) =>
            AppResourceManager.ApplyReplacements(base.GetString(name, culture));
    }
}
