/*
 * Builds the app-wide dependency container and then starts the game once the essential services
 * have loaded. InstallBindings locks the cursor, finds the scene canvas, prepares the loading that
 * joins camera and UI, and registers every service as a singleton. Bootstrap runs once the
 * container is built. It stores the container, which the later steps read, and attaches each
 * service's config-loading step to one loading. When that loading ends, EssentialLoadEnded links
 * the app state machine to its context and enters the first state.
 */
using System;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Input;
using Code.Infrastructure.Loadings;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Volume;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Enums;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Code.Game
{
    // ReSharper disable once UnusedType.Global
    public class PapaInstaller : MonoBehaviour, IInstaller
    {
        /// <summary>
        /// Built with 2; InitializeCamera and InitializeUIFactory each call DoProgress on it once,
        /// and its callback hands the camera to the UI factory.
        /// </summary>
        private Loading _ui2CamLoading;
        /// <summary>
        /// Set only in Bootstrap, so the callback of _ui2CamLoading and both Initialize methods
        /// depend on Bootstrap having run first.
        /// </summary>
        private Container _container;

        /// <summary>
        /// Whatever canvas FindAnyObjectByType returns when the bindings are installed; it is
        /// passed on to the UI factory after its configs load.
        /// </summary>
        private Canvas _canvas;

        public void InstallBindings(ContainerBuilder containerBuilder)
        {
            Debug.Log("Bindings installation");

            Cursor.lockState = CursorLockMode.Locked;
            
            // The canvas is captured here, before any service exists, and is used later in
            // InitializeUIFactory; if the scene has no canvas this stays null.
            _canvas = FindAnyObjectByType<Canvas>();
            InitLoadings();

            // Subscribed before registration so that startup begins only after the container
            // holding every service below exists.
            containerBuilder.OnContainerBuilt += Bootstrap;

            containerBuilder.RegisterType(typeof(ConfigLocator), new[] { typeof(IConfigLocator) }, Lifetime.Singleton, Resolution.Lazy);
            
            // One singleton is exposed under three interfaces, so the loader, the initializer and
            // the container manager all resolve to the same instance.
            containerBuilder.RegisterType(typeof(CustomSceneManager), new[] { typeof(ISceneLoader), typeof(ICustomSceneManagerInitializer), typeof(ISceneContainerManager) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(InputService), new[] { typeof(IInputService), typeof(IInputServiceInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            
            // Eager singletons are created when the container is built, while Lazy ones are
            // created on their first Resolve, which for most services happens inside Bootstrap.
            containerBuilder.RegisterType(typeof(AppStateMachine), Lifetime.Singleton, Resolution.Eager);
            containerBuilder.RegisterType(typeof(AppStateMachineContext), Lifetime.Singleton, Resolution.Eager);
            
            containerBuilder.RegisterType(typeof(CameraFactory), new[] { typeof(ICameraFactory) }, Lifetime.Singleton, Resolution.Eager);
            containerBuilder.RegisterType(typeof(CameraStateMachine), Lifetime.Singleton, Resolution.Eager);
            containerBuilder.RegisterType(typeof(CameraStateMachineContext), Lifetime.Singleton, Resolution.Eager);
            
            containerBuilder.RegisterType(typeof(UIFactory), new[] { typeof(IUIFactory), typeof(IUIFactoryInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(VolumeService), new[] { typeof(IVolumeService) }, Lifetime.Singleton, Resolution.Eager);
            containerBuilder.RegisterType(typeof(VolumeFactory), new[] { typeof(IVolumeFactory), typeof(IVolumeFactoryInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            
            containerBuilder.RegisterType(typeof(AudioFactory), new[] { typeof(IAudioFactory), typeof(IAudioFactoryInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(AudioSourcePool), new[] { typeof(IAudioSourcePool), typeof(IAudioSourcePoolInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(AudioService), new[] { typeof(IAudioService), typeof(IAudioServiceInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            
            containerBuilder.RegisterType(typeof(ParticlePoolManager), new[] { typeof(IParticlePoolManagerForFabric), typeof(IParticlePoolManagerForService) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(ParticleLoader), new[] { typeof(IParticleLoader), typeof(IParticleLoaderInitializer) }, Lifetime.Singleton, Resolution.Lazy);
            containerBuilder.RegisterType(typeof(ParticleService), new[] { typeof(IParticleService) }, Lifetime.Singleton, Resolution.Lazy);
        }

        private void InitLoadings() =>
            _ui2CamLoading = new Loading(2, () =>
            {
                // Reads cameraLoadedData, which InitializeCamera sets before its DoProgress call,
                // and uses it to assign the canvas camera on the UI factory.
                Camera camera = _container.Resolve<CameraStateMachineContext>().cameraLoadedData.Camera;
                _container.Resolve<IUIFactoryInitializer>().SetCanvasCamera(camera);
            });

        private void Bootstrap(Container container)
        {
            _container = container;
            // The completion callback reads the stored container rather than the parameter, so it
            // depends on the assignment just above.
            var essentialLoading = new Loading(0, () => EssentialLoadEnded(_container));

            // Each service initializer is resolved here and its load method is attached to the
            // loading; the camera and UI steps also feed _ui2CamLoading.
            essentialLoading.AttachProcess(container.Resolve<ICustomSceneManagerInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IInputServiceInitializer>().LoadConfigs)
                .AttachProcess(InitializeCamera)
                .AttachProcess(InitializeUIFactory)
                .AttachProcess(container.Resolve<IVolumeFactoryInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IParticleLoaderInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioSourcePoolInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioFactoryInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioServiceInitializer>().LoadMixerAsset);
        }

        private void EssentialLoadEnded(Container container)
        {
            AppStateMachine appStateMachine = container.Resolve<AppStateMachine>();
            AppStateMachineContext appStateMachineContext = container.Resolve<AppStateMachineContext>();
            // The context gets its state machine before the first SwitchState, so states entered
            // from here can reach the machine through the context.
            appStateMachineContext.StateMachine = appStateMachine;

            // The switch is started with Forget and not awaited, so EssentialLoadEnded returns
            // before the state has finished entering.
            appStateMachine.SwitchState(AppStates.Testing).Forget();
        }

        private async UniTask InitializeCamera()
        {
            ICameraFactory cameraFactory = _container.Resolve<ICameraFactory>();
            var cameraLoadedData = await cameraFactory.CreateCameraStateMachine();
            // Stored on the context before CameraStateMachine is resolved and switched, so the
            // camera states can read the created camera from the context.
            _container.Resolve<CameraStateMachineContext>().cameraLoadedData = cameraLoadedData;

            CameraStateMachine cameraStateMachine = _container.Resolve<CameraStateMachine>();
            // The machine is put into the None mode before its runner is created.
            await cameraStateMachine.SwitchState(CameraMode.None);
            cameraFactory.CreateCameraStateMachineRunner(cameraStateMachine);

            // Turns on URP post-processing for the created camera, so volume effects render
            // through it.
            cameraLoadedData.Camera.GetUniversalAdditionalCameraData().renderPostProcessing = true;

            // Called only after the camera exists and is on the context, which the _ui2CamLoading
            // callback relies on.
            _ui2CamLoading.DoProgress();
        }

        private async UniTask InitializeUIFactory()
        {
            var uiFactoryInitializer = _container.Resolve<IUIFactoryInitializer>();
            // Configs are awaited before the canvas is set, and _ui2CamLoading advances only after
            // both are done.
            await uiFactoryInitializer.LoadConfigs();
            uiFactoryInitializer.SetCanvas(_canvas);
            _ui2CamLoading.DoProgress();
        }
    }
}
