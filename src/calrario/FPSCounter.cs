using Android.Content;

using velleza;
using Velleza;

namespace calrario
{
    static public class FPSCounter
    {
        const int MaxSamples = 80; //which is larger than 60 FPS
        static int[] Ticklist = new int[MaxSamples];
        static int TickCount = 0;
        static int TickIndex = 0;
        static int TickSum = 0;
        static long FPSTimer = 0L;
        static bool IsActive = true;
        static int FPS = 0;
        static Scene2D LastScene = null;

        public static void Init(params string[] sceneNames)
        {
            GameActivity.PauseEvent += OnPause;
            GameActivity.ResumeEvent += OnResume;
            for (var i = 0; i < sceneNames.Length; i++)
            {
                string name = sceneNames[i];
                int fps = GetStorageFPS(name);
                if (fps != 0)
                {
                    Analytics.Singleton.TrackFPS(name, fps);
                }
                Storage.Delete(FPSStorageKey + name);
            }
        }

        const string FPSStorageKey = "__fpscount__";

        static int GetStorageFPS(string sceneName)
        {
            return Storage.Load<int>(FPSStorageKey + sceneName, 0);
        }

        static void SaveStorageFPS(string sceneName, int fps)
        {
            Storage.Save(FPSStorageKey + sceneName, fps);
        }

        static void ResetTick()
        {
            Ticklist = new int[MaxSamples];
            TickCount = 0;
            TickIndex = 0;
            TickSum = 0;
        }

        static int CalcAverageTick(int newtick)
        {
            TickSum -= Ticklist[TickIndex];
            TickSum += newtick;
            Ticklist[TickIndex] = newtick;
            TickIndex = (TickIndex + 1) % MaxSamples;
            TickCount = System.Math.Min(TickCount + 1, MaxSamples);
            return TickSum / TickCount;
        }

        static int CalcAverageTick()
        {
            return TickSum / TickCount;
        }

        public static void Update()
        {
            if (!IsActive)
                return;

            if (Scene2D.currentScene == null)
                return;

            if (LastScene != Scene2D.currentScene)
            {
                if (LastScene != null && TickCount > 0)
                {//just save ticks for valid scenes (not for a just opened scene)
                    SaveStorageFPS(LastScene.GetType().Name, CalcAverageTick());
                }
                ResetTick();
                LastScene = Scene2D.currentScene;
            }

            long now = Platform.GetActualTimer();

            if (now - FPSTimer > 1000L)
            {
                CalcAverageTick(FPS);
                FPS = 0;
                FPSTimer = now;
                return;
            }
            FPS++;
            return;
        }

        private static void OnPause()
        {
            IsActive = false;
        }

        private static void OnResume()
        {
            IsActive = true;
        }
    }
}
