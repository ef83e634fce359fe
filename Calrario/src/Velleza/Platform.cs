/*
 * Drives the game loop clock. Tick measures wall time minus the total time spent paused and keeps
 * a fixed-step clock that advances in steps of 16.6667 ms. It calls game.Update and then, if
 * asked, game.Render. Pause and Resume record wall times so each paused span is left out of later
 * ticks. A counter of lagging ticks chooses between a single update and a loop of updates that
 * runs until the fixed clock reaches real time.
 */
using System;

namespace Velleza
{
    public static class Platform
    {
        private static long _startTime = DateTime.Now.Ticks;
        private static double _previousTime;
        private static int _currentTime;
        public static long ResumedAt { get; internal set; } = 0;
        private static double _currentTicks;
        private static int _missedFrameCount;
        private static float _deltaTime;
        private static double _realTime;
        private static double _fixedTime;
        
        // 60 fps
        private const double TICKS_PER_FRAME = 16.6667;

        // If a frame is taking more than 2 frames to render, undo the fixed delta timestep
        private const double MAX_TICKS_PER_FRAME = 33.3334;

        // Pause treshold
        private const double PAUSE_TRESHOLD = 500.001;

        private static long PauseTime;
        private static long PauseDeltaTime;

        public static float DeltaTime
        {
            get => _deltaTime;
        }

        public static float GameTime
        {
            get => _currentTime;
        }

        public static int GetTimer()
        {
            return _currentTime;
        }

        public static long RealTime
        {
            get => (DateTime.Now.Ticks - _startTime) / TimeSpan.TicksPerMillisecond;
        }

        public static long GetActualTimer()
        {
            return RealTime;
        }

        public static bool Paused { get; internal set; }
        public static int ClientType { get => 1; }
        
        public static void Pause()
        {
            Paused = true;
            PauseTime = RealTime;
        }
        
        public static void Resume()
        {
            ResumedAt = RealTime;
            // Adds up every pause. For example, pausing at 10000 ms and resuming at 12500 ms adds
            // 2500 ms.
            PauseDeltaTime += RealTime - PauseTime;
            Paused = false;
        }
        
        internal static void Tick(Game game, bool render = true)
        {
            float t = (DateTime.Now.Ticks - _startTime) / (float)TimeSpan.TicksPerMillisecond - PauseDeltaTime;
            // Delta is zero on the very first tick and on every tick while paused.
            double delta = Paused ? 0 : _previousTime == 0 ? 0 : t - _previousTime;
            // Held while paused, as t drops by the pause on resume.
            if (!Paused)
                _previousTime = t;
            _realTime += delta;

            if (!Paused)
                _fixedTime = delta < TICKS_PER_FRAME ? _realTime : _fixedTime + TICKS_PER_FRAME;

            // Frame is historyically stalled, we need to catch up with fix-deltas
            if (_realTime - _fixedTime >= MAX_TICKS_PER_FRAME)
                _missedFrameCount++;

            if (_missedFrameCount > 16)
            {
                while (_fixedTime < _realTime)
                {
                    _currentTime = (int)_fixedTime;
                    _deltaTime = (float)TICKS_PER_FRAME;
                    _fixedTime += TICKS_PER_FRAME;
                    game.Update();
                }

                _missedFrameCount = 0;
            }
            else
            {
                if (_missedFrameCount > 0)
                    _missedFrameCount--;
                // DeltaTime is always the nominal step, never the measured delta, so every update
                // sees 16.6667 ms.
                _currentTime = (int)_fixedTime;
                _deltaTime = (float)TICKS_PER_FRAME;
                game.Update();
            }

            if (render)
            {
                game.Render();
            }
        }
    }
}
