/*
 * Exposes an observable map from each SceneId to its Reflex dependency container.
 */
using Reflex.Core;
using ObservableCollections;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneContainerManager
    {
        public ObservableDictionary<SceneId, Container> ScenesContainers { get; }
    }
}
