/*
 * A process-wide singleton holding the audio controller, the native platform and a few session
 * flags. Instance is created lazily with double-checked locking. Creating it runs the field
 * initializers, so the AudioController constructor, which finds or creates the AudioPlayer object,
 * runs on first access. Init calls Platform.Init only while the static initialized flag is still
 * false.
 */
using System;
using BrassInternals;

namespace BrassInternals
{
    public class World
    {
        /// <summary>
        /// volatile, so a thread that sees a non-null reference also sees the finished
        /// construction.
        /// </summary>
        private static volatile World _instance;
        private static object _lock = new Object();

        private static bool initialized;

        private World() { }

        public static World Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new World();
                    }
                }
                return _instance;
            }
        }

        public void Init()
        {
            if (!initialized)
            {
                Platform.Init();
                initialized = true;
            }
        }

        public BrassUnity.AudioController AudioController
        {
            get { return audioController; }
            protected set { audioController = value; }
        }

        public BrassUnity.INativePlatform NativePlatform
        {
            get { return nativePlatform; }
            protected set { nativePlatform = value; }
        }

        public bool SplashSeen
        {
            get { return splashSeen; }
            set { splashSeen = value; }
        }

        public bool BetaSeen
        {
            get { return betaSeen; }
            set { betaSeen = value; }
        }

        public bool FinishedGameAndBackInMenu
        {
            get { return finishedGameAndBackInMenu; }
            set { finishedGameAndBackInMenu = value; }
        }

        private BrassUnity.AudioController audioController = new BrassUnity.AudioController();
        private BrassUnity.INativePlatform nativePlatform = BrassUnity.NativePlatformFactory.CreateNativePlatform();

        /// <summary>
        /// Plain in-memory flags that start false in each new process.
        /// </summary>
        private bool splashSeen = false;
        private bool betaSeen = false;

        private bool finishedGameAndBackInMenu = false;
    }

}
