/*
 * One asynchronous step that loads the scene manager's configs.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.SceneLoader
{
    public interface ICustomSceneManagerInitializer
    {
        UniTask LoadConfigs();
    }
}
