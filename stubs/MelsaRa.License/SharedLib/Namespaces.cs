// Stand-in for the licence library's shared namespaces (MelsaRa.License.SharedLib and .SharedLib.Crypto),
// which can't be had. The program imports them but uses nothing from them; these empty types only make
// the namespaces exist.
namespace MelsaRa.License.SharedLib
{
    internal static class NamespaceMarker
    {
    }
}

namespace MelsaRa.License.SharedLib.Crypto
{
    internal static class NamespaceMarker
    {
    }
}
