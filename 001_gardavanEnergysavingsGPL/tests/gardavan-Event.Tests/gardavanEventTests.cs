/*
 * Checks that each of gardavanEvent's four On methods raises only its matching event, with the
 * gardavanEvent itself as sender and the passed value as the message. It first calls every method
 * with no handlers attached, then attaches a recording handler per event and calls each method in
 * turn.
 */
using System;
using System.Collections.Generic;
using ixreVik;
using Xunit;

namespace ixreVik.Tests
{
    public class gardavanEventTests
    {
        [Fact]
        public void EachOnCallRaisesOnlyItsOwnEventWithSenderAndValue()
        {
            gardavanEvent gEvent = new gardavanEvent();
            Action[] calls =
            {
                () => gEvent.OnSuspend(1),
                () => gEvent.OnResumeSuspend(2),
                () => gEvent.OnDisplayChange(3),
                () => gEvent.OnExitSizeMove(4),
            };

            // with no handler attached, each call does nothing
            foreach (Action call in calls)
            {
                call();
            }

            List<string> raised = new List<string>();
            // Builds a handler tagged with the event's name that also checks the sender.
            EventHandler<gardavanEventArgs> Record(string name)
            {
                return (sender, e) =>
                {
                    Assert.Same(gEvent, sender);
                    raised.Add(name + "=" + e.Message);
                };
            }
            gEvent.Suspend += Record("Suspend");
            gEvent.ResumeSuspend += Record("ResumeSuspend");
            gEvent.DisplayChange += Record("DisplayChange");
            gEvent.ExitSizeMove += Record("ExitSizeMove");

            string[] expected = { "Suspend=1", "ResumeSuspend=2", "DisplayChange=3", "ExitSizeMove=4" };
            for (int i = 0; i < calls.Length; i++)
            {
                // Cleared before each call so the list holds only what that call raised;
                // OnDisplayChange(3) must yield exactly "DisplayChange=3".
                raised.Clear();
                calls[i]();
                Assert.Equal(new[] { expected[i] }, raised);
            }
        }
    }
}
