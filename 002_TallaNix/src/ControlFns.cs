/*
 * Helpers that run a delegate on a control's UI thread. When InvokeRequired is true, the non-X
 * helpers marshal through BeginInvoke or Invoke; otherwise they run the delegate directly on the
 * calling thread. The X helpers always marshal, even when the caller is already on the UI thread.
 */
using System;
using System.Windows.Forms;

namespace TallaNix
{
    public static class ControlFns
    {
        public static void BeginInvoke(Control pDispatcher, Delegate pAction, params object[] pParams)
        {
            if (pDispatcher.InvokeRequired)
            {
                if (pParams != null)
                    pDispatcher.BeginInvoke(pAction, pParams);
                else
                    pDispatcher.BeginInvoke(pAction);
            }
            else
            {
                // Already on the UI thread, "BeginInvoke" runs the action synchronously instead of
                // queueing it. A null parameter array becomes an empty one.
                if (pParams != null)
                    pAction.DynamicInvoke(pParams);
                else
                    pAction.DynamicInvoke(new object[0]);
            }
        }
        public static void BeginInvoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            if (dispatcher.InvokeRequired)
                dispatcher.BeginInvoke(action, payload);
            else
                action(payload);
        }
        public static void BeginInvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            // Always queues the action, even on the UI thread, so it runs after the current
            // message is handled.
            dispatcher.BeginInvoke(action, payload);
        }
        public static void Invoke(Control pDispatcher, Delegate pAction, params object[] pParams)
        {
            if (pDispatcher.InvokeRequired)
            {
                if (pParams != null)
                    pDispatcher.Invoke(pAction, pParams);
                else
                    pDispatcher.Invoke(pAction);
            }
            else
            {
                if (pParams != null)
                    pAction.DynamicInvoke(pParams);
                else
                    pAction.DynamicInvoke(new object[0]);
            }
        }
        public static void Invoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            if (dispatcher.InvokeRequired)
                dispatcher.Invoke(action, payload);
            else
                action(payload);
        }
        public static void InvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            // Always goes through Control.Invoke and blocks until the UI thread has run the
            // action.
            dispatcher.Invoke(action, payload);
        }
    }
}
