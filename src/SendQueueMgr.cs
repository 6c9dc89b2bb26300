/*
 * Runs the BackEnd send queue for the app's lifetime: Awake starts it once, Update polls it every
 * frame once it is initialized, and app pause, resume and quit pause, resume and stop it.
 */
using UnityEngine;
using BackEnd;
using System;

public class SendQueueMgr : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this);

        // Skips the start when the queue is already initialized, so a second Awake does not
        // restart it.
        if (BackEnd.SendQueue.IsInitialize == false)
        {
            BackEnd.SendQueue.StartSendQueue(true, ExceptionEvent);
        }
    }

    void Update()
    {
        if (BackEnd.SendQueue.IsInitialize)
        {
            SendQueue.Poll();
        }
    }

    private void ExceptionEvent(Exception e)
    {
        Debug.Log(e.ToString());
    }

    void OnApplicationPause(bool isPause)
    {
        if (!isPause)
        {
            SendQueue.ResumeSendQueue();
            return;
        }
        SendQueue.PauseSendQueue();
    }

    void OnApplicationQuit()
    {
        SendQueue.StopSendQueue();
    }
}
