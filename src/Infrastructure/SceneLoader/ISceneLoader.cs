/*
 * Loads and unloads scenes by SceneId asynchronously; loading takes two optional callbacks, one to
 * add bindings to the scene's Reflex ContainerBuilder and one to override its parent.
 */
using Cysharp.Threading.Tasks;
using Reflex.Core;
using System;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneLoader
    {
        UniTask LoadSceneAsync(SceneId id, LoadSceneMode loadMode, bool setActive = false, 
            Action<Scene, ContainerBuilder> extraInstall = null,
            Action<Scene, ContainerBuilder> overrideParent = null);

        Scene GetScene(SceneId id);
        UniTask UnloadSceneAsync(SceneId id);
    }
}
