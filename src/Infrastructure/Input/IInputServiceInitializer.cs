/*
 * One asynchronous step that loads the input service's configs.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Input
{
    public interface IInputServiceInitializer
    {
        UniTask LoadConfigs();
    }
}
