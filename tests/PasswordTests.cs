/*
 * Drives the password tab end to end against the shared application. Each test makes a fresh
 * selected patient, then works the master-password, add-login, show-all and change-master forms by
 * setting their private text boxes and calling their private handlers or clicking their buttons.
 * Results are checked in the database through Password, Util and StringCipher, and in the tab's
 * static controls. UI steps run inside app.Run, and the dialogs they raise are read afterwards
 * with app.TakeDialogs and matched by their text. A yes/no question is answered by calling
 * app.Answer before the step that asks it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// The shared "App" collection gives these tests one injected AppFixture and runs them one
    /// after another, so the static tab, list and button fields below are the same live controls in
    /// every test.
    /// </summary>
    [Collection("App")]
    public class PasswordTests
    {
        private readonly AppFixture app;

        public PasswordTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Read again through reflection on every access from the main form's static
        /// passwordTabPage field. It is typed as object because only its private fields are
        /// reached, through AppFixture.Field.
        /// </summary>
        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "passwordTabPage");
        /// <summary>
        /// The list and the tab buttons are static fields of PasswordTabPage, so they are read by
        /// type and not from an instance.
        /// </summary>
        private static ListBox List => (ListBox)AppFixture.Field(typeof(PasswordTabPage), "passwordListBox");
        private static Button TabButton(string name) => (Button)AppFixture.Field(typeof(PasswordTabPage), name);

        /// <summary>
        /// The cast means a field that is not a TextBox throws InvalidCastException and fails the
        /// test.
        /// </summary>
        private static void SetText(object form, string field, string text)
        {
            ((TextBox)AppFixture.Field(form, field)).Text = text;
        }

        // AppFixture.NewPatient nests Run inside Run and deadlocks the UI thread; these are its
        // steps without the nesting.
        private long CleanPatient()
        {
            // The fixture's private InsertPatient is called by reflection with "Pass" and "Word".
            // The patient list is reloaded in the same UI step, so the new id is listed before
            // SelectPatient looks for it.
            long id = app.Run(() =>
            {
                long n = (long)AppFixture.Call(typeof(AppFixture), "InsertPatient", global::ObmeLio.ObmeLio.conn, "Pass", "Word");
                global::ObmeLio.ObmeLio.LoadPatientList();
                return n;
            });
            app.SelectPatient(id);
            // Dialogs left over from creating and selecting the patient are discarded, so later
            // TakeDialogs calls see only this test's dialogs.
            app.TakeDialogs();
            return id;
        }

        // As the tab's "Add Master Password" button opens it.
        private static void CreateMaster(long patientId, string typed, string again)
        {
            // The form is never shown. The two entries go to separate boxes so that a mismatch can
            // be tested, and the private handler is called directly with a null sender.
            var form = new AddMasterPasswordForm(patientId);
            SetText(form, "masterPasswordTextBox", typed);
            SetText(form, "reEnterMasterPasswordTextBox", again);
            AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);
        }

        private static AddPasswordForm SaveLogin(long patientId, long editId, string title, string user, string pwd, string master)
        {
            var form = new AddPasswordForm(patientId, editId);
            SetText(form, "titleTextBox", title);
            SetText(form, "webAddressTextBox", "https://" + title + ".example");
            SetText(form, "usernameTextBox", user);
            if (pwd != null)
            {
                SetText(form, "passwordTextBox", pwd);
                SetText(form, "reEnterPasswordTextBox", pwd);
            }
            SetText(form, "masterPasswordTextBox", master);
            AppFixture.Click((Button)AppFixture.Field(form, "saveButton"));
            return form;
        }

        /// <summary>
        /// Single fails the test unless this patient's title search returns exactly one login.
        /// </summary>
        private static Password Stored(long patientId, string title) =>
            Password.GetAllByPasswordSearch(global::ObmeLio.ObmeLio.conn, patientId, title).Single();

        /// <summary>
        /// Each grid row becomes cell 1 and cell 2 joined by "/", for example "bob/s3cret". The
        /// form is disposed here because it is never shown.
        /// </summary>
        private static string[] ShowAll(long patientId, string master)
        {
            var form = new ShowAllPasswordsForm(patientId, master);
            var grid = (DataGridView)AppFixture.Field(form, "dataGridView");
            string[] rows = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + "/" + r.Cells[2].Value).ToArray();
            form.Dispose();
            return rows;
        }

        /// <summary>
        /// Before a master exists, only the add-master button is enabled. After the first save, the
        /// stored value differs from the typed text yet still verifies, and the buttons swap. A
        /// second create with "master2" is refused and "master1" stays valid. The refusal dialog is
        /// read only after Run returns.
        /// </summary>
        [Fact]
        public void MasterPasswordIsCreatedOnceAndTheButtonsFollow()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                Assert.True(TabButton("addMasterPasswordButton").Enabled);
                Assert.False(TabButton("addNewButton").Enabled);

                CreateMaster(pid, "master1", "master1");
                Password master = Password.GetMasterByPatientId(global::ObmeLio.ObmeLio.conn, pid);
                Assert.NotEqual("master1", master.Pwd);
                Assert.True(Util.VerifyMasterPassword("master1", pid));
                Assert.False(TabButton("addMasterPasswordButton").Enabled);
                Assert.True(TabButton("addNewButton").Enabled);
                Assert.True(TabButton("showAllPasswordsButton").Enabled);

                CreateMaster(pid, "master2", "master2");
                Assert.True(Util.VerifyMasterPassword("master1", pid));
                Assert.False(Util.VerifyMasterPassword("master2", pid));
            });
            Assert.Contains(app.TakeDialogs(), d => d.Contains("A master password already exists"));
        }

        /// <summary>
        /// "one" and "two" differ, so saving must raise a "do not match" dialog and leave no master
        /// row for the patient.
        /// </summary>
        [Fact]
        public void MismatchedMasterEntriesAreRefused()
        {
            long pid = CleanPatient();
            app.Run(() => CreateMaster(pid, "one", "two"));
            Assert.Contains(app.TakeDialogs(), d => d.Contains("do not match"));
            app.Run(() => Assert.Null(Password.GetMasterByPatientId(global::ObmeLio.ObmeLio.conn, pid)));
        }

        [Fact]
        public void LoginIsAddedEditedSearchedAndDeleted()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                CreateMaster(pid, "m", "m");
                SaveLogin(pid, 0, "bank", "bob", "s3cret", "m");
                SaveLogin(pid, 0, "mail", "amy", "other", "m");

                Password bank = Stored(pid, "bank");
                Assert.NotEqual("s3cret", bank.Pwd);
                Assert.Equal("s3cret", StringCipher.Decrypt(bank.Pwd, "m"));
                // Both logins appear in the tab list, so saving also refreshes it.
                Assert.Equal(2, List.Items.Count);

                // Index 0 is the "bank" login, since bob's username and address are expected.
                // Selecting it fills the tab's detail boxes.
                List.SelectedIndex = 0;
                Assert.Equal("bob", ((TextBox)AppFixture.Field(Tab, "usernameTextBox")).Text);
                Assert.Equal("https://bank.example", ((TextBox)AppFixture.Field(Tab, "webAddressTextBox")).Text);

                // Edit leaving the loaded (encrypted) password as it is: same row, same secret.
                SaveLogin(pid, bank.Id, "bank2", "robert", null, "m");
                Password edited = Stored(pid, "bank2");
                // The id is unchanged, so an edit updates the existing row instead of inserting a
                // new one.
                Assert.Equal(bank.Id, edited.Id);
                Assert.Equal("robert", edited.Username);
                Assert.Equal("s3cret", StringCipher.Decrypt(edited.Pwd, "m"));

                // A new password typed on edit replaces the old one.
                SaveLogin(pid, bank.Id, "bank2", "robert", "newer", "m");
                Assert.Equal("newer", StringCipher.Decrypt(Stored(pid, "bank2").Pwd, "m"));

                SetText(Tab, "searchTextBox", "mai");
                AppFixture.Click(TabButton("searchButton"));
                // "mai" matches only "mail" and not "bank2", and the list then holds Password
                // objects filtered by that search.
                Assert.Equal(new[] { "mail" }, List.Items.Cast<Password>().Select(p => p.Title));

                // Leaves "mail" selected for the remove clicks that follow in separate Run steps.
                List.SelectedIndex = 0;
            });

            // The answer is queued before the click. With "No", both logins remain in the
            // database.
            app.Answer("No");
            app.Run(() => AppFixture.Click(TabButton("removeButton")));
            app.Run(() => Assert.Equal(2, Password.GetAllByPasswordSearch(global::ObmeLio.ObmeLio.conn, pid, "").Count));
            // "Yes" removes only the selected "mail". The filtered list is left empty, "bank2"
            // stays, and the master row survives the removal.
            app.Answer("Yes");
            app.Run(() =>
            {
                AppFixture.Click(TabButton("removeButton"));
                Assert.Empty(List.Items);
                Assert.Equal(new[] { "bank2" }, Password.GetAllByPasswordSearch(global::ObmeLio.ObmeLio.conn, pid, "").Select(p => p.Title));
                Assert.NotNull(Password.GetMasterByPatientId(global::ObmeLio.ObmeLio.conn, pid));
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void LoginWithWrongMasterPasswordIsRefused()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                CreateMaster(pid, "m", "m");
                // With the wrong master, the form stays open and no login row is written. Because
                // it was not closed, the test disposes it itself.
                var form = SaveLogin(pid, 0, "bank", "bob", "s3cret", "wrong");
                Assert.False(form.IsDisposed);
                Assert.Empty(Password.GetAllByPasswordSearch(global::ObmeLio.ObmeLio.conn, pid, ""));
                form.Dispose();
            });
            Assert.Contains(app.TakeDialogs(), d => d.Contains("The Master Password is incorrect"));
        }

        [Fact]
        public void ShowAllDecryptsEachLoginWithTheRightMasterOnly()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                CreateMaster(pid, "m", "m");
                SaveLogin(pid, 0, "bank", "bob", "s3cret", "m");
                SaveLogin(pid, 0, "mail", "amy", "other", "m");

                // A wrong master entered here must not open ShowAllPasswordsForm, and only the
                // refusal dialog appears.
                var enter = new EnterMasterPasswordForm(pid);
                SetText(enter, "masterPasswordTextBox", "wrong");
                AppFixture.Call(enter, "EnterButtonClicked", null, EventArgs.Empty);
                enter.Dispose();
            });
            var refused = app.TakeDialogs();
            // This message spells "password" in lower case, unlike the add-login refusal. Contains
            // is case-sensitive, so the exact casing matters.
            Assert.Contains(refused, d => d.Contains("The Master password is incorrect"));
            Assert.DoesNotContain(refused, d => d.StartsWith("ShowAllPasswordsForm"));

            app.Run(() =>
            {
                var enter = new EnterMasterPasswordForm(pid);
                SetText(enter, "masterPasswordTextBox", "m");
                AppFixture.Call(enter, "EnterButtonClicked", null, EventArgs.Empty);
                // The right master opens ShowAllPasswordsForm, which is recorded as a dialog.
                // ShowAll builds its own instance to read the rows, bob before amy, decrypted with
                // "m".
                Assert.Equal(new[] { "bob/s3cret", "amy/other" }, ShowAll(pid, "m"));
            });
            var shown = app.TakeDialogs();
            Assert.Contains(shown, d => d.StartsWith("ShowAllPasswordsForm"));
            Assert.DoesNotContain(shown, d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void ChangingTheMasterChecksTheOldOneAndReEncryptsEveryLogin()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                CreateMaster(pid, "old", "old");
                SaveLogin(pid, 0, "bank", "bob", "s3cret", "old");
                SaveLogin(pid, 0, "mail", "amy", "other", "old");

                // A wrong old master must leave "old" valid and raise the "Old Master Password is
                // incorrect" dialog.
                var wrong = new ChangeMasterPasswordForm(pid);
                SetText(wrong, "oldMasterPasswordTextBox", "nope");
                SetText(wrong, "newMasterPasswordTextBox", "new");
                SetText(wrong, "reEnterNewMasterPasswordTextBox", "new");
                AppFixture.Call(wrong, "SaveButtonClicked", null, EventArgs.Empty);
                wrong.Dispose();
                Assert.True(Util.VerifyMasterPassword("old", pid));
            });
            Assert.Contains(app.TakeDialogs(), d => d.Contains("Old Master Password is incorrect"));

            app.Run(() =>
            {
                var form = new ChangeMasterPasswordForm(pid);
                SetText(form, "oldMasterPasswordTextBox", "old");
                SetText(form, "newMasterPasswordTextBox", "new");
                SetText(form, "reEnterNewMasterPasswordTextBox", "new");
                AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);

                // After a successful change, only "new" verifies, and every login decrypts under
                // "new", both directly and in the show-all grid.
                Assert.True(Util.VerifyMasterPassword("new", pid));
                Assert.False(Util.VerifyMasterPassword("old", pid));
                Assert.Equal("s3cret", StringCipher.Decrypt(Stored(pid, "bank").Pwd, "new"));
                Assert.Equal(new[] { "bob/s3cret", "amy/other" }, ShowAll(pid, "new"));
                Assert.True(TabButton("changeMasterPasswordButton").Enabled);
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void ChangeThatFailsOnOneLoginKeepsTheOldMasterForEveryLogin()
        {
            long pid = CleanPatient();
            app.Run(() =>
            {
                CreateMaster(pid, "old", "old");
                SaveLogin(pid, 0, "bank", "bob", "s3cret", "old");
                // A login whose stored text does not decrypt (plain text here), sorted first.
                Password.Insert(global::ObmeLio.ObmeLio.conn, new Password { PatientId = pid, Title = "atm", Pwd = "pin1234" });

                var form = new ChangeMasterPasswordForm(pid);
                SetText(form, "oldMasterPasswordTextBox", "old");
                SetText(form, "newMasterPasswordTextBox", "new");
                SetText(form, "reEnterNewMasterPasswordTextBox", "new");
                AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);
                form.Dispose();

                // The failure on "atm" leaves "old" as the master, and "bank" still decrypts with
                // "old". The change is therefore all or nothing, and the failure is reported
                // through an ErrorForm dialog.
                Assert.True(Util.VerifyMasterPassword("old", pid));
                Assert.Equal("s3cret", StringCipher.Decrypt(Stored(pid, "bank").Pwd, "old"));
            });
            Assert.Contains(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }
    }
}
