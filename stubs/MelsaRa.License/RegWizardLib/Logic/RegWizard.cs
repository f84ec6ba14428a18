// Stand-in for the registration wizard (MelsaRa.License.RegWizardLib.Logic.RegWizard), which can't be had.
// No method of it is called by the program; it only keeps what it is given.
using MelsaRa.License.ClientLib.Logic;

namespace MelsaRa.License.RegWizardLib.Logic;

public class RegWizard
{
    public RegWizard(RegWizardInfo info, Action refreshCallback)
    {
        Info = info;
        RefreshCallback = refreshCallback;
    }

    protected RegWizardInfo Info { get; }

    protected Action RefreshCallback { get; }
}
