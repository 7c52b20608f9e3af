/*
 * Stores files in an SQLite database, grouped into backup batches that belong to a patient, and
 * shows the selected batch's files as thumbnails that can be opened or exported back to disk. The
 * constructor builds the controls first and then opens the shared connection and creates both
 * tables. Control flows from a patient id given to SetActivePatientId, to LoadBatchList, to a
 * batch picked in BatchListSelectedIndexChanged, whose id is then stamped on every file imported
 * by drag-drop, Add Files or Add Folder. Each import reads whole files into memory, inserts them
 * as blobs, and then rebuilds the list view from the database with LoadImageList. The connection,
 * both active ids, the batch list box and most buttons are static, so LoadBatchList can run
 * without an instance but needs one to have been constructed first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
    class BackupTabPage : TabPage
    {
        /// <summary>
        /// Zero means no patient has been set yet; LoadBatchList queries batches by this id. Being
        /// static, it is shared by every instance of the page.
        /// </summary>
        private static long activePatientId = 0;
        /// <summary>
        /// Id of the batch selected in batchListBox; zero or below means none, and ListViewDragDrop
        /// refuses drops in that case. BatchListSelectedIndexChanged sets it, and LoadBatchList
        /// resets it to zero.
        /// </summary>
        private static long activeBatchId = 0;
        /// <summary>
        /// Opened once in ConnectToDatabase and used by every database call on the page. Each new
        /// instance opens a new connection and assigns it here.
        /// </summary>
        private static SQLiteConnection conn;

        /// <summary>
        /// Static so the static LoadBatchList can refill it. It holds BackupBatch objects, not
        /// strings.
        /// </summary>
        private static ListBox batchListBox;
        private System.Windows.Forms.ListView listView;
        /// <summary>
        /// Holds one image per list view item in the same order, so each item's ImageIndex equals
        /// its own position in the list.
        /// </summary>
        private ImageList imageList;

        private Label batchTitleLabel;
        /// <summary>
        /// These buttons are static so LoadBatchList and BatchListSelectedIndexChanged can switch
        /// their Enabled state together.
        /// </summary>
        private static Button exportBatchButton;
        private static Button addFilesButton;
        private static Button addFolderButton;
        private static Button createBatchButton;
        private static Button removeBatchButton;
        private static Button editBatchButton;
        private static Button removeFilesButton;

        /// <summary>
        /// Read-only text boxes that show the selected batch; LoadBatchData fills all four.
        /// </summary>
        private TextBox titleTextBox;
        private TextBox dateTextBox;
        private TextBox descriptionTextBox;
        private TextBox notesTextBox;

        public BackupTabPage()
        {
            this.Text = "Backup";
            this.Name = "Backup";

            // Layout must come first, because ConnectToDatabase only opens the database and
            // creates the tables. If it fails, it reports the error and asks the application to
            // exit.
            BuildLayout();
            ConnectToDatabase();
        }

        /// <summary>
        /// The batch list stays empty until a patient is set here, and loading it also clears the
        /// active batch. The files, title and details of the previous patient's batch are cleared
        /// too.
        /// </summary>
        public void SetActivePatientId(long id)
        {
            activePatientId = id;
            LoadBatchList();
            listView.Items.Clear();
            batchTitleLabel.Text = "";
            // A fresh BackupBatch routes the clearing of the four detail boxes through
            // LoadBatchData, with a null Date replaced by an empty string before formatting.
            LoadBatchData(new BackupBatch());
        }

        private void BuildLayout()
        {
            // Base 8-point font for the page; the batch list and the title label set larger sizes
            // of their own.
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)8.0, System.Drawing.FontStyle.Regular);
            MakeListBoxes();
            MakeButtons();
            MakeFields();
        }

        /**
         * Loads the Batches of the active patient into the ListBox
         */
        public static void LoadBatchList()
        {
            // Resetting the batch id to 0 makes ListViewDragDrop refuse files until a batch is selected
            // again. BatchListSelectedIndexChanged sets it back.
            activeBatchId = 0;
            // Clearing before the refill stops repeated calls from showing each batch twice.
            batchListBox.Items.Clear();
            try
            {
                // If the query throws, a message box reports it and the list stays empty, but the
                // button states below are still reset.
                List<BackupBatch> batches = BackupBatch.GetAllByPatientId(conn, activePatientId);
                foreach (BackupBatch batch in batches)
                {
                    batchListBox.Items.Add(batch);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in BackupTabPage.LoadBatchList(): " + ex.Message);
            }

            // After a reload nothing is selected, so only Create Batch stays usable until a batch
            // is picked again.
            exportBatchButton.Enabled = false;
            addFilesButton.Enabled = false;
            addFolderButton.Enabled = false;
            createBatchButton.Enabled = true;
            removeBatchButton.Enabled = false;
            removeFilesButton.Enabled = false;
            editBatchButton.Enabled = false;
        }

        private void MakeListBoxes()
        {
            batchListBox = new System.Windows.Forms.ListBox();
            batchListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)10.0, System.Drawing.FontStyle.Regular);
            batchListBox.SelectionMode = SelectionMode.One;
            batchListBox.ScrollAlwaysVisible = true;
            batchListBox.Size = new Size(200, 200);
            batchListBox.Location = new Point(20, 40);
            // DisplayMember makes the list show each batch's Title, while SelectedItem still
            // returns the whole BackupBatch that the handlers cast and read Id from.
            batchListBox.DisplayMember = "Title";
            batchListBox.SelectedIndexChanged += new EventHandler(BatchListSelectedIndexChanged);
            this.Controls.Add(batchListBox);

            listView = new System.Windows.Forms.ListView();
            listView.Location = new Point(280, 40);
            listView.Size = new Size(380, 450);
            // Without AllowDrop the control never raises DragEnter or DragDrop. Without the Effect
            // that ListViewDragEnter sets, the drop is refused.
            listView.AllowDrop = true;
            listView.DragEnter += new DragEventHandler(ListViewDragEnter);
            listView.DragDrop += new DragEventHandler(ListViewDragDrop);
            listView.MouseDoubleClick += new MouseEventHandler(ListViewDoubleClicked);
            imageList = new ImageList();
            // Thumbnails are made at up to 128x128, and the ImageList scales each one to this
            // 64x64 size when it is added.
            imageList.ImageSize = new Size(64, 64);
            // Both views share one ImageList, so items keep their icons whichever View mode is
            // set.
            listView.SmallImageList = imageList;
            listView.LargeImageList = imageList;
            this.Controls.Add(listView);
        }

        /// <summary>
        /// Imports a folder depth-first. The files directly inside it are added first under one
        /// progress window, then each subfolder is processed by a recursive call. Files are stored
        /// by name only under the active batch, so the folder structure is not kept. The list view
        /// is not refreshed here, so callers run LoadImageList afterwards.
        /// </summary>
        private void ProcessDragDropFolder(string sDir)
        {
            try
            {
                var files = Directory.GetFiles(sDir);
                // A folder with no files of its own shows no progress window, but its subfolders
                // are still visited.
                if (files.Length > 0)
                {
                    ProgressForm pf = new ProgressForm();
                    pf.Show();
                    pf.SetMaxSteps(files.Length);
                    foreach (string f in Directory.GetFiles(sDir))
                    {
                        System.Diagnostics.Debug.WriteLine(f);
                        AddFile(f);
                        pf.Step(f);
                    }
                    pf.Dispose();
                }
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    // Each subfolder has its own try block, so an exception inside it is reported
                    // there and the loop here goes on with the next subfolder.
                    ProcessDragDropFolder(d);
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void ListViewDragEnter(object sender, DragEventArgs evt)
        {
            // Only file-system drops are accepted; any other data gets None, so the cursor shows
            // no-drop and DragDrop is not raised.
            if (evt.Data.GetDataPresent(DataFormats.FileDrop))
            {
                evt.Effect = DragDropEffects.All;
            }
            else
            {
                evt.Effect = DragDropEffects.None;
            }
        }
        

        private void ListViewDragDrop(object sender, DragEventArgs evt)
        {
            // Files can only be stored under a batch; activeBatchId is zero right after
            // LoadBatchList until a batch is clicked.
            if (activeBatchId <= 0)
            {
                MessageBox.Show("There is no active Batch, please select one from the list");
                return;
            }

            try
            {
                // FileDrop data is an array of full paths, one per dropped file or folder. Passing
                // false asks for that format without conversion.
                var files = (string[])evt.Data.GetData(DataFormats.FileDrop, false);
                if (files != null && files.Length > 0)
                {
                    // First Check to see if this is a directory or a file, because a user may have dragged in 1 or more files or a folder
                    FileAttributes attr = File.GetAttributes(files[0]);
                    // A single dropped folder is imported directly. Otherwise each entry is checked
                    // on its own, so files and folders can be mixed.
                    if (files.Length == 1 && (attr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // We support dragged folders
                        ProcessDragDropFolder(files[0]);
                    }
                    else
                    {
                        // This block of code is for dragged in multiple files at once
                        for (int i = 0; i < files.Length; i++)
                        {
                            // In the mixed case each path is tested again, so a folder among
                            // several dropped files is still imported recursively.
                            attr = File.GetAttributes(files[i]);
                            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                // We support dragged folders
                                ProcessDragDropFolder(files[i]);
                            }
                            else
                            {
                                // Plain files in a multi-item drop are added without a progress
                                // window.
                                AddFile(files[i]);
                            }
                        }
                    }
                }
                // The view is rebuilt from the database, not patched, so it also shows every file
                // just inserted. This runs even if the drop carried no paths.
                LoadImageList();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads the whole file, copies its name, full path, size, times and read-only flag into a
        /// BackupBlob together with the bytes, and inserts it under the current activeBatchId.
        /// Unreadable files (ReadFile returns null after reporting) and zero-byte files are skipped
        /// without any message. The view is not refreshed here.
        /// </summary>
        private void AddFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                MessageBox.Show("Error in BackupTabPage.AddFile() - filePath is empty");
                return;
            }

            try
            {
                byte[] bytes = ReadFile(filePath);
                if (bytes == null || bytes.Length <= 0)
                {
                    return;
                }

                var fi = new FileInfo(filePath);
                var backupBlob = new BackupBlob();
                backupBlob.Extension = GetFileExtension(fi);
                // The batch id is read at call time, so all files from one import go to the batch
                // that was active when it began.
                backupBlob.BatchId = activeBatchId;
                backupBlob.FileName = fi.Name;
                // Times and the read-only flag are stored as ToString text in the current
                // culture's format, not as numbers.
                backupBlob.CreationDate = fi.CreationTime.ToString() ?? "";
                backupBlob.FullName = fi.FullName;
                backupBlob.IsReadOnly = fi.IsReadOnly.ToString() ?? "";
                backupBlob.LastAccessTime = fi.LastAccessTime.ToString() ?? "";
                backupBlob.Length = fi.Length;
                backupBlob.Blob = bytes;
                BackupBlob.Insert(conn, backupBlob);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the extension with its leading dot, lower-cased, for example "Scan.JPG" gives
        /// ".jpg". A name without an extension gives an empty string, and so does an exception,
        /// after it is reported.
        /// </summary>
        private string GetFileExtension(FileInfo fi)
        {
            string extension = string.Empty;
            try
            {
                extension = fi.Extension;
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.ToLower();
                }
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return extension;
        }

        /// <summary>
        /// Rebuilds the list view for activeBatchId. It lists the rows without their blobs, then
        /// GetFileThumbnail fetches each file's bytes one at a time, so only one file's contents is
        /// held while its thumbnail is made. A progress window steps once per file.
        /// </summary>
        private void LoadImageList()
        {
            try
            {
                ProgressForm pf = new ProgressForm();
                pf.Show();
                // Items and images are both cleared before the refill, so the index pairing
                // between them starts again at zero.
                listView.Items.Clear();
                imageList.Images.Clear();
                // BeginUpdate stops the list from redrawing after each Add until EndUpdate below.
                listView.BeginUpdate();

                System.Drawing.Image image = null;
                List<BackupBlob> backupBlobs = BackupBlob.GetAllByBatchIdWithoutBlob(conn, activeBatchId);
                pf.SetMaxSteps(backupBlobs.Count);
                foreach (BackupBlob f in backupBlobs)
                {
                    pf.Step(f.FileName);

                    image = GetFileThumbnail(f);

                    // A file without a thumbnail gets a blank image, so the two lists stay in step.
                    imageList.Images.Add(image ?? new Bitmap(1, 1));

                    // After the Add above the count is at least 1, so the index is that of the
                    // image just added; for the third file the count is 3 and the item gets image
                    // 2.
                    int iconIndex = 0;
                    int imageCount = imageList.Images.Count;
                    if (imageCount > 0)
                    {
                        iconIndex = imageCount - 1;
                    }

                    var listViewItem = new ListViewItem();
                    listViewItem.Text = f.FileName;
                    // The BackupBlob in Tag is how double-click and Remove find the row Id of a
                    // clicked item.
                    listViewItem.Tag = f;
                    listViewItem.ImageIndex = iconIndex;
                    listView.Items.Add(listViewItem);
                }
                listView.EndUpdate();
                pf.Dispose();
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Copies one batch's fields into the read-only boxes; Date goes through
        /// Database.FormatDate, with null turned into an empty string first.
        /// </summary>
        private void LoadBatchData(BackupBatch batch)
        {
            titleTextBox.Text = batch.Title;
            notesTextBox.Text = batch.Notes;
            dateTextBox.Text = Database.FormatDate(batch.Date ?? "");
            descriptionTextBox.Text = batch.Description;
        }

        /// <summary>
        /// Runs on every selection change. SelectedItem is null when the selection is cleared, for
        /// example by Items.Clear in LoadBatchList, and the handler then changes nothing.
        /// </summary>
        private void BatchListSelectedIndexChanged(object sender, EventArgs evt)
        {
            BackupBatch b = (BackupBatch)batchListBox.SelectedItem;
            if (b == null)
            {
                return;
            }
            // The id must be set before LoadImageList, which loads files by activeBatchId.
            activeBatchId = b.Id;
            string title = "Batch: " + b.Title;
            batchTitleLabel.Text = title;
            LoadImageList();
            LoadBatchData(b);
            // With a batch selected, every file and batch action becomes available; LoadBatchList
            // turns them off again.
            exportBatchButton.Enabled = true;
            addFilesButton.Enabled = true;
            addFolderButton.Enabled = true;
            createBatchButton.Enabled = true;
            removeBatchButton.Enabled = true;
            removeFilesButton.Enabled = true;
            editBatchButton.Enabled = true;
        }

        /**
         * This will export all the files contained under the selected batch and place them in a folder under the user's Desktop
         */
        private void ExportBatchButtonClicked(object sender, EventArgs evt)
        {
            // Nothing is written unless the user confirms this prompt.
            if (Util.AreYouSure("Are you sure?  The export will create a folder named \"ObmeLioExport_###\" "+
                "on the Desktop for the exported batch. You may have to refresh the Desktop to see the folder"))
            {
                try
                {
                    // Next(1000) returns 0 to 999, so the folder is named like
                    // "ObmeLioExport_427". If that folder already exists, CreateDirectory
                    // leaves it as is and the files go into it.
                    Random rnd = new Random();
                    int folderNumber = rnd.Next(1000);
                    string pathFolderName = "ObmeLioExport_" + folderNumber;

                    // USERPROFILE is the current user's home folder; the Desktop folder is taken
                    // to be directly under it.
                    var userProfilePath = Environment.GetEnvironmentVariable("USERPROFILE");
                    System.Diagnostics.Debug.WriteLine("ExportBatchButtonClicked() : " + userProfilePath);
                    
                    // Windows file APIs accept the forward slashes, and the result is
                    // %USERPROFILE%/Desktop/ObmeLioExport_NNN.
                    var desktopPath = @String.Format("{0}/Desktop/{1}", userProfilePath, pathFolderName);

                    // Rows come without their blobs; each file's bytes are fetched by Id inside
                    // the loop, so only one file's contents is in memory at a time.
                    List<BackupBlob> backupBlobs = BackupBlob.GetAllByBatchIdWithoutBlob(conn, activeBatchId);

                    Directory.CreateDirectory(desktopPath);

                    ProgressForm pf = new ProgressForm();
                    pf.SetMaxSteps(backupBlobs.Count);
                    pf.Show();
                    foreach (BackupBlob f in backupBlobs)
                    {
                        byte[] bytes = BackupBlob.GetFileBlobById(conn, f.Id);
                        // Files are written by their stored names, and WriteAllBytes overwrites,
                        // so with two files of the same name in a batch only the one written last
                        // remains.
                        File.WriteAllBytes(desktopPath + "/" + f.FileName, bytes);
                        pf.Step(f.FileName);
                    }
                    pf.Dispose();
                }
                catch (Exception ex)
                {
                    Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        private void EditBatchButtonClicked(object sender, EventArgs evt)
        {
            // SelectedIndex is -1 when nothing is selected, and the click then does nothing.
            int aIndex = batchListBox.SelectedIndex;
            if (aIndex != -1)
            {
                BackupBatch batch = (BackupBatch)batchListBox.SelectedItem;
                // The form gets the connection, the patient and the batch Id to edit;
                // CreateBatchButtonClicked passes 0 in that last place.
                AddBackupBatchForm frm = new AddBackupBatchForm(conn, activePatientId, batch.Id);
                // ShowDialog blocks until the form closes, and a modal form is not disposed on
                // close, hence the explicit Dispose.
                frm.ShowDialog();
                frm.Dispose();
            }
        }

        private void CreateBatchButtonClicked(object sender, EventArgs evt)
        {
            // Same dialog as Edit, but with 0 where Edit passes the selected batch's Id.
            AddBackupBatchForm frm = new AddBackupBatchForm(conn, activePatientId, 0);
            frm.ShowDialog();
            frm.Dispose();
        }

        /**
         * Contains all the fields that display data about the batch like Date and Title
         */
        private void MakeFields()
        {
            // The title label is placed above the list view and is filled with "Batch: " and the
            // title when a batch is selected.
            batchTitleLabel = new System.Windows.Forms.Label();
            batchTitleLabel.Location = new Point(350, 10);
            batchTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)14.0, System.Drawing.FontStyle.Bold);
            batchTitleLabel.Width = 300;
            this.Controls.Add(batchTitleLabel);

            Label dragAndDropLabel = new System.Windows.Forms.Label();
            dragAndDropLabel.Text = "Drag and Drop files or folders";
            dragAndDropLabel.Location = new Point(400, 495);
            dragAndDropLabel.Width += 100;
            this.Controls.Add(dragAndDropLabel);


            // Rows are stacked 40 px apart from y=320 under the batch list, so Title, Created,
            // Desc and Notes sit at y 320, 360, 400 and 440. Labels start at x=10 and boxes at
            // x=80.
            int y = 320;
            int x = 10;
            int fieldStart = 80;
            int labelWidth = 50;
            Label titleLabel = new System.Windows.Forms.Label();
            titleLabel.Text = "Title";
            titleLabel.Location = new Point(x, y);
            titleLabel.Width = labelWidth;
            this.Controls.Add(titleLabel);

            titleTextBox = new System.Windows.Forms.TextBox();
            titleTextBox.Location = new Point(fieldStart, y);
            // The detail boxes only display the selected batch and are not saved back.
            titleTextBox.ReadOnly = true;
            this.Controls.Add(titleTextBox);
            y += 40;

            Label dateLabel = new Label();
            dateLabel.Text = "Created";
            dateLabel.Width = labelWidth;
            dateLabel.Location = new Point(x, y);
            this.Controls.Add(dateLabel);

            dateTextBox = new TextBox();
            dateTextBox.Location = new Point(fieldStart, y);
            dateTextBox.ReadOnly = true;
            dateTextBox.Width += 40;
            this.Controls.Add(dateTextBox);
            y += 40;

            Label descLabel = new Label();
            descLabel.Text = "Desc";
            descLabel.Width = labelWidth;
            descLabel.Location = new Point(x, y);
            this.Controls.Add(descLabel);

            descriptionTextBox = new TextBox();
            descriptionTextBox.ReadOnly = true;
            descriptionTextBox.Width += 50;
            descriptionTextBox.Location = new Point(fieldStart, y);
            this.Controls.Add(descriptionTextBox);
            y += 40;

            Label notesLabel = new Label();
            notesLabel.Text = "Notes";
            notesLabel.Width = labelWidth;
            notesLabel.Location = new Point(x, y);
            this.Controls.Add(notesLabel);

            notesTextBox = new TextBox();
            notesTextBox.Location = new Point(fieldStart, y);
            notesTextBox.ReadOnly = true;
            notesTextBox.ScrollBars = ScrollBars.Vertical;
            notesTextBox.WordWrap = true;
            notesTextBox.Size = new Size(170, 70);
            // Only a multiline TextBox takes the 70 px height set above; a single-line box keeps a
            // height fixed by its font.
            notesTextBox.Multiline = true;
            this.Controls.Add(notesTextBox);
        }

        private void MakeButtons()
        {
            // Each button gets its image selector and caption from
            // UserInterface.GetIconizedButton, then a Click handler and a place. File buttons sit
            // in a row under the list view at y=520, and batch buttons under the batch list at
            // y=250.
            exportBatchButton = UserInterface.GetIconizedButton((int)UserInterface.ButtonType.Export, "Export Files");
            exportBatchButton.Click += ExportBatchButtonClicked;
            exportBatchButton.Location = new Point(290, 520);
            this.Controls.Add(exportBatchButton);

            addFilesButton = UserInterface.GetIconizedButton(5, "Add Files");
            addFilesButton.Click += new EventHandler(AddFilesButtonClicked);
            addFilesButton.Location = new Point(390, 520);
            this.Controls.Add(addFilesButton);

            addFolderButton = UserInterface.GetIconizedButton(7, "Add Folder");
            addFolderButton.Click += new EventHandler(AddFolderButtonClicked);
            addFolderButton.Location = new Point(490, 520);
            this.Controls.Add(addFolderButton);

            removeFilesButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Remove FIle(s)");
            removeFilesButton.Click += new EventHandler(RemoveBackupBlobButtonClicked);
            removeFilesButton.Location = new Point(590, 520);
            this.Controls.Add(removeFilesButton);

            removeBatchButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
            removeBatchButton.Click += new EventHandler(RemoveBatchButtonClicked);
            removeBatchButton.Location = new Point(35, 250);
            this.Controls.Add(removeBatchButton);

            editBatchButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
            editBatchButton.Click += new EventHandler(EditBatchButtonClicked);
            editBatchButton.Location = new Point(93, 250);
            this.Controls.Add(editBatchButton);

            createBatchButton = UserInterface.GetIconizedButton(6, "Create Batch");
            createBatchButton.Click += new EventHandler(CreateBatchButtonClicked);
            createBatchButton.Location = new Point(150, 250);
            this.Controls.Add(createBatchButton);
        }

        /// <summary>
        /// There is no activeBatchId check here, because this button is only enabled after
        /// BatchListSelectedIndexChanged has set a batch.
        /// </summary>
        private void AddFilesButtonClicked(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                if (fileDialog.FileNames != null)
                {
                    ProgressForm pf = new ProgressForm();
                    // The progress window steps once per chosen file, so its maximum is the number
                    // of names picked.
                    pf.SetMaxSteps(fileDialog.FileNames.Length);
                    pf.Show();
                    for (int i = 0; i < fileDialog.FileNames.Length; i++)
                    {
                        AddFile(fileDialog.FileNames[i]);
                        pf.Step(fileDialog.FileNames[i]);
                    }
                    pf.Dispose();
                }
                else
                {
                    AddFile(fileDialog.FileName);
                }
                // After the files are inserted, the view is reloaded from the database so they
                // show up.
                LoadImageList();
            }
        }

        /**
         * Lets you remove a batch
         */
        private void RemoveBatchButtonClicked(object sender, EventArgs evt)
        {
            // The batch is only deleted after the user confirms.
            if (!Util.AreYouSure())
            {
                return;
            }
            try
            {
                int aIndex = batchListBox.SelectedIndex;
                BackupBatch batch = (BackupBatch)batchListBox.SelectedItem;
                if (batch != null)
                {
                    // The row is deleted by Id, then the entry is removed from the list box at the
                    // index it was selected at.
                    BackupBatch.DeleteById(conn, batch.Id);
                    batchListBox.Items.RemoveAt(aIndex);
                }
                listView.Items.Clear();
                // LoadBatchList refills the list from the database anyway, resets activeBatchId to
                // zero and disables the batch-specific buttons again.
                LoadBatchList();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /**
         * This allows the user to pick a directory to import into the FileBank
         */
        private void AddFolderButtonClicked(object sender, EventArgs evt)
        {
            // Imports the chosen folder and all its subfolders through the same path as a dropped
            // folder. The button is only enabled while a batch is selected.
            var folder = new FolderBrowserDialog();
            var result = folder.ShowDialog();
            if (result == DialogResult.OK)
            {
                string folderPath = folder.SelectedPath;
                ProcessDragDropFolder(folderPath);
                LoadImageList();
            }
        }

        /// <summary>
        /// Returns the whole file's contents, or null after reporting any read error; AddFile
        /// treats null as a file to skip.
        /// </summary>
        private byte[] ReadFile(string path)
        {
            byte[] bytes = null;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return bytes;
        }

        /// <summary>
        /// Opens a stored file by fetching its bytes with the Id kept in the item's Tag and passing
        /// them to WriteFileToTempDirAndStartProcess.
        /// </summary>
        private void ListViewDoubleClicked(object sender, EventArgs evt)
        {
            ListViewItem item = listView.SelectedItems[0];
            if (item != null)
            {
                BackupBlob f = (BackupBlob)item.Tag;
                if (f != null)
                {
                    byte[] bytes = BackupBlob.GetFileBlobById(conn, f.Id);
                    WriteFileToTempDirAndStartProcess(f.FileName, bytes);
                }
            }
        }

        /// <summary>
        /// Writes the bytes into the temp folder under the stored file name and hands that path to
        /// Process.Start. An empty byte array writes nothing.
        /// </summary>
        private void WriteFileToTempDirAndStartProcess(string fileName, byte[] bytes)
        {
            if (bytes.Length <= 0)
            {
                return;
            }

            try
            {
                // GetTempPath returns a path ending with a separator, so the name can be appended
                // directly.
                string tempFilePath = Path.GetTempPath() + fileName;
                if (File.Exists(tempFilePath))
                {
                    // An existing file is deleted first: FileMode.OpenOrCreate would otherwise
                    // keep the tail of a longer old file after the new bytes.
                    File.Delete(tempFilePath);
                }
                System.Diagnostics.Debug.WriteLine("Temp File Path to write to: " + tempFilePath);
                FileStream aFile = new FileStream(tempFilePath, FileMode.OpenOrCreate);
                for (int i = 0; i < bytes.Length; i++)
                {
                    aFile.WriteByte(bytes[i]);
                }
                aFile.Flush();
                aFile.Close();
                aFile.Dispose();
                System.Diagnostics.Debug.WriteLine("STARTING PROCESS ON: " + tempFilePath);
                System.Diagnostics.Process.Start(tempFilePath);
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// A file counts as an image if GDI+ can decode its bytes; any exception gives false. The
        /// decoded image is discarded, and MakeThumbnailFromBytes decodes the bytes again.
        /// </summary>
        private static bool IsImageFile(byte[] bytes)
        {
            try
            {
                System.Drawing.Image.FromStream(new MemoryStream(bytes));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /**
         * Used by MakeThumbnailFromBytes to adjust the scale of an image without destroying it
         */
        private static RectangleF ScaleRect(RectangleF source_rect, RectangleF dest_rect)
        {
            // See if the aspect ratios match.
            float source_aspect = source_rect.Width / source_rect.Height;
            float dest_width = dest_rect.Width;
            float dest_height = dest_rect.Height;
            float dest_aspect = dest_width / dest_height;
            // Fits the source inside the destination with its aspect ratio kept, centred. For a
            // 400x200 source in 128x128, the aspect is 2, which is not less than 1, so the height
            // becomes 128/2 = 64 and y = (128-64)/2 = 32, giving (0, 32, 128, 64). A 200x400
            // source gives (32, 0, 64, 128).
            if (source_aspect < dest_aspect)
            {

                // The source is less wide than the destination. Fit its height.
                dest_width = dest_height * source_aspect;
            }
            else
            {
                // The source is wider than the destination. Fit its width.
                dest_height = dest_width / source_aspect;
            }

            // Calculate the destination position.
            float x = dest_rect.Left + (dest_rect.Width - dest_width) / 2f;
            float y = dest_rect.Top + (dest_rect.Height - dest_height) / 2f;

            // Return the new destination rectangle.
            return new RectangleF(x, y, dest_width, dest_height);
        }

        /**
         * This will take the image bytes and return an System.Drawing.Image object
         */
        private static System.Drawing.Image GetImageFromBytes(byte[] bytes)
        {
            // The stream is left open because an Image made by Image.FromStream needs its stream
            // for as long as the image is used.
            Stream dbBlobStream = new MemoryStream(bytes);
            System.Drawing.Image image = System.Drawing.Image.FromStream(dbBlobStream);
            return image;
        }

        /**
         * Makes a smaller (thumbnail) version of an actual image and returns a System.Drawing.Image of the thumbnail
         */
        private static System.Drawing.Image MakeThumbnailFromBytes(byte[] bytes, float width, float height)
        {
            // Returns null after reporting any failure; LoadImageList puts a 1x1 bitmap in place
            // of a null.
            System.Drawing.Image thumbnail = null;
            try
            {
                System.Drawing.Image image = GetImageFromBytes(bytes);

                // Make a rectangle to hold the whole image.
                float image_width = (float)image.Width;
                float image_height = (float)image.Height;
                RectangleF source_rect = new RectangleF(
                    0f, 0f,
                    image_width, image_height);

                // Make a rectangle to hold the thumbnail.
                RectangleF dest_rect = new RectangleF(0f, 0f,
                    width, height);

                // Scale the image's thumbnail.
                RectangleF new_rect = ScaleRect(source_rect, dest_rect);
                // Only the scaled size is used: the thumbnail is drawn at the origin with no
                // centring offset, and the float sizes are truncated to whole pixels.
                Rectangle thumb_rect = new Rectangle(0, 0,
                    (int)new_rect.Width, (int)new_rect.Height);
                thumbnail = ResizeImage(image, thumb_rect,
                    (int)new_rect.Width, (int)new_rect.Height);
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return thumbnail;
        }

        /**
         * Takes a System.Drawing.Image and rescales it to the desired width and height
         */
        public static Bitmap ResizeImage(System.Drawing.Image image, Rectangle thumbRect, int width, int height)
        {
            // The new bitmap takes the source's DPI so the resolution metadata of the resized
            // image matches the original.
            Bitmap bmp = new Bitmap(width, height);
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(bmp))
            {
                // SourceCopy overwrites pixels instead of blending them, and the other settings
                // ask GDI+ for its high-quality filtering while scaling.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // Clamp wrap mode sets how pixels past the source's edge are sampled while the
                    // whole source rectangle is scaled into thumbRect.
                    wrapMode.SetWrapMode(WrapMode.Clamp);
                    graphics.DrawImage(image, thumbRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return bmp;
        }
        /**
         * This will either look in the blob to make a small thumbnail if it is an image file,
         * or if it is not an image file return a default file image depending on extension
         */
        private static System.Drawing.Image GetFileThumbnail(BackupBlob backupBlob)
        {
            // Fetches the full blob by Id. Decodable bytes get a thumbnail of at most 128x128, and
            // anything else gets Util's image for its stored lower-case extension. On any
            // exception it reports and returns null.
            System.Drawing.Image image = null;
            try
            {
                byte[] bytes = BackupBlob.GetFileBlobById(conn, backupBlob.Id);

                bool isImage = IsImageFile(bytes);
                var fileExt = backupBlob.Extension;
                if (isImage)
                {
                    image = MakeThumbnailFromBytes(bytes, 128, 128);
                }
                else
                {
                    // Not An Image so display a generic image for the file type
                    image = Util.GetFileImageByExtension(fileExt);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return image;
        }

        /**
         * Connects to the database
         */
        private void ConnectToDatabase()
        {
            // The database lives in an application folder under APPDATA. CreateDirectory does
            // nothing if that folder already exists, and opening the connection gives a database
            // file at the path below.
            try
            {
                // Connect to the database
                var userProfilePath = Environment.GetEnvironmentVariable("APPDATA");

                // Create a new folder to hold the database and image files
                Directory.CreateDirectory(@String.Format("{0}\\ObmeLio", userProfilePath));

                string dataSource = @String.Format("Data Source={0}\\{1}", userProfilePath, @"ObmeLio\obmelio_file_bank.db");
                conn = new SQLiteConnection(dataSource);
                conn.Open();
                // CreateTable is called for both tables on every start, so the blob and batch
                // tables are in place before any query runs.
                BackupBlob.CreateTable(conn);
                BackupBatch.CreateTable(conn);

                var tb = new BackupBatch();
                tb.PatientId = 14;
                tb.Title = "Test Batch 4";
                tb.Notes = "Here are some notes";
                tb.Date = DateTime.Now.Ticks.ToString() ?? "";
                tb.Description = "Here is the description";
            }
            catch (Exception ex)
            {
                // Without a connection the page cannot work, so after reporting the error the
                // whole application is asked to exit.
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
                Application.Exit();
            }
        }

        /// <summary>
        /// Deletes each selected file from the database after one confirmation for the whole
        /// selection. Rows are removed from the view directly, without reloading it.
        /// </summary>
        private void RemoveBackupBlobButtonClicked(object sender, EventArgs evt)
        {
            if (!Util.AreYouSure())
            {
                return;
            }
            foreach (ListViewItem item in listView.SelectedItems)
            {
                if (item != null)
                {
                    BackupBlob f = (BackupBlob)item.Tag;
                    if (f != null)
                    {
                        // The database row is deleted by the Id from the item's Tag before the
                        // item is removed from the view.
                        BackupBlob.DeleteById(conn, f.Id);
                        int index = listView.SelectedIndices[0];
                        listView.Items.RemoveAt(index);
                    }
                }
            }
        }
    }
}
