/*
 * Shows a defeat overlay from this object's UI Toolkit document, freezes time, turns off gameplay
 * components and other UI documents, and offers a restart or a return to the main menu. OnEnable
 * looks up the named elements and wires the button callbacks. Each public MakeGameOver method
 * routes into ShowGameOver, which records the previous time scale and every object it turns off so
 * that OnDisable can restore exactly those. isShowing turns later defeat calls into no-ops until
 * the component is disabled. isLoading blocks repeated scene loads and, while set, keeps suspended
 * behaviours off during teardown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace GameOver.Scripts
{
    /// <summary>
    /// With RequireComponent, GetComponent&lt;UIDocument&gt; in OnEnable and SuspendGameplay always
    /// finds a document, and execution order 100 runs this script's callbacks after default-order
    /// (0) scripts.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    [DefaultExecutionOrder(100)]
    public class GameOver : MonoBehaviour
    {
        /// <summary>
        /// HiddenClass is removed to reveal the screen and added back on teardown; RadioClass is
        /// added only for ship and radio defeats.
        /// </summary>
        private const string HiddenClass = "game-over--hidden";
        private const string RadioClass = "game-over--with-radio";

        public UnityEvent OnDefeat;

        private VisualElement screen;
        private Label defeatReason;
        private VisualElement radioSubtitleSlot;
        private Button restartButton;
        private Button mainMenuButton;
        /// <summary>
        /// These lists record only what this component turned off, so OnDisable re-enables those
        /// and leaves alone anything that was already off.
        /// </summary>
        private readonly List<Behaviour> suspendedBehaviours = new();
        private readonly List<VisualElement> suspendedDocuments = new();
        private bool isShowing;
        private bool isLoading;
        private float previousTimeScale;

        private void OnEnable()
        {
            var root = GetComponent<UIDocument>().rootVisualElement;
            // With Ignore, the root itself takes no pointer events, so only its child elements can
            // receive clicks and hovers.
            root.pickingMode = PickingMode.Ignore;

            screen = root.Q<VisualElement>("gameOverScreen");
            defeatReason = screen.Q<Label>("defeatReason");
            radioSubtitleSlot = screen.Q<VisualElement>("gameOverRadioSubtitleSlot");
            restartButton = screen.Q<Button>("restartButton");
            mainMenuButton = screen.Q<Button>("mainMenuButton");

            var menuStyles = Resources.Load<StyleSheet>("MainMenu");
            // The Contains check stops the MainMenu sheet from being added again on each
            // re-enable; if the resource is missing, the screen keeps only its own styles.
            if (menuStyles != null && !screen.styleSheets.Contains(menuStyles)) screen.styleSheets.Add(menuStyles);

            // LoadScene disables both buttons and nothing else turns them back on, so a re-enabled
            // component has to do it here.
            restartButton.SetEnabled(true);
            mainMenuButton.SetEnabled(true);
            restartButton.RegisterCallback<PointerEnterEvent>(PlayHover);
            mainMenuButton.RegisterCallback<PointerEnterEvent>(PlayHover);
            restartButton.clicked += Restart;
            mainMenuButton.clicked += ReturnToMainMenu;
        }

        private void OnDisable()
        {
            restartButton.UnregisterCallback<PointerEnterEvent>(PlayHover);
            mainMenuButton.UnregisterCallback<PointerEnterEvent>(PlayHover);
            restartButton.clicked -= Restart;
            mainMenuButton.clicked -= ReturnToMainMenu;

            // Teardown runs only if the screen was actually shown, because otherwise
            // previousTimeScale and the lists hold nothing to restore.
            if (isShowing)
            {
                RadioSubtitles.SetGameOverHost(null);
                Time.timeScale = previousTimeScale;
                screen.AddToClassList(HiddenClass);
                screen.RemoveFromClassList(RadioClass);
                isShowing = false;
                foreach (var document in suspendedDocuments) document.SetEnabled(true);
                suspendedDocuments.Clear();
                // During a scene load, suspended behaviours stay off; the null check skips any
                // that Unity has already destroyed.
                if (!isLoading)
                    foreach (var behaviour in suspendedBehaviours)
                        if (behaviour != null)
                            behaviour.enabled = true;

                suspendedBehaviours.Clear();
            }

            // Cleared after the restore step so that the next show cycle starts able to load a
            // scene.
            isLoading = false;
        }

        public void MakeGameOver()
        {
            ShowGameOver(null, false);
        }

        public void MakeGameOverForShip(string reason)
        {
            ShowGameOver(reason, true);
        }

        public void MakeGameOverWithRadio(SoundId radioMessage)
        {
            ShowGameOver(null, true, radioMessage);
        }

        private void ShowGameOver(string reason, bool showRadio, SoundId? radioMessage = null)
        {
            // Ignoring a second call while shown keeps previousTimeScale from being overwritten
            // with 0, which would leave time frozen after OnDisable.
            if (!isActiveAndEnabled || isShowing) return;

            OnDefeat?.Invoke();
            MusicSystem.EndCombatMusic();
            isShowing = true;
            // The old scale is saved before zeroing; if it was 1, OnDisable sets it back to 1.
            previousTimeScale = Time.timeScale;
            Time.timeScale = 0;
            SuspendGameplay();
            // Resets to the default cursor, unlocked and visible, so the buttons can be clicked.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            defeatReason.text = reason;
            // A null or empty reason, as passed by MakeGameOver and MakeGameOverWithRadio, hides
            // the label entirely.
            defeatReason.style.display = string.IsNullOrEmpty(reason) ? DisplayStyle.None : DisplayStyle.Flex;
            screen.RemoveFromClassList(HiddenClass);
            if (showRadio)
            {
                screen.AddToClassList(RadioClass);
                RadioSubtitles.SetGameOverHost(radioSubtitleSlot);
            }

            // Only MakeGameOverWithRadio supplies a message, so the other two entry points play no
            // radio sound.
            if (radioMessage.HasValue) MusicSystem.PlaySfx(radioMessage.Value, true);
            // Gives the restart button keyboard focus as soon as the screen appears.
            restartButton.Focus();
        }

        private void SuspendGameplay()
        {
            Suspend<PlayerInput>();
            Suspend<AudioSettingsMenu>();
            Suspend<PlayerFacing>();
            Suspend<PlayerCrosshair>();
            Suspend<LighthouseMinigame>();

            var ownDocument = GetComponent<UIDocument>();
            foreach (var document in FindObjectsByType<UIDocument>(FindObjectsSortMode.None))
            {
                var root = document.rootVisualElement;
                // Skips this object's own document, documents without a root, and roots already
                // disabled, so those stay as they were after the restore.
                if (document == ownDocument || root == null || !root.enabledSelf) continue;

                suspendedDocuments.Add(root);
                root.SetEnabled(false);
            }
        }

        private void Suspend<T>() where T : Behaviour
        {
            foreach (var behaviour in FindObjectsByType<T>(FindObjectsSortMode.None))
            {
                // Only components active and enabled at defeat time are recorded, so ones that
                // were already off are not switched on at restore.
                if (!behaviour.isActiveAndEnabled) continue;

                suspendedBehaviours.Add(behaviour);
                behaviour.enabled = false;
            }
        }

        private void PlayHover(PointerEnterEvent evt)
        {
            // Hover sounds stop once a scene load has started.
            if (isShowing && !isLoading) MusicSystem.PlaySfx(SoundId.UiHover, false);
        }

        private void Restart()
        {
            LoadScene("GameScene");
        }

        private void ReturnToMainMenu()
        {
            LoadScene("MainMenu");
        }

        private void LoadScene(string sceneName)
        {
            // A second click during a load is ignored, and the buttons are also disabled so they
            // show that no further input is accepted.
            if (isLoading) return;

            isLoading = true;
            restartButton.SetEnabled(false);
            mainMenuButton.SetEnabled(false);
            MusicSystem.PlaySfx(SoundId.UiClick, false);
            SceneManager.LoadSceneAsync(sceneName);
        }
    }
}
