/*
 * Holds the data that app states share. Reflex fills the [Inject] fields with the input, camera,
 * audio, scene container, UI and scene loader services. StateMachine has no [Inject] mark and is
 * left for other code to assign.
 */
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Reflex.Attributes;

namespace Code.Infrastructure.App
{
    public class AppStateMachineContext
    {
        public AppStateMachine StateMachine;
        [Inject] public IInputService InputService;
        [Inject] public CameraStateMachine Camera;
        [Inject] public IAudioService AudioService;
        [Inject] public ISceneContainerManager SceneContainerManager;
        [Inject] public IUIFactory UIFactory;
        [Inject] public ISceneLoader SceneLoader;
    }
}
