// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): loads the game's native assets by address,
// from the content that the game stand-in (RoR2.ContentManager) holds.
using RoR2;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>(ContentManager.assets.TryGetValue(key, out Object asset) ? asset as T : null);
    }

    public readonly struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        /// <summary>The asset at the key, or null where the game has none.</summary>
        public T WaitForCompletion() => result;
    }

    public class AssetReference
    {
        public object RuntimeKey { get; }
        public AssetReference(string key) { RuntimeKey = key; }
        public bool RuntimeKeyIsValid() => RuntimeKey is string key && key.Length > 0;
    }
}
