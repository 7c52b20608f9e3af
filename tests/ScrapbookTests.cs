/*
 * Tests the scrapbook tab and its dialogs through the shared application. Each test makes and
 * selects a patient, often with one scrapbook shown in the tab. It then sets private form fields,
 * calls private handlers and fires drag-and-drop events to add, edit, open and delete scrapbooks,
 * files and notes. Results are checked both in the tab's static controls and in the database
 * through Scrapbook and ScrapbookBlob, read on the same connection the UI writes to. Confirmations
 * are answered by queuing app.Answer before the handler that asks. Dialogs are collected with
 * app.TakeDialogs and matched by their title prefix. The drop tests create real files in temporary
 * folders.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObmeLio.Tests
{
    /// <summary>
    /// The "App" collection runs these tests one after another on one injected AppFixture, so the
    /// static tab controls read below are shared by every test.
    /// </summary>
    [Collection("App")]
    public class ScrapbookTests
    {
        private readonly AppFixture app;

        public ScrapbookTests(AppFixture app)
        {
            this.app = app;
        }

        private static object Tab => AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "scrapbookTabPage");
        /// <summary>
        /// The typed Field overload returns the static control already cast, and it is read again
        /// on each access.
        /// </summary>
        private static ListBox ScrapbookList => AppFixture.Field<ListBox>(typeof(ScrapbookTabPage), "scrapbookListBox");
        private static ListView FileView => AppFixture.Field<ListView>(typeof(ScrapbookTabPage), "listView");
        private static global::System.Data.SQLite.SQLiteConnection Conn => global::ObmeLio.ObmeLio.conn;

        /// <summary>
        /// A new patient, selected. AppFixture.NewPatient calls Run from inside Run and waits on
        /// itself, so the same steps are taken here in one UI step.
        /// </summary>
        private long NewSelectedPatient(string first, string last)
        {
            long id = app.Run(() =>
            {
                long pid = (long)AppFixture.Call(typeof(AppFixture), "InsertPatient", Conn, first, last);
                global::ObmeLio.ObmeLio.LoadPatientList();
                return pid;
            });
            // Dialogs raised while selecting are left in place, so each caller discards them with
            // TakeDialogs before its own checks.
            app.SelectPatient(id);
            return id;
        }

        /// <summary>
        /// Works on any Control, so it sets text boxes, labels and combo boxes alike.
        /// </summary>
        private static void Set(object form, string field, string text)
        {
            AppFixture.Field<Control>(form, field).Text = text;
        }

        /// <summary>A new patient with the default categories and one scrapbook, selected in the tab.</summary>
        private long PatientWithScrapbook()
        {
            long pid = NewSelectedPatient("Scrap", "Files");
            return app.Run(() =>
            {
                // EntryDate holds DateTime ticks as a string, the same form that is parsed back
                // with long.Parse in the first test.
                Scrapbook s = new Scrapbook { PatientId = pid, Title = "Summer", EntryDate = DateTime.Now.Ticks.ToString() };
                long id = Scrapbook.Insert(Conn, s);
                // The tab is brought to the front, as a click on it does; the file view selects
                // items only once it is shown.
                AppFixture.Field<TabControl>(typeof(global::ObmeLio.ObmeLio), "tabControl").SelectedTab = (TabPage)Tab;
                ScrapbookTabPage.LoadScrapbookList();
                // Reloading first and then selecting index 0 makes "Summer", the only scrapbook,
                // the one the drop, note and remove handlers act on.
                ScrapbookList.SelectedIndex = 0;
                return id;
            });
        }

        private static string TempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call creates a folder
            // that no other call uses. Folders are not deleted afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "scraptest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void Drop(params string[] paths)
        {
            // Builds the event a real drop raises: a FileDrop DataObject holding the paths, zero
            // key state and position, and All as both allowed and chosen effect. FileView is
            // passed as the sender to the private ListViewDragDrop.
            var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.All, DragDropEffects.All);
            AppFixture.Call(Tab, "ListViewDragDrop", FileView, args);
        }

        /// <summary>
        /// Casts to Bitmap, so the images compared must be bitmaps.
        /// </summary>
        private static Color Pixel(Image image, int x, int y) => ((Bitmap)image).GetPixel(x, y);

        [Fact]
        public void ScrapbookIsAddedEditedAndDeletedThroughDialogAndTab()
        {
            long pid = NewSelectedPatient("Scrap", "Book");
            app.Run(() => ScrapbookCategory.PopulateDefaultScrapbookCategories(Conn, pid));
            // Discards the dialogs from selecting the patient and adding the default categories.
            app.TakeDialogs();

            app.Run(() =>
            {
                var form = new AddScrapbookForm(pid, 0);
                // Saving with an empty title writes nothing and raises the single message box
                // checked below.
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
                Assert.Empty(Scrapbook.GetAllByPatientId(Conn, pid));

                Set(form, "titleTextBox", "Holiday");
                // "Family" is selected by value, so it must be one of the default categories added
                // above.
                AppFixture.Field<ComboBox>(form, "categoryComboBox").SelectedItem = "Family";
                Set(form, "descriptionTextBox", "By the sea");
                Set(form, "notesTextBox", "Sunny");
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
            });
            // The refusal comes as a message box (Mono draws its text, so only the box is seen).
            Assert.Single(app.TakeDialogs(), d => d.StartsWith("MessageBoxForm"));

            Scrapbook saved = app.Run(() => Scrapbook.GetAllByPatientId(Conn, pid).Single());
            Assert.Equal(new[] { "Holiday", "Family", "By the sea", "Sunny" }, new[] { saved.Title, saved.Category, saved.Description, saved.Notes });
            // The stored ticks must describe a moment within the last five minutes, which shows
            // the date is set when the scrapbook is saved.
            Assert.InRange(new DateTime(long.Parse(saved.EntryDate)), DateTime.Now.AddMinutes(-5), DateTime.Now);

            app.Run(() =>
            {
                Assert.Equal("Holiday", ((Scrapbook)ScrapbookList.Items[0]).Title);
                ScrapbookList.SelectedIndex = 0;
                Assert.Equal("Family", AppFixture.Field<TextBox>(Tab, "categoryTextBox").Text);

                // Edit opens with the stored values and keeps the creation date.
                var form = new AddScrapbookForm(pid, saved.Id);
                Assert.Equal("Holiday", AppFixture.Field<TextBox>(form, "titleTextBox").Text);
                Assert.Equal("Family", AppFixture.Field<ComboBox>(form, "categoryComboBox").SelectedItem);
                Set(form, "titleTextBox", "Holiday 2");
                AppFixture.Click(AppFixture.Field<Button>(form, "saveButton"));
            });
            Scrapbook edited = app.Run(() => Scrapbook.GetAllByPatientId(Conn, pid).Single());
            // The id and the ticks string are compared unchanged, so editing updates the same row
            // and does not reset its creation date.
            Assert.Equal(new object[] { saved.Id, "Holiday 2", "Family", saved.EntryDate }, new object[] { edited.Id, edited.Title, edited.Category, edited.EntryDate });

            // Deleting asks first; No keeps the scrapbook, Yes removes it and its files.
            app.Run(() =>
            {
                ScrapbookList.SelectedIndex = 0;
                // A one-byte file is attached so that the empty-blob check after "Yes" proves the
                // files go with the scrapbook.
                ScrapbookBlob.Insert(Conn, new ScrapbookBlob { ScrapbookId = edited.Id, FileName = "a.txt", Extension = ".txt", Blob = new byte[] { 1 } });
                // The answer is queued inside the same UI step, before the handler that asks.
                app.Answer("No");
                AppFixture.Call(Tab, "RemoveScrapbookButtonClicked", null, EventArgs.Empty);
                Assert.Single(Scrapbook.GetAllByPatientId(Conn, pid));
                app.Answer("Yes");
                AppFixture.Call(Tab, "RemoveScrapbookButtonClicked", null, EventArgs.Empty);
                Assert.Empty(Scrapbook.GetAllByPatientId(Conn, pid));
                Assert.Empty(ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, edited.Id));
                Assert.Empty(ScrapbookList.Items);
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void DeletedScrapbookIsNoLongerActive()
        {
            PatientWithScrapbook();
            app.TakeDialogs();
            app.Answer("Yes");
            app.Run(() =>
            {
                AppFixture.Call(Tab, "RemoveScrapbookButtonClicked", null, EventArgs.Empty);
                // After the delete, activeScrapbookId is back to 0 and the scrapbook buttons are
                // disabled. The only dialog recorded is the one from this delete.
                Assert.Equal(0L, AppFixture.Field<long>(typeof(ScrapbookTabPage), "activeScrapbookId"));
                foreach (string button in new[] { "addNoteButton", "addFilesButton", "addFolderButton", "editScrapbookButton" })
                {
                    Assert.False(AppFixture.Field<Button>(typeof(ScrapbookTabPage), button).Enabled);
                }
            });
            Assert.Single(app.TakeDialogs());
        }

        [Fact]
        public void DroppedFilesAndFolderShowThumbnailsAndIconsAndCanBeDeleted()
        {
            long id = PatientWithScrapbook();
            string dir = TempFolder();
            // A red 600 by 300 image is twice as wide as it is tall, so fitting it into the
            // thumbnail leaves bands above and below it.
            using (var bmp = new Bitmap(600, 300))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(Path.Combine(dir, "beach.png"), ImageFormat.Png);
            }
            File.WriteAllText(Path.Combine(dir, "report.pdf"), "not really a pdf");
            string sub = Directory.CreateDirectory(Path.Combine(dir, "trip")).FullName;
            File.WriteAllText(Path.Combine(sub, "readme"), "no extension");
            app.TakeDialogs();

            app.Run(() =>
            {
                Drop(Path.Combine(dir, "beach.png"), Path.Combine(dir, "report.pdf"));
                // Dropping a folder adds the files inside it, not the folder, so "readme" appears
                // and "trip" does not. Its extension is stored as "".
                Drop(sub);
                var names = FileView.Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                Assert.Equal(new[] { "beach.png", "report.pdf", "readme" }, names);
                Assert.Equal(new[] { ".png", ".pdf", "" }, ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, id).Select(b => b.Extension));

                // The image gets a black-padded thumbnail, the other files the icon for their type.
                ImageList images = AppFixture.Field<ImageList>(typeof(ScrapbookTabPage), "imageList");
                Image thumb = images.Images[FileView.Items[0].ImageIndex];
                // The centre pixel (127,127) falls on the picture and stays red, while (127,5)
                // near the top falls in the padding and is black.
                Assert.Equal(Color.Red.ToArgb(), Pixel(thumb, 127, 127).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), Pixel(thumb, 127, 5).ToArgb());
                // A reference list with the same size and colour depth scales the ".pdf" icon the
                // same way, so matching pixels show the tab used that icon.
                var reference = new ImageList { ImageSize = images.ImageSize, ColorDepth = images.ColorDepth };
                reference.Images.Add(Util.GetFileImageByExtension(".pdf"));
                Image icon = images.Images[FileView.Items[1].ImageIndex];
                Assert.Equal(Pixel(reference.Images[0], 127, 127), Pixel(icon, 127, 127));
                Assert.Equal(Pixel(reference.Images[0], 127, 5), Pixel(icon, 127, 5));

                // Deleting asks first; only Yes removes the selected file from view and database.
                FileView.Items[1].Selected = true;
                app.Answer("No");
                AppFixture.Call(Tab, "RemoveScrapbookBlobButtonClicked", null, EventArgs.Empty);
                Assert.Equal(3, FileView.Items.Count);
                app.Answer("Yes");
                AppFixture.Call(Tab, "RemoveScrapbookBlobButtonClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { "beach.png", "readme" }, FileView.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { "beach.png", "readme" }, ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, id).Select(b => b.FileName));
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void DropStartingWithAFolderKeepsAllAndAnotherPatientSeesNoneOfIt()
        {
            PatientWithScrapbook();
            string dir = TempFolder();
            string sub = Directory.CreateDirectory(Path.Combine(dir, "trip")).FullName;
            File.WriteAllText(Path.Combine(sub, "a.txt"), "day one");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "day two");
            app.TakeDialogs();

            app.Run(() =>
            {
                // A drop that starts with a folder still adds the loose file after it, giving both
                // "a.txt" and "b.txt".
                Drop(sub, Path.Combine(dir, "b.txt"));
                Assert.Equal(new[] { "a.txt", "b.txt" }, FileView.Items.Cast<ListViewItem>().Select(i => i.Text));
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));

            NewSelectedPatient("Oth", "Er");
            app.Run(() =>
            {
                Assert.Empty(FileView.Items);
                // Joining the two texts and comparing with "" checks that both the title label and
                // the title box are blank for the other patient.
                Assert.Equal("", AppFixture.Field<Label>(Tab, "scrapbookTitleLabel").Text + AppFixture.Field<TextBox>(Tab, "titleTextBox").Text);
            });
        }

        [Fact]
        public void NoteIsAddedAndEditedThroughTheNoteDialog()
        {
            long id = PatientWithScrapbook();
            app.TakeDialogs();
            app.Run(() =>
            {
                // A scrapbook id with a note id of 0 creates a note. It is stored as a blob with
                // the ".obmelio" extension and listed under its title.
                var form = new AddScrapbookNoteForm(id, 0);
                Set(form, "titleTextBox", "Diary");
                Set(form, "noteTextBox", "First day");
                AppFixture.Call(form, "SaveButtonClicked", null, EventArgs.Empty);
                ScrapbookBlob note = ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, id).Single();
                Assert.Equal(".obmelio", note.Extension);
                Assert.Equal("Diary", FileView.Items.Cast<ListViewItem>().Single().Text);

                // Opening with the note's id loads the existing text. Saving replaces the blob
                // content, read back as UTF-8, and keeps a single row with the same title.
                var edit = new AddScrapbookNoteForm(id, note.Id);
                AppFixture.AssertInsideClientArea(edit);
                Assert.Equal("First day", AppFixture.Field<TextBox>(edit, "noteTextBox").Text);
                Set(edit, "noteTextBox", "Second day");
                AppFixture.Call(edit, "SaveButtonClicked", null, EventArgs.Empty);
                ScrapbookBlob edited = ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, id).Single();
                Assert.Equal("Second day", System.Text.Encoding.UTF8.GetString(ScrapbookBlob.GetFileBlobById(Conn, edited.Id)));
                Assert.Equal("Diary", FileView.Items.Cast<ListViewItem>().Single().Text);
            });
            Assert.DoesNotContain(app.TakeDialogs(), d => d.StartsWith("ErrorForm"));
        }

        [Fact]
        public void StoredFileKeepsOnlyItsNameAndOpensFromTheTemporaryFolder()
        {
            long id = PatientWithScrapbook();
            // The GUID keeps the name unique, so the copy written to the temporary folder cannot
            // clash with an earlier run.
            string name = "letter" + Guid.NewGuid().ToString("N") + ".txt";
            string file = Path.Combine(TempFolder(), name);
            File.WriteAllText(file, "Dear diary");
            app.TakeDialogs();

            app.Run(() =>
            {
                Drop(file);
                // Only the file name is stored and shown, not the folder it was dropped from.
                Assert.Equal(name, ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(Conn, id).Single().FileName);
                Assert.Equal(name, FileView.Items[0].Text);
                FileView.Items[0].Selected = true;
                // Double-clicking the selected item writes the blob back to the system temporary
                // folder under its stored name, which is read back and deleted below.
                AppFixture.Call(Tab, "ListViewDoubleClicked", FileView, EventArgs.Empty);
            });
            Assert.Equal("Dear diary", File.ReadAllText(Path.Combine(Path.GetTempPath(), name)));
            File.Delete(Path.Combine(Path.GetTempPath(), name));
            // Without a desktop opener only the hand-over to the system may fail.
            Assert.All(app.TakeDialogs(), d => Assert.Contains("WriteFileToTempDirAndStartProcess", d));
        }
    }
}
