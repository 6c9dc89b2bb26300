// Stand-in for TheBackend's SendQueue: its state only, as the game sends no request through the queue.
using System;

namespace BackEnd
{
    public static class SendQueue
    {
        public static bool IsInitialize { get; private set; }
        public static bool IsPaused { get; private set; }

        public static void StartSendQueue(bool isThreadSafe, Action<Exception> exceptionEvent)
        {
            IsInitialize = true;
            IsPaused = false;
        }

        // Runs the callbacks of finished requests; none are queued
        public static void Poll() { }

        public static void PauseSendQueue() => IsPaused = true;
        public static void ResumeSendQueue() => IsPaused = false;
        public static void StopSendQueue() => IsInitialize = false;
    }
}
