/*
 * Checks MessageQuateRel's result, its closing, its progress-bar mode and its localized text. The
 * constructor blocks while the form is shown, so WhenShown starts a WinForms timer before
 * construction. The timer ticks inside the form's message loop and acts on the visible form there.
 * Find searches the control tree for the button or picture box to click.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QuateRel;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace QuateRel.Tests
{
    /// <summary>
    /// MessageQuateRel shows itself from its constructor; a timer started before it acts on the
    /// open form from within its message loop.
    /// </summary>
    public class MessageQuateRelTests
    {
        /// <summary>
        /// The timer polls every 100 ms for a visible MessageQuateRel. It stops before acting, so
        /// the action runs only once, even if a later tick would still find the form.
        /// </summary>
        private static void WhenShown(Action<Form> act)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<MessageQuateRel>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Depth-first search: each child is tested, then its descendants. The first control that
        /// matches is returned, or null if none does.
        /// </summary>
        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            return parent.Controls.Cast<Control>()
                .SelectMany(c => new[] { c as T }.Concat(new[] { Find(c, match) }))
                .FirstOrDefault(c => c != null && match(c));
        }

        [Fact]
        public void AQuestionAnsweredYesGivesYes()
        {
            WhenShown(form => Find<Button>(form, b => b.Text == Resources.Strings.ButtonYes).PerformClick());

            MessageQuateRel msg = new MessageQuateRel(MessageButtons.YesNo, string.Empty, MessageText.EraseCard);

            Assert.Equal(DialogResult.Yes, msg.Result);
        }

        [Fact]
        public void ClosingThroughTheCloseImageLeavesNoResult()
        {
            // OnClick is protected, so it is invoked through reflection on the first PictureBox
            // found.
            WhenShown(form => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Find<PictureBox>(form, p => true), new object[] { EventArgs.Empty }));

            MessageQuateRel msg = new MessageQuateRel(MessageButtons.YesNo, string.Empty, MessageText.EraseCard);

            Assert.Equal(DialogResult.None, msg.Result);
            Assert.False(msg.Visible);
        }

        [Fact]
        public void AProgressBarReturnsAtOnceShowingItsAction()
        {
            // In ProgressBar mode the constructor returns at once, so no timer is needed. The form
            // is closed at the end so it is not left open.
            MessageQuateRel msg = new MessageQuateRel(MessageButtons.Nothing, "Sending voices", MessageText.ProgressBar);

            Assert.True(msg.Visible);
            Assert.Equal("Sending voices", msg.label.Text);
            Assert.Equal(0, msg.pgBarMB.Value);
            msg.Close();
        }

        [Theory]
        [InlineData("", "The file is empty.")]
        [InlineData("pt-BR", "O arquivo está vazio.")]
        public void TheTextComesFromStringsInTheCurrentCulture(string culture, string text)
        {
            // The culture is restored in the finally block so later tests keep theirs. An empty
            // name selects the invariant culture.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            string shown = null;
            WhenShown(form =>
            {
                shown = ((MessageQuateRel)form).label.Text;
                // Closing the form ends the constructor's message loop, which lets the constructor
                // return.
                form.Close();
            });

            try
            {
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.EmptyFile);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }

            Assert.Equal(text, shown);
        }
    }
}
