using System.Collections.Concurrent;

namespace MelsaRa.Shared.Lib.Base.Storage
{
    /// <summary>Creates a store for an endpoint from the factory registered for its kind.</summary>
    public static class FileStoreFactory
    {
        private static readonly ConcurrentDictionary<string, Func<StorageEndpoint, IFileStore>> Factories =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers (or replaces) the factory for a kind such as "local".</summary>
        public static void Register(string kind, Func<StorageEndpoint, IFileStore> create)
        {
            ArgumentNullException.ThrowIfNull(kind);
            ArgumentNullException.ThrowIfNull(create);
            Factories[kind] = create;
        }

        /// <summary>Throws NotSupportedException when no store is registered for the endpoint's kind.</summary>
        public static IFileStore Create(StorageEndpoint endpoint)
        {
            ArgumentNullException.ThrowIfNull(endpoint);
            if (endpoint.Kind != null && Factories.TryGetValue(endpoint.Kind, out var create))
                return create(endpoint);
            throw new NotSupportedException("No file store is available for the kind '" + endpoint.Kind + "'.");
        }
    }
}
