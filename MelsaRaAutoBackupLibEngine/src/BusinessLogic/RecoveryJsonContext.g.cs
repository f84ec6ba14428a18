namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MelsaRa.AutoBackup.LibEngine.BusinessLogic.RecoveryLaunchConfig))]
    internal sealed partial class RecoveryJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
