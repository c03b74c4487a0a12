/*
 * Scene installer that registers the level's spawn data. One frame after the scene container is
 * built, it injects the player into the container and publishes it in ScenesContainers under
 * SceneId.Testing, where TestingState waits for it and BattleState reads it. Dispose removes that
 * entry.
 */
using System;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using R3;
using Reflex.Core;
using UnityEngine;
using Object = System.Object;

namespace Code.Game.TestingLevel
{
    [System.Serializable]
    public struct TestingLevelData
    {
        public Transform playerSpawnPoint;
    }
    
    public class TestingLevelSceneInstaller : MonoBehaviour, IInstaller, IDisposable
    {
        private IDisposable _onContainerBuildDisposable;

        [SerializeField] private TestingLevelData testingLevelData;
        
        private ISceneContainerManager _sceneContainerManager;
        
        public void InstallBindings(ContainerBuilder containerBuilder)
        {
            // TestingState resolves this value to place the player at playerSpawnPoint.
            containerBuilder.RegisterValue(testingLevelData);

            // The subscription is kept so OnContainerBuilt can dispose it, detaching the handler
            // after the first build.
            _onContainerBuildDisposable =  Observable.FromEvent<Container>(
                    h => containerBuilder.OnContainerBuilt += h,
                    h => containerBuilder.OnContainerBuilt -= h)
                .Subscribe(x=>OnContainerBuilt(x).Forget());
        }

        private async UniTaskVoid OnContainerBuilt(Container container)
        {
            await UniTask.Yield();
            
            container.Resolve<IPlayerFactory>().InjectPlayer(container);
            _onContainerBuildDisposable.Dispose();

            _sceneContainerManager = container.Resolve<ISceneContainerManager>();
            // This add is what completes TestingState's waitForContainer.
            _sceneContainerManager.ScenesContainers.Add(SceneId.Testing, container);
        }

        public void Dispose()
        {
            _sceneContainerManager.ScenesContainers.Remove(SceneId.Testing);
        }
    }
}
