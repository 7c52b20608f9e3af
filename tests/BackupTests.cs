/*
 * Tests the backup tab. It creates, edits and deletes batches through AddBackupBatchForm, and it
 * drops, opens, removes and exports files that are stored as blobs. The tab keeps its own database
 * connection, reached here through Conn, and its handlers are called directly with event arguments
 * built by the test. Input files go into new folders under the temporary directory, named with
 * GUIDs so separate runs don't clash, and exports land in the Desktop folder under app.DataDir.
 * The dialog texts gathered by app.TakeDialogs show whether any ErrorForm appeared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    [Collection("App")]
    public class BackupTests
    {
        private readonly AppFixture app;

        public BackupTests(AppFixture app)
        {
            this.app = app;
        }

        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "backupTabPage");
        private static ListBox BatchList => AppFixture.Field<ListBox>(typeof(BackupTabPage), "batchListBox");
        private static ListView FileView => AppFixture.Field<ListView>(Tab, "listView");
        // The backup tab keeps its batches in its own file.
        private static global::System.Data.SQLite.SQLiteConnection Conn => AppFixture.Field<global::System.Data.SQLite.SQLiteConnection>(typeof(BackupTabPage), "conn");

        /// <summary>
        /// A new patient, selected, with the backup tab in front (the file view selects items only
        /// once shown). AppFixture.NewPatient calls Run from inside Run and waits on itself, so the
        /// same steps are taken here in one UI step.
        /// </summary>
        private long NewSelectedPatient(string first, string last)
        {
            long id = app.Run(() =>
            {
                long pid = (long)AppFixture.Call(typeof(AppFixture), "InsertPatient", global::ObmeLio.ObmeLio.conn, first, last);
                global::ObmeLio.ObmeLio.LoadPatientList();
                return pid;
            });
            app.SelectPatient(id);
            app.Run(() => AppFixture.Field<TabControl>(typeof(global::ObmeLio.ObmeLio), "tabControl").SelectedTab = (TabPage)Tab);
            return id;
        }

        private static void Set(object form, string field, string text)
        {
            AppFixture.Field<Control>(form, field).Text = text;
        }

        private static void Drop(params string[] paths)
        {
            // Builds the same event a real file drop sends: a FileDrop data object holding the
            // paths, at point 0,0, with every effect allowed.
            var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.All, DragDropEffects.All);
            // Called with the file view as sender, as when files are dropped onto it.
            AppFixture.Call(Tab, "ListViewDragDrop", FileView, args);
        }

        private static void Select(string fileName)
        {
            foreach (ListViewItem item in FileView.Items)
            {
                // Selects only the item with this name and clears every other item, so a handler
                // sees just that one selection.
                item.Selected = item.Text == fileName;
            }
        }

        [Fact]
        public void BatchIsCreatedEditedAndDeletedThroughDialogAndTab()
        {
            long pid = NewSelectedPatient("Bea", "Backup");
            // Clears dialogs left over from setup, so the checks below count only this test's
            // dialogs.
            app.TakeDialogs();

            app.Run(() =>
            {
                var form = new AddBackupBatchForm(Conn, pid, 0);
                // With every field empty, saving must be refused and nothing stored.
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
                Assert.Empty(BackupBatch.GetAllByPatientId(Conn, pid));

                Set(form, "titleTextBox", "Photos");
                Set(form, "descriptionTextBox", "Camera roll");
                Set(form, "notesTextBox", "Monthly");
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
            });
            // The refusal comes as a message box (Mono draws its text, so only the box is seen).
            Assert.Single(app.TakeDialogs(), d => d.StartsWith("MessageBoxForm"));

            BackupBatch saved = app.Run(() => BackupBatch.GetAllByPatientId(Conn, pid).Single());
            Assert.Equal(new[] { "Photos", "Camera roll", "Monthly" }, new[] { saved.Title, saved.Description, saved.Notes });
            // Date is ticks text; it must fall within the last five minutes, which shows it was
            // set at save time.
            Assert.InRange(new DateTime(long.Parse(saved.Date)), DateTime.Now.AddMinutes(-5), DateTime.Now);

            app.Run(() =>
            {
                Assert.Equal("Photos", ((BackupBatch)BatchList.Items[0]).Title);
                BatchList.SelectedIndex = 0;
                Assert.Equal("Camera roll", AppFixture.Field<TextBox>(Tab, "descriptionTextBox").Text);

                // Edit opens with the stored values and keeps the date.
                var form = new AddBackupBatchForm(Conn, pid, saved.Id);
                Assert.Equal("Photos", AppFixture.Field<TextBox>(form, "titleTextBox").Text);
                Set(form, "titleTextBox", "Photos 2");
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
                Assert.Equal("Photos 2", ((BackupBatch)BatchList.Items[0]).Title);
            });
            BackupBatch edited = app.Run(() => BackupBatch.GetAllByPatientId(Conn, pid).Single());
            // The edit changes the title but keeps the id, the untouched notes and the date of the
            // first save.
            Assert.Equal(new object[] { saved.Id, "Photos 2", "Monthly", saved.Date }, new object[] { edited.Id, edited.Title, edited.Notes, edited.Date });

            // Deleting asks first; No keeps the batch, Yes removes it and its files.
            app.Run(() =>
            {
                BatchList.SelectedIndex = 0;
                // A stored file in the batch lets the test check that deleting the batch removes
                // its files too.
                BackupBlob.Insert(Conn, new BackupBlob { BatchId = edited.Id, FileName = "a.txt", Blob = new byte[] { 1 } });
                // Each answer is set just before the handler whose question it answers: No first,
                // then Yes.
                app.Answer("No");
                AppFixture.Call(Tab, "RemoveBatchButtonClicked", null, EventArgs.Empty);
                Assert.Single(BackupBatch.GetAllByPatientId(Conn, pid));
                app.Answer("Yes");
                AppFixture.Call(Tab, "RemoveBatchButtonClicked", null, EventArgs.Empty);
                Assert.Empty(BackupBatch.GetAllByPatientId(Conn, pid));
                Assert.Empty(BackupBlob.GetAllByBatchIdWithoutBlob(Conn, edited.Id));
                Assert.Empty(BatchList.Items);
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void FilesAndFolderAreStoredOpenedRemovedAndExported()
        {
            long pid = NewSelectedPatient("Bob", "Backup");
            // GUID names keep the folders and files of separate runs apart; the unique file name
            // is also used later to pick this run's export folder.
            string dir = Path.Combine(Path.GetTempPath(), "backuptest" + Guid.NewGuid().ToString("N"));
            string sub = Directory.CreateDirectory(Path.Combine(dir, "docs")).FullName;
            string name = "list" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(dir, name), "milk, eggs");
            File.WriteAllText(Path.Combine(dir, "old.log"), "to be removed");
            File.WriteAllText(Path.Combine(sub, "tax.pdf"), "tax return");
            app.TakeDialogs();

            app.Run(() =>
            {
                long id = BackupBatch.Insert(Conn, new BackupBatch { PatientId = pid, Title = "Papers", Description = "", Notes = "" });
                BackupTabPage.LoadBatchList();
                BatchList.SelectedIndex = 0;
                Drop(Path.Combine(dir, name), Path.Combine(dir, "old.log"));
                // A dropped folder adds the files inside it, listed under their own names after
                // the files dropped earlier.
                Drop(sub);
                Assert.Equal(new[] { name, "old.log", "tax.pdf" }, FileView.Items.Cast<ListViewItem>().Select(i => i.Text));

                // Opening writes the stored bytes to the temporary folder for the system's opener.
                Select(name);
                // Double-clicking writes the selected file's bytes into the temporary folder under
                // its own name; the test reads them back after this step.
                AppFixture.Call(Tab, "ListViewDoubleClicked", FileView, EventArgs.Empty);

                // Removing asks first; Yes removes the selected file from view and database.
                Select("old.log");
                app.Answer("Yes");
                AppFixture.Call(Tab, "RemoveBackupBlobButtonClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { name, "tax.pdf" }, FileView.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { name, "tax.pdf" }, BackupBlob.GetAllByBatchIdWithoutBlob(Conn, id).Select(b => b.FileName));
            });
            Assert.Equal("milk, eggs", File.ReadAllText(Path.Combine(Path.GetTempPath(), name)));
            File.Delete(Path.Combine(Path.GetTempPath(), name));
            // Without a desktop opener only the hand-over to the system may fail.
            Assert.All(app.TakeDialogs().Where(d => d.StartsWith("ErrorForm")), d => Assert.Contains("WriteFileToTempDirAndStartProcess", d));

            // Export puts the batch's files in a new ObmeLioExport_NNN folder on the Desktop.
            app.Run(() =>
            {
                app.Answer("Yes");
                // Export is confirmed with Yes; old.log was removed earlier, so it must not appear
                // in the export.
                AppFixture.Call(Tab, "ExportBatchButtonClicked", null, EventArgs.Empty);
            });
            // Earlier runs may have left export folders, so the one holding this run's uniquely
            // named file is picked.
            string export = Directory.GetDirectories(Path.Combine(app.DataDir, "Desktop"), "ObmeLioExport_*")
                .Single(d => File.Exists(Path.Combine(d, name)));
            Assert.Equal("milk, eggs", File.ReadAllText(Path.Combine(export, name)));
            Assert.Equal("tax return", File.ReadAllText(Path.Combine(export, "tax.pdf")));
            Assert.False(File.Exists(Path.Combine(export, "old.log")));
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void DropStartingWithAFolderKeepsAllAndAnotherPatientSeesNoneOfIt()
        {
            long pid = NewSelectedPatient("Tia", "Thin");
            string dir = Path.Combine(Path.GetTempPath(), "backuptest" + Guid.NewGuid().ToString("N"));
            string sub = Directory.CreateDirectory(Path.Combine(dir, "scans")).FullName;
            File.WriteAllText(Path.Combine(sub, "a.txt"), "scan");
            // An image too thin for a thumbnail still gets its place in the view.
            using (var bmp = new Bitmap(1, 300)) bmp.Save(Path.Combine(dir, "thin.png"), System.Drawing.Imaging.ImageFormat.Png);
            app.TakeDialogs();

            app.Run(() =>
            {
                BackupBatch.Insert(Conn, new BackupBatch { PatientId = pid, Title = "Scans", Description = "", Notes = "" });
                BackupTabPage.LoadBatchList();
                BatchList.SelectedIndex = 0;
                // The folder comes first in this drop, followed by a single file; both the
                // folder's file and the image must be kept.
                Drop(sub, Path.Combine(dir, "thin.png"));
                Assert.Equal(new[] { "a.txt", "thin.png" }, FileView.Items.Cast<ListViewItem>().Select(i => i.Text));
            });
            // No dialog may name LoadImageList, so the thin image caused no error while thumbnails
            // were built.
            Assert.DoesNotContain(app.TakeDialogs(), d => d.Contains("LoadImageList"));

            // Selecting a different patient must clear both the file view and the batch title
            // fields.
            NewSelectedPatient("Uma", "Other");
            app.Run(() =>
            {
                Assert.Empty(FileView.Items);
                Assert.Equal("", AppFixture.Field<Label>(Tab, "batchTitleLabel").Text + AppFixture.Field<TextBox>(Tab, "titleTextBox").Text);
            });
        }
    }
}
