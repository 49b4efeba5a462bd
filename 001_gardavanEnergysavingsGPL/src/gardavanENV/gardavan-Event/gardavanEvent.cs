/*
 * Publishes four notifications (suspend, resume from suspend, display change and the end of a move
 * or resize) that any holder of an instance can raise through its matching On method. Each On
 * method wraps the given value in a gardavanEventArgs and passes this instance as sender, so
 * handlers read the value through Message.
 */
using System;

namespace ixreVik
{
    public class gardavanEvent
    {
        public event EventHandler<gardavanEventArgs> Suspend;
        public event EventHandler<gardavanEventArgs> ResumeSuspend;
        public event EventHandler<gardavanEventArgs> DisplayChange;
        public event EventHandler<gardavanEventArgs> ExitSizeMove;
        

        public void OnSuspend(object val)
        {
            // The delegate is copied to a local first so that a handler unsubscribing on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            EventHandler<gardavanEventArgs> eventHandler = Suspend;
            if (eventHandler != null)
            {
                // Handlers run synchronously on the caller's thread in subscription order; an
                // exception from one skips the rest and reaches the caller.
                eventHandler(this, new gardavanEventArgs(val));
            }
        }
        public void OnResumeSuspend(object val)
        {
            EventHandler<gardavanEventArgs> eventHandler = ResumeSuspend;
            if (eventHandler != null)
            {
                eventHandler(this, new gardavanEventArgs(val));
            }
        }
        public void OnDisplayChange(object val)
        {
            EventHandler<gardavanEventArgs> eventHandler = DisplayChange;
            if (eventHandler != null)
            {
                eventHandler(this, new gardavanEventArgs(val));
            }
        }
        public void OnExitSizeMove(object val)
        {
            EventHandler<gardavanEventArgs> eventHandler = ExitSizeMove;
            if (eventHandler != null)
            {
                eventHandler(this, new gardavanEventArgs(val));
            }
        }

    }
}
