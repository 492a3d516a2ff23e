/*
 * Runs the tutorial menu: it marks completed lessons, cycles a carousel of slides for the current
 * lesson, and loads the next tutorial into the combat scene. Progress is stored in PlayerPrefs
 * under TutorialLevel as the integer behind the enum, and reads as 0 when never set. OnEnable
 * resets every carousel, activates the one at the current level's index, shows its first slide at
 * once and starts a coroutine that steps through the slides. Play writes the next level's
 * GameSetup to persistence and hands it to the combat scene.
 */
namespace BrisaTec.Ccg
{
    using BrisaTec.Util;

    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Logic for the in-game tutorial menu scene.
    /// </summary>
    public class TutorialMenuController : MonoBehaviour
    {
        public float CarouselSeconds;
        public List<GameObject> LessonCarousels;

        public List<GameObject> CompletionMarks;

        // internal stuff
        private Coroutine CarouselCoroutine;

        private void Start()
        {
            TutorialLevel level = GetTutorialLevel();
            // Activates the first level-many marks, capped by the list size. For example, level 2
            // with three marks activates marks 0 and 1.
            for (int i = 0; i < (int)level && i < CompletionMarks.Count; ++i)
            {
                CompletionMarks[i].SetActive(true);
            }
        }

        void OnEnable()
        {
            InitializeCarousel();
        }

        void InitializeCarousel()
        {
            // Setup default states
            foreach (var carouselRoot in LessonCarousels)
            {
                foreach (var lerpToggle in carouselRoot.GetComponentsInChildren<LerpToggle>())
                {
                    // Forces every toggle off at proportion 0, so no slide is left mid-fade from
                    // an earlier enable.
                    lerpToggle.IsOn = false;
                    lerpToggle.ConversionProportion = 0f;
                }

                carouselRoot.SetActive(false);
            }

            // Setup carousel based on world.
            TutorialLevel tutorialLevel = GetTutorialLevel();
            // No carousel starts when the level index is past the end of the list.
            if (LessonCarousels != null && LessonCarousels.Count > (int)tutorialLevel)
            {
                var carousel = LessonCarousels[(int)tutorialLevel];
                carousel.SetActive(true);

                // Stops any running carousel first, because OnEnable can run again on a later
                // enable.
                MonoBehaviourUtil.SafeStopCoroutine(this, ref CarouselCoroutine);
                if (carousel.transform.childCount > 0)
                {
                    // Snaps the first slide fully on so it appears without a fade.
                    foreach (var lerp in carousel.transform.GetChild(0).gameObject.GetComponentsInChildren<LerpToggle>())
                    {
                        lerp.IsOn = true;
                        lerp.ConversionProportion = 1f;
                    }
                    LerpToggleChildren(carousel.transform.GetChild(0).gameObject, true);
                }

                CarouselCoroutine = StartCoroutine(DoCarousel(carousel));
            }
        }

        /// <summary>
        /// Loops until stopped. Each child is activated and faded in, the previous child is faded
        /// out, and then the loop waits CarouselSeconds. After the last child it wraps to the first
        /// child again. Children are never deactivated here. With no children, the coroutine ends
        /// at once.
        /// </summary>
        IEnumerator DoCarousel(GameObject carousel)
        {
            if (carousel.transform.childCount > 0)
            {
                GameObject last = null;
                while (true)
                {
                    foreach (Transform child in carousel.transform)
                    {
                        child.gameObject.SetActive(true);
                        LerpToggleChildren(child.gameObject, true);
                        if (last != null)
                        {
                            LerpToggleChildren(last, false);
                        }
                        last = child.gameObject;
                        yield return new WaitForSeconds(CarouselSeconds);
                    }
                }
            }

        }

        void LerpToggleChildren(GameObject obj, bool isOn)
        {
            foreach (var lerp in obj.GetComponentsInChildren<LerpToggle>())
            {
                lerp.IsOn = isOn;
            }
        }

        public void OnPlayClicked()
        {
            // Loads the level after the stored one; for example, a stored 0 loads Tutorial01.
            LoadTutorial((int)GetTutorialLevel() + 1);
        }

        //////////////////////////////////////
        //
        //  STATIC FUNCTIONS
        //

        public static void SetTutorialLevel(TutorialLevel level)
        {
            PlayerPrefs.SetInt("TutorialLevel", (int)level);
        }

        public static TutorialLevel GetTutorialLevel()
        {
            // Returns 0 when the key was never saved.
            return (TutorialLevel)PlayerPrefs.GetInt("TutorialLevel");
        }


        public static string GetSceneName(int tutorialLevel)
        {
            return GetTutorialBaseName(tutorialLevel);
        }

        public static string GetTutorialBaseName(int tutorialLevel)
        {
            // Pads the level to two digits: 3 gives Tutorial03 and 12 gives Tutorial12.
            return "Tutorial" + tutorialLevel.ToString("D2");
        }


        public static void PrepareTutorial(int level)
        {
            var gameSetup = GameSetup.LoadFromResource(GetTutorialBaseName(level));
            gameSetup.SaveFunc = ClientController.StandAloneSaveAdapter;

            // Persisted under the GameSetup key in every case, before any scene change.
            gameSetup.WriteToPersistence("GameSetup");

            // The in-memory handoff happens only in play mode; outside it, only the persisted copy
            // is written.
            if (Application.isPlaying)
            {
                CombatSceneParameters.GetOrCreateInstance().GameSetup = gameSetup;
            }
        }

        public static void LoadTutorial(int level)
        {
            PrepareTutorial(level);
            // PrepareTutorial runs first so the setup is stored before the combat scene loads.
            SceneManager.LoadScene("combat");
        }

        public static AsyncOperation LoadSceneAsync()
        {
            return SceneManager.LoadSceneAsync("TutorialMenu");
        }
    }
}
