// Stand-in for the live updater (MelsaRa.License.LiveUpdateLib.Logic.LiveUpdate), which can't be had.
// There is no update server here: a check finds no update, contacts nothing, downloads nothing and
// never asks the program to exit.
namespace MelsaRa.License.LiveUpdateLib.Logic;

public class LiveUpdate
{
    public LiveUpdate(LiveUpdateInfo info)
    {
        Info = info;
    }

    protected LiveUpdateInfo Info { get; }

    /// <summary>Finds no update, so no download callback is raised.</summary>
    protected void DoUpdateCheck(bool force)
    {
    }

    /// <summary>No update is pending, so nothing is installed after exit.</summary>
    protected void CheckForLiveUpdateAfterExit()
    {
    }
}
