/*
 * Drives the account-info and login dialogs through their real Windows Forms UI. Each test queues
 * steps in a Script, each step a predicate that picks an open form plus an action on it, and then
 * runs the blocking dialog call. A WinForms timer on the same thread keeps firing inside the modal
 * loop, matches the head step against Application.OpenForms and posts its action with BeginInvoke.
 * Message boxes are recognised through Mono's internal form type name and text field, so these
 * tests depend on Mono's WinForms. After the dialog returns, each test checks the result and what
 * AccountInfo saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace AccountInfoLibrary.Tests
{
    /// <summary>
    /// Forms need a single-threaded apartment, and the timer's ticks arrive on this thread only
    /// while a modal loop pumps messages.
    /// </summary>
    [Apartment(ApartmentState.STA)]
    public class DialogTests : RegistryTest
    {
        /// <summary>
        /// Plays steps against the open forms while a dialog runs on this thread;
        /// each step waits for the form it names and is posted to that form's thread,
        /// so that a step may open a modal box. When time runs out, closes the newest
        /// form a tick until none is left.
        /// </summary>
        class Script
        {
            /// <summary>
            /// Only the head step is tried on each tick, so a later step never runs before an
            /// earlier step's form has appeared.
            /// </summary>
            readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();

            public Script On(Func<Form, bool> which, Action<Form> act)
            {
                steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(which, act));
                // Returning this lets steps chain fluently.
                return this;
            }

            public void Run(Action dialog)
            {
                Exception failure = null;
                // The cap is wall-clock time. Past it the timer stops driving steps and closes
                // forms so a stuck dialog cannot hang the run, and any leftover steps then fail
                // the test.
                DateTime deadline = DateTime.Now.AddSeconds(20);
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        List<Form> open = Application.OpenForms.Cast<Form>().ToList();
                        if (DateTime.Now > deadline)
                        {
                            // Application.OpenForms lists forms in opening order, so the newest
                            // form closes first, one per tick. That way a message box ends before
                            // the dialog beneath it.
                            Form last = open.LastOrDefault();
                            if (last != null) { last.BeginInvoke((Action)last.Close); }
                            return;
                        }
                        // With no steps left, the timer idles until the dialog returns.
                        if (steps.Count == 0) { return; }
                        KeyValuePair<Func<Form, bool>, Action<Form>> step = steps.Peek();
                        Form form = open.FirstOrDefault(step.Key);
                        // If the form isn't open yet, the step waits for a later tick.
                        if (form == null) { return; }
                        // The step is dequeued before its action runs. Otherwise ticks firing
                        // inside a message box that the action opens would match and run the same
                        // step again.
                        steps.Dequeue();
                        // The action runs after the tick returns. The first exception is kept
                        // instead of escaping into the message loop, and it is asserted once the
                        // dialog is over.
                        form.BeginInvoke((Action)(() =>
                        {
                            try { step.Value(form); }
                            catch (Exception ex) { failure = failure ?? ex; }
                        }));
                    };
                    timer.Start();
                    // This call blocks until the dialog closes; the timer ticks come from its
                    // modal message loop.
                    dialog();
                }
                Assert.That(failure, Is.Null);
                // A step still queued means its form never appeared before the dialog ended.
                Assert.That(steps, Is.Empty, "steps left undone");
            }
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // The search includes nested controls, and Single throws unless exactly one control
            // has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Click(Form form, string name)
        {
            // PerformClick raises Click as a user click would, so a button's DialogResult also
            // reaches its form.
            Find<Button>(form, name).PerformClick();
        }

        // Mono's message box keeps its text in the field msgbox_text.
        static bool IsMessage(Form form, string text)
        {
            // The field lookup gives null on any non-message form, so the predicate simply returns
            // false for those forms.
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return message != null && ((string)message.GetValue(form)).Contains(text);
        }

        [Test]
        public void AccountInfoDialogOkSavesWhatWasTyped()
        {
            bool result = false;
            new Script().On(f => f is AccountInfoForm, f =>
            {
                Find<TextBox>(f, "textBoxAccountID").Text = Id.ToString();
                Find<TextBox>(f, "textBoxUserName").Text = "bob";
                Find<TextBox>(f, "textBoxPassword").Text = "hunter2";
                // OK parses the ID, saves all three fields and closes, so PromptForInfo returns
                // true.
                Click(f, "buttonOK");
            }).Run(() => result = AccountInfo.PromptForInfo(null));
            Assert.That(result, Is.True);
            Assert.That(AccountInfo.AccountID, Is.EqualTo(Id));
            Assert.That(AccountInfo.UserName, Is.EqualTo("bob"));
            Assert.That(AccountInfo.Password, Is.EqualTo("hunter2"));
        }

        [Test]
        public void AccountInfoDialogOpensWithSavedValuesAndCancelSavesNothing()
        {
            SaveCompleteInfo();
            bool result = true;
            new Script().On(f => f is AccountInfoForm, f =>
            {
                // The dialog must open showing the saved values.
                Assert.That(Find<TextBox>(f, "textBoxAccountID").Text, Is.EqualTo(Id.ToString()));
                Assert.That(Find<TextBox>(f, "textBoxUserName").Text, Is.EqualTo("alice"));
                Assert.That(Find<TextBox>(f, "textBoxPassword").Text, Is.EqualTo("secret"));
                // Editing a field and then cancelling must leave the saved user name untouched and
                // make PromptForInfo return false.
                Find<TextBox>(f, "textBoxUserName").Text = "mallory";
                Click(f, "buttonCancel");
            }).Run(() => result = AccountInfo.PromptForInfo(null));
            Assert.That(result, Is.False);
            Assert.That(AccountInfo.UserName, Is.EqualTo("alice"));
        }

        [Test]
        public void AccountIDThatIsNoGuidKeepsTheDialogOpen()
        {
            new Script()
                .On(f => f is AccountInfoForm, f =>
                {
                    // A non-GUID ID makes OK show a warning box instead of closing the dialog.
                    Find<TextBox>(f, "textBoxAccountID").Text = "not a guid";
                    Click(f, "buttonOK");
                })
                .On(f => IsMessage(f, "GUID"), f => f.Close())
                .On(f => f is AccountInfoForm && f.Visible, f => Click(f, "buttonCancel"))
                .Run(() => AccountInfo.PromptForInfo());
            // Nothing is saved, because the only OK failed and the dialog was then cancelled.
            Assert.That(AccountInfo.HasAccountID, Is.False);
        }

        [Test]
        public void LoginWarnsOnEmptyFieldsAndShowsTheRefusal()
        {
            SaveCompleteInfo();
            string userName = "unset";
            bool result = true;
            new Script()
                .On(f => f is LoginWindow, f =>
                {
                    // Here the free-text user-name box is visible.
                    Assert.That(Find<TextBox>(f, "textBoxUserName").Visible, Is.True);
                    // Clicking Login before typing must bring up a message box, matched below by
                    // Mono's form type name.
                    Click(f, "buttonLogin");
                })
                .On(f => f.GetType().Name == "MessageBoxForm", f => f.Close())
                .On(f => f is LoginWindow, f =>
                {
                    Find<TextBox>(f, "textBoxUserName").Text = "bob";
                    Find<TextBox>(f, "textBoxPassword").Text = "pw";
                    // The licence service refuses these credentials, so a message containing
                    // "incorrect" follows.
                    Click(f, "buttonLogin");
                })
                .On(f => IsMessage(f, "incorrect"), f => f.Close())
                .On(f => f is LoginWindow && Find<Button>(f, "buttonLogin").Enabled, f => Click(f, "buttonCancel"))
                .Run(() => result = AccountInfo.ShowLogin(null, "Tests", out userName));
            // Cancelling after a refusal returns false and leaves the out user name null.
            Assert.That(result, Is.False);
            Assert.That(userName, Is.Null);
        }

        [Test]
        public void StaffChoiceSetsTheUserName()
        {
            // Each pair holds a user name and the business name that the combo box displays.
            List<KeyValuePair<string, string>> staff = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ann", "Ann's Shop"),
                new KeyValuePair<string, string>("ben", "Ben's Bakery"),
            };
            using (LoginWindow login = new LoginWindow("Tests", staff))
            {
                // The window is shown non-modally, so the test drives it directly without a
                // Script.
                login.Show();
                ComboBox names = Find<ComboBox>(login, "comboBoxEmailAddress");
                Assert.That(names.Items.Count, Is.EqualTo(2));
                // Given a staff list, the window hides the free-text box and offers the combo box
                // instead.
                Assert.That(Find<TextBox>(login, "textBoxUserName").Visible, Is.False);
                // Choosing an entry shows its business name and copies its user name into the
                // hidden text box.
                names.SelectedIndex = 1;
                Assert.That(names.Text, Is.EqualTo("Ben's Bakery"));
                Assert.That(Find<TextBox>(login, "textBoxUserName").Text, Is.EqualTo("ben"));
            }
        }
    }
}
