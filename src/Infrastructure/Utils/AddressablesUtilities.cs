/*
 * Answers whether an Addressables label resolves to at least one resource location, so callers can
 * skip a load that has nothing to find.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Code.Infrastructure.Utils
{
    public static class AddressablesUtilities
    {
        public static async UniTask<bool> CheckLabelExists(string labelName)
        {
            // A null label returns false without querying Addressables.
            if (labelName == null) return false;
            
            var handle = Addressables.LoadResourceLocationsAsync(labelName);
            await handle.ToUniTask();

            // Requires both a successful lookup and a non-empty result. The handle is released on
            // either path because only the yes or no answer is kept.
            if (handle is not { Status: AsyncOperationStatus.Succeeded, Result: { Count: > 0 } })
            {
                Addressables.Release(handle);
                return false;
            }
            
            Addressables.Release(handle);
            return true;
        }
    }
}
