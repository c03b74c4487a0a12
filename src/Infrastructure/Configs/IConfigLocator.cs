/*
 * Looks up config assets by type: one AssetReference, or a string for many.
 */
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    public interface IConfigLocator
    {
        AssetReference TryGetConfigAssetReference<T>();
        string TryGetManyConfigAssetReferences<T>();
    }
}
