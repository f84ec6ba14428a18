namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto.VaultDescriptor))]
    internal sealed partial class VaultJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
