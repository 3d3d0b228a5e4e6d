/*
 * Runs delegates on the thread that owns a WinForms control. When the caller is on another thread,
 * the call is marshalled through the control; otherwise the delegate runs directly. The
 * BeginInvoke pair queue the call and return at once when marshalling, while the Invoke pair block
 * until the UI thread has run it. The X variants always marshal, even from the owning thread.
 */
using System;
using System.Windows.Forms;
using SSH.Eula.TmsClient.HiLevel;


namespace TallaNix
{
    public static class ControlFns
    {
        /// <summary>
        /// On the owning thread the delegate runs synchronously through DynamicInvoke, so the
        /// caller does not return before it finishes despite the name.
        /// </summary>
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
                // A null params array, as from an explicit null argument, is replaced by an empty
                // one so a parameterless delegate can still be called.
                if (pParams != null)
                    pAction.DynamicInvoke(pParams);
                else
                    pAction.DynamicInvoke(new object[] { });
            }
        }

        public static void BeginInvoke <TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            if (dispatcher.InvokeRequired)
                dispatcher.BeginInvoke(action, new object[] { payload });
            else
                action(payload);
        }

        /// <summary>
        /// Posts unconditionally, so on the UI thread the action runs later from the message loop
        /// rather than inside this call.
        /// </summary>
        public static void BeginInvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            dispatcher.BeginInvoke(action, new object[] { payload });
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
                    pAction.DynamicInvoke(new object[] { });
            }
        }

        public static void Invoke <TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            if (dispatcher.InvokeRequired)
                dispatcher.Invoke(action, new object[] { payload });
            else
                action(payload);
        }

        /// <summary>
        /// Marshals even from the owning thread; there Control.Invoke runs the delegate at once on
        /// the same thread.
        /// </summary>
        public static void InvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
        {
            dispatcher.Invoke(action, new object[] { payload });
        }
    }
}
