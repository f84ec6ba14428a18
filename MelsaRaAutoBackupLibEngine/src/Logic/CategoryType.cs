/*
 * Lists four categories, numbered implicitly from Debug as 0 to Error as 3.
 */
namespace MelsaRa.AutoBackup.LibEngine.Logic;

public enum CategoryType
{
    Debug,
    Info,
    Warning,
    Error,
}
