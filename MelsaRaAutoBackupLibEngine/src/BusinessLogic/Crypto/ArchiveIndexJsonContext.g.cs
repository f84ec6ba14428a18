namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto.ArchiveIndex))]
    internal sealed partial class ArchiveIndexJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
