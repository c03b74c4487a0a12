/*
 * Reads a config type's Config attribute. A single config yields an AssetReference to its path and
 * a many-config yields its path as a label; a missing attribute, or the other kind, yields null.
 */
using System.Reflection;
using Code.Infrastructure.Generators;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    public class ConfigLocator : IConfigLocator
    {
        public AssetReference TryGetConfigAssetReference<T>()
        {
            var config = typeof(T).GetCustomAttribute<ConfigAttribute>();
            return config is { Many: false } ? new AssetReference(config.Path) : null;
        }

        public string TryGetManyConfigAssetReferences<T>()
        {
            var config = typeof(T).GetCustomAttribute<ConfigAttribute>();
            return config is { Many: true } ? config.Path : null;
        }
    }
}
