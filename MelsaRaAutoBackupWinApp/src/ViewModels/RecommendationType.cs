/*
 * Lists five recommendation types, with None as value 0 and so the default.
 */
namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public enum RecommendationType
{
    None,
    SuitableAndRecommended,
    Suitable,
    SamePartition,
    NotEnoughFreeSpace,
}
