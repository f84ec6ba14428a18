using System;
using MelsaRa.Shared.Lib.Base.Logging;
using WinRTNetworkInformation = Windows.Networking.Connectivity.NetworkInformation;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// Whether the active connection is metered ("getaktet") - the gate of the pause-on-demand check,
    /// kept away from network folders themselves: they are not the criterion.
    /// </summary>
    internal static class NetworkCost
    {
        /// <summary>
        /// Metered means "NetworkCostType" Fixed/Variable, an active roaming condition, or a data
        /// limit that has been reached or approached.
        /// </summary>
        public static bool IsMetered()
        {
            try
            {
                var connection = WinRTNetworkInformation.GetInternetConnectionProfile();
                if (connection is null)
                    return false;

                // Any missing profile or cost, or any exception, counts as not metered, so a run
                // is never held only because the cost could not be read.
                var cost = connection.GetConnectionCost();
                if (cost is null)
                    return false;

                // Example: an unrestricted connection that is roaming still counts as metered,
                // because the flags are OR-ed and any one of them is enough.
                return cost.NetworkCostType == Windows.Networking.Connectivity.NetworkCostType.Fixed
                    || cost.NetworkCostType == Windows.Networking.Connectivity.NetworkCostType.Variable
                    || cost.Roaming
                    || cost.OverDataLimit
                    || cost.ApproachingDataLimit;
            }
            catch (Exception ex)
            {
                Internals.Log?.Debug("Whether the connection is metered could not be determined: {0}", ex.Message);
                return false;
            }
        }
    }
}
