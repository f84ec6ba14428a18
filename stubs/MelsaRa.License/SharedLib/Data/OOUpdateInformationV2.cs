// Stand-in for the licence library's update information (MelsaRa.License.SharedLib.Data.OOUpdateInformationV2),
// which can't be had. Callers only pass it through.
namespace MelsaRa.License.SharedLib.Data;

public class OOUpdateInformationV2
{
}
