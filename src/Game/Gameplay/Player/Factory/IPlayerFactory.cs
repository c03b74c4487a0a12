/*
 * Contract for player creation: TestingState awaits CreatePlayer before loading the scene, and the
 * testing installer calls InjectPlayer once the scene container exists.
 */
using System;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using R3;
using Reflex.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Code.Game.Gameplay.Player.Factory
{
    public interface IPlayerFactory
    {
        public UniTask<GameObject> CreatePlayer();
        public void InjectPlayer(Container container);
    }
}
