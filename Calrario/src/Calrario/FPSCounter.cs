/*
 * Measures frames per second for each scene and stores the average under a per-scene storage key
 * when the scene changes. Update must be called once per frame: it counts frames in one-second
 * windows and feeds each window's count into an 80-slot ring buffer whose running sum gives the
 * average. Init hooks pause and resume so counting stops while the activity is paused, and clears
 * the stored values for the scene names it is given.
 */
using Velleza;
using System;
using System.Linq;

namespace Calrario {
    public static class FPSCounter {
        const int MaxSamples = 80;
        /// <summary>
        /// Ring buffer of per-second frame counts; TickSum equals the sum of its slots and
        /// TickCount the number of filled slots, capped at MaxSamples.
        /// </summary>
        static int[] Ticklist = new int[MaxSamples];
        static int TickCount;
        static int TickIndex;
        static int TickSum;
        static long FPSTimer;
        static int FPS;
        static Scene2D LastScene;
        static bool IsActive = true;
        const string FPSStorageKey = "__fpscount__";

        public static void Init(string[] sceneNames) {
            GameActivity.PauseEvent += OnPause;
            GameActivity.ResumeEvent += OnResume;
            foreach (string sceneName in sceneNames) {
                int loadedFps = GetStorageFPS(sceneName);
                Storage.Delete(FPSStorageKey + sceneName);
            }
        }
        static int GetStorageFPS(string sceneName) {
            return Storage.Load<int>(FPSStorageKey + sceneName, 0);
        }

        static void SaveStorageFPS(string sceneName, int fps) {
            Storage.Save(FPSStorageKey + sceneName, fps);
        }

        private static void ResetTick() {
            Ticklist = new int[MaxSamples];
            TickCount = 0;
            TickIndex = 0;
            TickSum = 0;
        }

        /// <summary>
        /// Example: after samples 58, 60 and 62 the sum is 180 and the count 3, giving 60; from the
        /// 81st sample on, the slot being overwritten holds the oldest value, which is subtracted
        /// first. Integer division truncates the result.
        /// </summary>
        private static int CalcAverageTick(int newtick) {
            TickSum -= Ticklist[TickIndex];  /* subtract value falling off */
            TickSum += newtick;              /* add new value */
            Ticklist[TickIndex] = newtick;   /* save new value so it can be subtracted later */
            TickIndex = (TickIndex + 1) % MaxSamples;   /* inc buffer index */
            TickCount = Math.Min(TickCount + 1, MaxSamples);
            return TickSum / TickCount;
        }
        /// <summary>
        /// Requires TickCount &gt; 0, which Update checks before calling it.
        /// </summary>
        private static int CalcAverageTick() {
            return TickSum / TickCount;
        }


        public static void Update() {
            if (!IsActive)
                return;
            if (Scene2D.currentScene == null) {
                return;
            }
            if (LastScene != Scene2D.currentScene) {
                if (LastScene != null && TickCount > 0) {
                    SaveStorageFPS(LastScene.GetType().Name, CalcAverageTick());
                }
                ResetTick();
                LastScene = Scene2D.currentScene;
            }
            var ms = Platform.GetActualTimer();
            // Frames within a one-second window are counted; the first update after it closes
            // records the count as a sample, and that frame is not counted. The first update opens
            // the first window and records nothing.
            if (ms - FPSTimer <= 1000) {
                FPS++;
            } else {
                if (FPSTimer != 0)
                    CalcAverageTick(FPS);
                FPS = 0;
                FPSTimer = ms;
            }
        }

        private static void OnPause() {
            IsActive = false;
        }

        private static void OnResume() {
            IsActive = true;
        }
    }
}
