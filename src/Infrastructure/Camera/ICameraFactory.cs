/*
 * Builds the camera state machine asynchronously, returning its loaded data, and creates a runner
 * for a given machine.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Camera
{
    public interface ICameraFactory
    {
        UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine();
        void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine);
    }
}
