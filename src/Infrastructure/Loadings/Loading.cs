/*
 * Counts finished load steps and invokes the callback once, when the count reaches the total. The
 * total starts at the constructor count, for steps reported by hand through DoProgress, and grows
 * by one for each attached task.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Loadings
{
    public class Loading
    {
        private readonly Action _onLoaded;
        private int _count;
        private int _progress;
        private bool _loaded;

        public Loading(int count, Action onLoaded)
        {
            _count = count;
            _onLoaded = onLoaded;
        }

        public Loading AttachProcess(Func<UniTask> process)
        {
            _count++;
            RunProcess(process).Forget();
            return this;
        }

        public void DoProgress()
        {
            _progress++;
            // A count of 1 plus two attached tasks makes a total of 3, so the third report fires
            // the callback and _loaded makes every later report do nothing.
            if (_loaded || _progress < _count) return;
            _loaded = true;
            _onLoaded?.Invoke();
        }

        private async UniTask RunProcess(Func<UniTask> process)
        {
            await process();
            // A process may end at once; the next frame lets the chain attach the rest first.
            await UniTask.Yield();
            DoProgress();
        }
    }
}
