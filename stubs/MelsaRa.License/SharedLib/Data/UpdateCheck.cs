// Stand-in for the licence library's update-check settings (MelsaRa.License.SharedLib.Data.UpdateCheck),
// which can't be had. XML-serialised as part of the program settings.
namespace MelsaRa.License.SharedLib.Data;

public class UpdateCheck
{
    /// <summary>Whether the program may look online for a newer version.</summary>
    public bool DoCheckOnline { get; set; }
}
