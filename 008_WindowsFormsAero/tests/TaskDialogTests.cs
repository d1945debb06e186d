/*
 * xUnit tests that drive TaskDialog through simulated clicks, its events and its callback timer.
 * They check the order in which events fire, what Show returns, and that calls made while the
 * dialog is not showing do nothing. Clicks are simulated from inside Created or Tick handlers, the
 * only time the dialog counts as showing. The progress-bar test reads the bar back through the
 * StubGetProgressBar import.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WindowsFormsAero.TaskDialog;
using Xunit;

namespace WindowsFormsAeroTests
{
    public class TaskDialogTests
    {
        /// <summary>
        /// Button 1002 and radio 2001 are what Show returns when nothing is clicked; the IDs the
        /// tests use come from this dialog.
        /// </summary>
        private static TaskDialog NewDialog()
        {
            return new TaskDialog
            {
                Title = "Tests",
                Instruction = "Choose",
                CustomButtons = new[] { new CustomButton(1001, "First"), new CustomButton(1002, "Second") },
                DefaultButton = 1002,
                RadioButtons = new[] { new CustomButton(2001, "A"), new CustomButton(2002, "B") },
                EnabledRadioButton = 2001,
                VerificationText = "Check"
            };
        }

        [Fact]
        public void ShowRaisesTheEventsInOrderAndReturnsTheSimulatedChoice()
        {
            var dialog = NewDialog();
            var events = new List<string>();
            // Recorded inside Created, to prove the dialog already counts as showing when Created
            // runs.
            var showingInCreated = false;
            dialog.Constructed += (s, e) => events.Add("Constructed");
            dialog.Created += (s, e) =>
            {
                events.Add("Created");
                showingInCreated = dialog.IsShowing;
                // These simulated clicks run synchronously inside Created, so their events land
                // between Created and Destroyed in call order. The button click is the one that
                // ends the dialog.
                dialog.SimulateRadioButtonClick(2002);
                dialog.SimulateVerificationClick(true, false);
                dialog.SimulateButtonClick(1001);
            };
            dialog.RadioButtonClick += (s, e) => events.Add("Radio " + e.ButtonID);
            dialog.VerificationClick += (s, e) => events.Add("Verification " + e.IsChecked);
            dialog.ButtonClick += (s, e) => events.Add("Button " + e.ButtonID);
            dialog.Destroyed += (s, e) => events.Add("Destroyed");

            var result = dialog.Show();

            Assert.Equal(new[] { "Constructed", "Created", "Radio 2002", "Verification True", "Button 1001", "Destroyed" }, events);
            Assert.True(showingInCreated);
            Assert.False(dialog.IsShowing);
            Assert.Equal(1001, result.ButtonID);
            Assert.Equal(2002, result.RadioID);
            Assert.True(result.IsVerificationChecked);
            // Only a custom button was clicked, so no common button is reported.
            Assert.Equal(CommonButtonResult.None, result.CommonButton);
        }

        [Fact]
        public void WithoutClickTheDialogClosesWithTheDefaultsAndTheGivenCheckState()
        {
            var dialog = NewDialog();
            // The verification state set before Show is the initial state, and comes back
            // unchanged when nothing is clicked.
            dialog.IsVerificationChecked = true;
            var result = dialog.Show();
            Assert.Equal(1002, result.ButtonID);
            Assert.Equal(2001, result.RadioID);
            Assert.True(result.IsVerificationChecked);

            // The same dialog is shown a second time. With NoDefaultRadioButton no radio starts
            // selected, so RadioID is 0 even though EnabledRadioButton is still 2001.
            dialog.NoDefaultRadioButton = true;
            Assert.Equal(0, dialog.Show().RadioID);
        }

        [Fact]
        public void PreventedOrDisabledClicksDoNotCloseTheDialog()
        {
            var dialog = NewDialog();
            var clicks = 0;
            // PreventClosing keeps the dialog open after the click, so it later closes with its
            // default 1002. The counter shows the handler ran exactly once.
            dialog.ButtonClick += (s, e) => { clicks++; e.PreventClosing = true; };
            dialog.Created += (s, e) => dialog.SimulateButtonClick(1001);
            Assert.Equal(1002, dialog.Show().ButtonID);
            Assert.Equal(1, clicks);

            var disabled = NewDialog();
            disabled.Created += (s, e) =>
            {
                // Disabled controls ignore simulated clicks, so both the radio and the button
                // result stay at their defaults, 2001 and 1002.
                disabled.EnableButton(1001, false);
                disabled.EnableRadioButton(2002, false);
                disabled.SimulateRadioButtonClick(2002);
                disabled.SimulateButtonClick(1001);
            };
            var result = disabled.Show();
            Assert.Equal(1002, result.ButtonID);
            Assert.Equal(2001, result.RadioID);
        }

        [Fact]
        public void NavigateHandsTheDialogToTheNextPage()
        {
            var first = new TaskDialog { Instruction = "One", CommonButtons = CommonButton.OK };
            var second = new TaskDialog { Instruction = "Two", CommonButtons = CommonButton.Yes | CommonButton.No };
            var firstShowingAfterNavigate = true;
            first.Created += (s, e) =>
            {
                // After Navigate, first no longer counts as showing, so its simulated OK click is
                // ignored. The second page closes without a click and reports Yes.
                first.Navigate(second);
                firstShowingAfterNavigate = first.IsShowing;
                first.SimulateButtonClick((int)CommonButtonResult.OK);
            };
            var navigated = false;
            second.Navigating += (s, e) => navigated = second.IsShowing;
            // The new page gets Navigating, not Created. Since a handler's exception reaches the
            // caller of Show, this throw would fail the test if Created were sent.
            second.Created += (s, e) => throw new InvalidOperationException("Created is sent once per dialog");

            var result = first.Show();

            Assert.True(navigated);
            Assert.False(firstShowingAfterNavigate);
            Assert.False(second.IsShowing);
            Assert.Equal(CommonButtonResult.Yes, result.CommonButton);
        }

        [Fact]
        public void TimerTicksUntilAHandlerClicks()
        {
            // Each Tick reports the milliseconds since the dialog was created or since a handler
            // last set ResetCount. Ticks come 200 ms apart, so the first reads 200 and resets the
            // count. The second reads 200 again and does not reset, the third reads 400, and then
            // Cancel closes the dialog.
            var dialog = new TaskDialog { CommonButtons = CommonButton.OK | CommonButton.Cancel, EnableCallbackTimer = true };
            var ticks = new List<long>();
            dialog.Tick += (s, e) =>
            {
                ticks.Add(e.Ticks);
                e.ResetCount = ticks.Count == 1;
                if (ticks.Count == 3) dialog.SimulateButtonClick((int)CommonButtonResult.Cancel);
            };
            Assert.Equal(CommonButtonResult.Cancel, dialog.Show().CommonButton);
            Assert.Equal(new long[] { 200, 200, 400 }, ticks);
        }

        [DllImport("comctl32")]
        private static extern void StubGetProgressBar([Out] int[] bar);

        [Fact]
        public void TheBarFollowsWhatTickHandlersSet()
        {
            // Each tick reads the bar before setting the position to count × 20. At the third tick
            // the range goes to 200 and the state to Paused, so the fourth reading is 0,200,60,3.
            // The second number follows ProgressBarMaxRange, the third the position, and the
            // fourth the state.
            var dialog = new TaskDialog { ShowProgressBar = true, ProgressBarMaxRange = 100, EnableCallbackTimer = true };
            var bar = new int[4];
            var seen = new List<string>();
            dialog.Tick += (s, e) =>
            {
                StubGetProgressBar(bar);
                seen.Add(string.Join(",", bar));
                dialog.ProgressBarPosition = seen.Count * 20;
                if (seen.Count == 3) { dialog.ProgressBarMaxRange = 200; dialog.ProgressBarState = ProgressBarState.Paused; }
            };
            dialog.Show();
            Assert.Equal(new[] { "0,100,0,0", "0,100,20,0", "0,100,40,0", "0,200,60,3", "0,200,80,3" }, seen);
        }

        [Fact]
        public void StaticShowReturnsTheCommonButton()
        {
            // A dialog with no buttons given returns OK.
            Assert.Equal(CommonButtonResult.OK, TaskDialog.Show("Instruction", "Title", "Content"));
        }

        [Fact]
        public void AnExceptionInAHandlerEndsTheDialogAndReachesTheCaller()
        {
            var dialog = NewDialog();
            var destroyed = false;
            // The exception thrown in Created ends the dialog. Destroyed still fires, and Show
            // rethrows the same exception to its caller.
            dialog.Created += (s, e) => throw new InvalidOperationException("handler");
            dialog.Destroyed += (s, e) => destroyed = true;
            Assert.Equal("handler", Assert.Throws<InvalidOperationException>(() => dialog.Show()).Message);
            Assert.True(destroyed);
            Assert.False(dialog.IsShowing);
        }

        [Fact]
        public void CallsWhileNotShowingAreIgnored()
        {
            var dialog = NewDialog();
            // These three calls come before Show, so all are dropped. The button stays enabled,
            // and the later click inside Created closes the dialog with 1001.
            dialog.EnableButton(1001, false);
            dialog.SimulateButtonClick(1001);
            dialog.Navigate(NewDialog());
            dialog.Created += (s, e) => dialog.SimulateButtonClick(1001);
            Assert.Equal(1001, dialog.Show().ButtonID);
        }
    }
}
