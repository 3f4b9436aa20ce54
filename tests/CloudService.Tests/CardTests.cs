/*
 * Drives the card dialogs in-process against the server fixture shared by the xUnit "server"
 * collection, logging in before every test. Submit and ThroughMenu show a form, fill its text
 * boxes by control name and press OK. A 50 ms WinForms Timer polling Application.OpenForms closes
 * any message box, because PerformClick blocks until that modal box ends. Each test checks what
 * the dialog shows (message text, labels, button state) and then the effect on the server through
 * ServerProtocol calls. The order of steps inside a test matters, since PIN counters and card
 * changes persist on the shared server.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// The card jobs through their dialogs against the stand-in: card list, initialise,
    /// personalise, change PIN / reset PIN / change PUK, and their error paths. Cards
    /// 1111000000000401-410 are this file's own (stubs/CloudServer/data.json).
    /// </summary>
    [Collection("server")]
    public class CardTests
    {
        /// <summary>
        /// Shared through the xUnit collection fixture, so logins, PIN counters and card changes
        /// persist across the tests of both classes.
        /// </summary>
        readonly StandInServer server;

        public CardTests(StandInServer server)
        {
            this.server = server;
            // xUnit builds a new instance for every test, so this login runs before each one and
            // must return 0.
            Assert.Equal(0u, server.Login("alice"));
        }

        static string Text(string key)
        {
            // Looks texts up the same way the forms do, so the expected strings follow whatever
            // culture MainForm.ci holds.
            return MainForm.texts.GetString(key, MainForm.ci);
        }

        static T Get<T>(Form form, string name) where T : Control
        {
            // Searches the whole control tree and takes the first match; an unknown name throws,
            // because Find returns an empty array.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Shows the form, types the values into the named text boxes and presses OK. Returns the
        /// text of the message box the form shows (closed here), or null when it shows none.
        /// </summary>
        internal static string Submit(Form form, params string[] nameValue)
        {
            string message = null;
            // The timer ticks on the UI thread inside the modal box's own message loop while
            // PerformClick is blocked, so it can read the box and close it.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Matched by runtime type name rather than by type.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    // Mono's message box keeps its text in this field.
                    message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    // Closing ends the modal loop so PerformClick can return; if several boxes
                    // appear one after another, message keeps only the last text.
                    box.Close();
                }
            };
            // Showing the form first makes its controls live for the text changes and the click.
            form.Show();
            // nameValue holds pairs, a TextBox name followed by its text, e.g. ("tPin", "1234").
            // Boxes not named keep their earlier text, which lets a test resubmit the same form
            // changing one field. An odd count throws at the last pair.
            for (int i = 0; i < nameValue.Length; i += 2)
                Get<TextBox>(form, nameValue[i]).Text = nameValue[i + 1];
            // Started only after the boxes are filled, right before the click that may open a box.
            timer.Start();
            Get<Button>(form, "bOk").PerformClick();
            // Stopped at once, so a message box shown later is not closed by this call.
            timer.Dispose();
            return message;
        }

        /// <summary>
        /// Opens a child dialog through the list form's menu item, with a bare tray form for the
        /// current-dialog slot, types the values into the child's text boxes and presses its OK
        /// (message boxes are closed). Returns the child.
        /// </summary>
        internal static T ThroughMenu<T>(Form list, string item, params string[] nameValue) where T : Form
        {
            T child = null;
            // mainFormDialog gets a MainForm built without running its constructor, so no main
            // window is created; the tests later read its currentDialog slot.
            MainForm.mainFormDialog = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
            // The object's constructor never ran, so its finalizer is suppressed and never runs on
            // the half-built instance.
            GC.SuppressFinalize(MainForm.mainFormDialog);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Message boxes are closed first on every tick, so the child's confirmation
                    // never blocks; only when none is open does the tick look for the child.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                        box.Close();
                    else if (child == null && (child = Application.OpenForms.OfType<T>().FirstOrDefault()) != null)
                    {
                        for (int i = 0; i < nameValue.Length; i += 2)
                            Get<TextBox>(child, nameValue[i]).Text = nameValue[i + 1];
                        // Pressed after this tick, as Mono does not tick again inside a tick.
                        child.BeginInvoke(new Action(Get<Button>(child, "bOk").PerformClick));
                    }
                };
                timer.Start();
                ((ToolStripItem)list.GetType().GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list)).PerformClick();
            }
            // Returned after the dialog has ended, so callers check IsDisposed; null if the child
            // never opened.
            return child;
        }

        /// <summary>
        /// Each call counts as a PIN try on the server, so it is only used with the PIN the test
        /// expects to be right; 0 means accepted.
        /// </summary>
        static uint Verify(string nr, string pin)
        {
            string error = null;
            return ServerProtocol.verifyPin(true, nr, MainForm.encodePin(pin), ref error);
        }

        /// <summary>
        /// Showing the menu for the selected card makes the list form set which items are
        /// Available; the names of those left are returned.
        /// </summary>
        static string[] Offered(ListBox list, SoftcardData card)
        {
            list.SelectedItem = card;
            list.ContextMenuStrip.Show(list, Point.Empty);
            string[] names = list.ContextMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Name).ToArray();
            list.ContextMenuStrip.Close();
            return names;
        }

        [Fact]
        public void CardListShowsTheCardsFiltersThoseWithoutCertificatesAndOffersWhatEachAllows()
        {
            // The hide setting is kept in Config, so it is read first and written back at the end
            // for later tests.
            bool hide = Config.getHideCardsWithNoCerts();
            using (CardListForm form = new CardListForm())
            {
                ListBox list = Get<ListBox>(form, "lbCardList");
                CheckBox box = Get<CheckBox>(form, "cbHideCardsWithNoCerts");
                // Unchecked, the list must equal CloudData.cloud_cards item for item, in order.
                box.Checked = false;
                Assert.Equal(CloudData.cloud_cards, list.Items.Cast<SoftcardData>());
                form.Show();
                // Selecting the last item scrolls the list, so TopIndex leaving 0 shows that the
                // list is longer than its visible rows.
                list.SelectedIndex = list.Items.Count - 1;
                Assert.NotEqual(0, list.TopIndex);
                // Card 409 offers only initialisation, while card 401 offers the PIN/PUK jobs and
                // the certificate jobs but not initialisation.
                Assert.Equal(new[] { "tsInitCard" }, Offered(list, server.Card("1111000000000409")));
                Assert.Equal(new[] { "tsChangePin", "tsResetPin", "tsChangePuk", "tsImportCert", "tsGenPKCS10", "tsDeletePKCS10" },
                    Offered(list, server.Card("1111000000000401")));
                // Checking the box filters at once: 409, which has no certificate, drops out,
                // while 002 stays.
                box.Checked = true;
                Assert.DoesNotContain(server.Card("1111000000000409"), list.Items.Cast<SoftcardData>());
                Assert.Contains(server.Card("1111000000000002"), list.Items.Cast<SoftcardData>());
            }
            Config.setHideCardsWithNoCerts(hide);
        }

        [Fact]
        public void ACardValidThroughTodayIsListed()
        {
            // Reaches the server's private cards list by reflection and edits card 409's ValidThru
            // in place.
            object card = ((System.Collections.IList)server.Server.GetType().GetField("cards", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(server.Server)).Cast<object>().First(c => (string)c.GetType().GetField("No").GetValue(c) == "1111000000000409");
            FieldInfo validThru = card.GetType().GetField("ValidThru");
            object saved = validThru.GetValue(card);
            // The boundary case: validity ending at the last second of today must still count as
            // valid.
            validThru.SetValue(card, System.DateTime.Today.ToString("yyyy-MM-dd") + "T23:59:59");
            try
            {
                // Logs in again so the client reads the cards with the changed date.
                Assert.Equal(0u, server.Login("alice"));
                Assert.NotNull(server.Card("1111000000000409"));
            }
            finally
            {
                // Restored in finally so the shared server keeps the original date whatever the
                // assertions do.
                validThru.SetValue(card, saved);
            }
        }

        [Fact]
        public void ChangingThePinFromTheListDisposesTheDialogAndMakesTheListCurrentAgain()
        {
            using (CardListForm form = new CardListForm())
            {
                form.Show();
                Get<ListBox>(form, "lbCardList").SelectedItem = server.Card("1111000000000410");
                // After OK the child dialog must be disposed and the list form must be back in
                // MainForm's currentDialog slot.
                Assert.True(ThroughMenu<ChangePinForm>(form, "tsChangePin", "tPuk", "4104", "tPin", "2345", "tPinConf", "2345").IsDisposed);
                Assert.Same(form, MainForm.mainFormDialog.currentDialog);
            }
            // Cleared so later tests do not see the half-built MainForm.
            MainForm.mainFormDialog = null;
            // The server accepts the new PIN, so the change reached it.
            Assert.Equal(0u, Verify("1111000000000410", "2345"));
        }

        [Fact]
        public void InitialiseRefusesAShortPinAndDifferingEntriesThenSetsPinAndPuk()
        {
            SoftcardData card = server.Card("1111000000000406");
            using (InitCardForm form = new InitCardForm(new[] { card }))
            {
                // Three submissions on one form. PIN "123" is refused as too short. The second
                // call retypes only the PIN fields, keeping the PUK from the first, and "1234"
                // against "1243" differ. The third fixes only tPinConf to match.
                Assert.Equal(Text("PinTooShort"), Submit(form, "tPuk", "12345678", "tPukConf", "12345678", "tPin", "123", "tPinConf", "123"));
                Assert.Equal(Text("PinConfirmError"), Submit(form, "tPin", "1234", "tPinConf", "1243"));
                Assert.Equal(Text("CardinitializationOk"), Submit(form, "tPinConf", "1234"));
            }
            // After initialisation tokenFlags must be exactly 1036 (1024 | 8 | 4), with no other
            // bit set.
            Assert.Equal(1024 | 8 | 4, card.tokenFlags);
            Assert.Equal(0u, Verify(card.nr, "1234"));
        }

        [Fact]
        public void PersonalisingWithTheIssuedCodeAddsTheCard()
        {
            using (PersonalizeCardForm form = new PersonalizeCardForm())
            {
                // Both the card number and the code are typed in spaced groups and still accepted.
                Assert.Equal(Text("NewCardPersonalizationOk_CardAvaible"),
                    Submit(form, "tCardNo", "1111 0000 0000 0407", "tPersonalizationCode", "4074 0740 7407", "tCardLabel", "Mine"));
            }
            SoftcardData card = server.Card("1111000000000407");
            // The personalised card is marked new and carries the label typed as its user name.
            Assert.True(card.newCard);
            Assert.Equal("Mine", card.userName);
        }

        [Fact]
        public void ChangePinResetPinAndChangePukChangeTheValues()
        {
            // The mode argument picks the job: 3 gives ChangePinOk, 2 ResetPinOk and 1
            // ChangePukOk. tPuk holds the current PIN 1234 in mode 3 and the PUK 12345678 in modes
            // 2 and 1.
            using (ChangePinForm form = new ChangePinForm(new[] { server.Card("1111000000000401") }, 3))
                Assert.Equal(Text("ChangePinOk"), Submit(form, "tPuk", "1234", "tPin", "2345", "tPinConf", "2345"));
            Assert.Equal(0u, Verify("1111000000000401", "2345"));

            using (ChangePinForm form = new ChangePinForm(new[] { server.Card("1111000000000402") }, 2))
                Assert.Equal(Text("ResetPinOk"), Submit(form, "tPuk", "12345678", "tPin", "3456", "tPinConf", "3456"));
            Assert.Equal(0u, Verify("1111000000000402", "3456"));

            using (ChangePinForm form = new ChangePinForm(new[] { server.Card("1111000000000403") }, 1))
                Assert.Equal(Text("ChangePukOk"), Submit(form, "tPuk", "12345678", "tPin", "87654321", "tPinConf", "87654321"));
            string error = null;
            // Changing the PUK from 87654321 to itself returns 0 only if 87654321 is now the PUK,
            // proving the change without altering it.
            Assert.Equal(0u, ServerProtocol.changePuk(true, "1111000000000403", MainForm.encodePin("87654321"), MainForm.encodePin("87654321"), ref error));
        }

        [Fact]
        public void WrongPinShowsTheTriesLeft()
        {
            SoftcardData card = server.Card("1111000000000404");
            using (ChangePinForm form = new ChangePinForm(new[] { card }, 3))
            {
                // A wrong current PIN, 9999, shows the error, puts "2" tries left in the label and
                // keeps OK enabled for another try.
                Assert.Equal(Text("EnteredPinIsInvalid"), Submit(form, "tPuk", "9999", "tPin", "2345", "tPinConf", "2345"));
                Assert.Equal(Text("AttemptsLeft") + "2", Get<Label>(form, "lPinPukLocked").Text);
                Assert.True(Get<Button>(form, "bOk").Enabled);
            }
            // The count is updated on the very card object passed to the form.
            Assert.Equal(2, card.pin_count);
        }

        [Fact]
        public void LastWrongPinLocksIt()
        {
            SoftcardData card = server.Card("1111000000000405");
            using (ChangePinForm form = new ChangePinForm(new[] { card }, 3))
            {
                // Card 405 has one try left, so a single wrong entry shows both messages, joined
                // by a blank line.
                Assert.Equal(Text("EnteredPinIsInvalid") + "\n\n" + Text("PinHasBeenLocked"), Submit(form, "tPuk", "9999", "tPin", "2345", "tPinConf", "2345"));
                Assert.Equal(Text("CardOpNotAllowedPinLocked"), Get<Label>(form, "lPinPukLocked").Text);
                Assert.False(Get<Button>(form, "bOk").Enabled);
            }
            string error = null;
            // The server itself now reports the PIN as locked, even for a different PIN pair.
            Assert.Equal(ServerProtocol.SERVER_PIN_LOCKED, ServerProtocol.changePin(true, card.nr, MainForm.encodePin("1234"), MainForm.encodePin("2345"), ref error));
        }

        [Fact]
        public void WrongPersonalisationCodeShowsItsError()
        {
            using (PersonalizeCardForm form = new PersonalizeCardForm())
            {
                // A wrong code shows its error and the form stays open for another attempt.
                Assert.Equal(Text("NewCardInvalidCode"), Submit(form, "tCardNo", "1111000000000408", "tPersonalizationCode", "111111111111"));
                Assert.True(form.Visible);
            }
        }
    }
}
