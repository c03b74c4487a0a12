/*
 * Creates the player from an Addressables reference and keeps that one instance. CreatePlayer
 * instantiates on its first call and returns the cached object after that. InjectPlayer runs
 * dependency injection over the whole hierarchy, and Dispose releases the instance through
 * Addressables.
 */
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    public class PlayerFactory : System.IDisposable, IPlayerFactory
    {
        private readonly SingleConfig<PlayerFactorySettings> _config;
        private GameObject _playerInstance;
        
        public PlayerFactory(SingleConfig<PlayerFactorySettings> config)
        {
            _config = config;
        }

        public async UniTask<GameObject> CreatePlayer()
        {
            // Only the first call instantiates; later calls, including ones after Dispose, return
            // the same cached object.
            if (_playerInstance is null)
            {
                GameObject player = await Addressables.InstantiateAsync(_config.Config.Player).ToUniTask();
                Object.DontDestroyOnLoad(player);
                _playerInstance = player;
            }

            return _playerInstance;
        }

        public void InjectPlayer(Container container)
        {
            // Depends on CreatePlayer having finished, since it injects into the stored instance.
            GameObjectInjector.InjectRecursive(_playerInstance, container);
        }

        public void Dispose()
        {
            Addressables.ReleaseInstance(_playerInstance);
        }
    }
}
