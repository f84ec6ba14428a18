/*
 * Declares an empty public class whose members all come from BaseParameters.
 */
using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.AutoBackup.LibEngine;

public class AppStart : BaseParameters
{
}
