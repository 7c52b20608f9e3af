/*
 * Shows one patient's scrapbooks in a list box and the files stored for the selected scrapbook as
 * thumbnails in a list view, keeping every added file as a database blob through ObmeLio.conn.
 * SetActivePatientId fills the list, and selecting a scrapbook sets activeScrapbookId and calls
 * LoadImageList to rebuild the view. Drag and drop, Add Files and Add Folder all pass each path
 * through AddFile, ReadFile and InsertScrapbookBlobFile, then reload the view. Double-clicking a
 * file either opens the note form or writes the blob to the temp folder and opens it. The controls
 * and both ids are static, so the static loaders share them, and they only work after a page has
 * been constructed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLio
{
  /// <summary>
  /// A page's layout is built once in its constructor, and a later construction replaces the static
  /// controls that LoadScrapbookList and LoadImageList work on.
  /// </summary>
  class ScrapbookTabPage : TabPage
  {
    /// <summary>
    /// Side length in pixels of each thumbnail cell; the image list size, the largest thumbnail and
    /// the black backing square all use it, so changing it changes all three together.
    /// </summary>
    const int IMAGE_SIZE = 255;

    /// <summary>
    /// Patient whose scrapbooks are listed; only SetActivePatientId sets it, and it is zero until
    /// then. It is passed to GetAllByPatientId and to AddScrapbookForm.
    /// </summary>
    static long activePatientId = 0;
    /// <summary>
    /// Static so that the static LoadScrapbookList and LoadImageList can reach these controls
    /// without an instance.
    /// </summary>
    static ListView listView = null;
    static ImageList imageList = null;
    static ListBox scrapbookListBox = null;
    /// <summary>
    /// Id of the scrapbook whose files are shown. It is set when a list entry is selected and reset
    /// to zero by LoadScrapbookList. New blobs are stored under it, and LoadImageList reads blobs
    /// by it.
    /// </summary>
    static long activeScrapbookId = 0;
    static Button removeScrapbookButton = null;
    static Button removeScrapbookBlobButton = null;
    static Button addScrapbookButton = null;
    static Button addNoteButton = null;
    static Button addFilesButton = null;
    static Button addFolderButton = null;
    static Button editScrapbookButton = null;

    /// <summary>
    /// Per-instance detail controls filled by LoadScrapbookData; the text boxes are all created
    /// read-only in MakeFields.
    /// </summary>
    Label scrapbookTitleLabel = new Label();
    TextBox titleTextBox = null;
    TextBox entryDateTextBox = null;
    TextBox categoryTextBox = null;
    TextBox descriptionTextBox = null;
    TextBox notesTextBox = null;

    public ScrapbookTabPage()
    {
      this.Text = "ScrapBook";

      BuildLayout();
      ObmeLio.SetTheme(this);
    }

    public void SetActivePatientId(long id)
    {
      // LoadScrapbookList also resets the active scrapbook to none. The file view, title and
      // details are cleared too, so nothing of the previous patient's scrapbook carries over.
      activePatientId = id;
      LoadScrapbookList();
      listView.Items.Clear();
      scrapbookTitleLabel.Text = "";
      LoadScrapbookData(new Scrapbook());
    }

    private void BuildLayout()
    {
      // Set before any child control is added, so children that set no font of their own inherit
      // this one.
      this.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);

      MakeFields();
      MakeButtons();

      // The relative path resolves against the process's working directory, and Image.FromFile
      // throws if the file is absent. This must run after MakeButtons, which creates the button.
      Image myImage = Image.FromFile("./icons/trash.jpg");
      removeScrapbookBlobButton.Image = myImage;
    }

    private void MakeFields()
    {
      // Fixed pixel layout: the scrapbook list sits at the left, the file view at x 280, and the
      // detail fields are stacked below the list from y 315.
      scrapbookTitleLabel.Location = new Point(350, 10);
      scrapbookTitleLabel.Font = new Font("Microsoft Sans Serif", 14, FontStyle.Bold);
      scrapbookTitleLabel.Width = 300;
      this.Controls.Add(scrapbookTitleLabel);

      scrapbookListBox = new ListBox();
      scrapbookListBox.SelectionMode = SelectionMode.One;
      scrapbookListBox.ScrollAlwaysVisible = true;
      scrapbookListBox.Size = new Size(200, 200);
      scrapbookListBox.Location = new Point(20, 40);
      // The list box shows each Scrapbook's Title, but the item itself stays a Scrapbook, so the
      // handlers can cast SelectedItem back to it.
      scrapbookListBox.DisplayMember = "Title";
      scrapbookListBox.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
      scrapbookListBox.SelectedIndexChanged += new EventHandler(ScrapbookListSelectedIndexChanged);
      this.Controls.Add(scrapbookListBox);

      listView = new ListView();
      listView.Location = new Point(280, 40);
      listView.Size = new Size(380, 450);
      // Drops need AllowDrop and a DragEnter handler that sets an effect; without both, DragDrop
      // never fires.
      listView.AllowDrop = true;
      listView.DragEnter += new DragEventHandler(ListViewDragEnter);
      listView.DragDrop += new DragEventHandler(ListViewDragDrop);
      listView.MouseDoubleClick += new MouseEventHandler(ListViewDoubleClicked);

      imageList = new ImageList();
      imageList.ImageSize = new Size(IMAGE_SIZE, IMAGE_SIZE);
      // Both image lists point at the same list, so thumbnails show in any view mode. Each item's
      // ImageIndex is a position in this list.
      listView.SmallImageList = imageList;
      listView.LargeImageList = imageList;

      this.Controls.Add(listView);

      Label dragAndDropLabel = new Label();
      dragAndDropLabel.Text = "Drag and Drop files or folders";
      dragAndDropLabel.Location = new Point(400, 495);
      dragAndDropLabel.Width += 100;
      this.Controls.Add(dragAndDropLabel);

      // Rows are 40 px apart, so title, created, category, description and notes sit at y 315,
      // 355, 395, 435 and 475.
      int offsetY = 315;
      int x = 10;
      int fieldStart = 80;
      int labelWidth = 50;

      Label titleLabel = new Label();
      titleLabel.Text = "Title";
      titleLabel.Location = new Point(x, offsetY);
      titleLabel.Width = labelWidth;
      this.Controls.Add(titleLabel);
      titleTextBox = new TextBox();
      titleTextBox.Location = new Point(fieldStart, offsetY);
      // The detail fields only display data; scrapbooks are changed through AddScrapbookForm.
      titleTextBox.ReadOnly = true;
      this.Controls.Add(titleTextBox);

      offsetY += 40;
      Label entryDateLabel = new Label();
      entryDateLabel.Text = "Created";
      entryDateLabel.Width = labelWidth;
      entryDateLabel.Location = new Point(x, offsetY);
      this.Controls.Add(entryDateLabel);
      entryDateTextBox = new TextBox();
      entryDateTextBox.Location = new Point(fieldStart, offsetY);
      entryDateTextBox.ReadOnly = true;
      entryDateTextBox.Width += 40;
      this.Controls.Add(entryDateTextBox);

      offsetY += 40;
      Label categoryLabel = new Label();
      categoryLabel.Text = "Category";
      categoryLabel.Width = labelWidth;
      categoryLabel.Location = new Point(x, offsetY);
      this.Controls.Add(categoryLabel);
      categoryTextBox = new TextBox();
      categoryTextBox.ReadOnly = true;
      categoryTextBox.Location = new Point(fieldStart, offsetY);
      this.Controls.Add(categoryTextBox);

      offsetY += 40;
      Label descriptionLabel = new Label();
      descriptionLabel.Text = "Desc";
      descriptionLabel.Width = labelWidth;
      descriptionLabel.Location = new Point(x, offsetY);
      this.Controls.Add(descriptionLabel);
      descriptionTextBox = new TextBox();
      descriptionTextBox.ReadOnly = true;
      descriptionTextBox.Width += 50;
      descriptionTextBox.Location = new Point(fieldStart, offsetY);
      this.Controls.Add(descriptionTextBox);

      offsetY += 40;
      Label notesLabel = new Label();
      notesLabel.Text = "Notes";
      notesLabel.Width = labelWidth;
      notesLabel.Location = new Point(x, offsetY);
      this.Controls.Add(notesLabel);
      notesTextBox = new TextBox();
      notesTextBox.Location = new Point(fieldStart, offsetY);
      notesTextBox.ReadOnly = true;
      notesTextBox.ScrollBars = ScrollBars.Vertical;
      notesTextBox.WordWrap = true;
      notesTextBox.Size = new Size(170, 70);
      notesTextBox.Multiline = true;
      this.Controls.Add(notesTextBox);
    }

    /// <summary>
    /// Scrapbook buttons sit in a row at y 250 under the list, and file buttons in a row at y 520
    /// under the file view. Which are enabled is set by LoadScrapbookList and
    /// ScrapbookListSelectedIndexChanged.
    /// </summary>
    private void MakeButtons()
    {
      removeScrapbookButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete Scrapbook");
      UserInterface.SetHint(removeScrapbookButton, "Delete Scrapbook");
      removeScrapbookButton.Location = new Point(30, 250);
      removeScrapbookButton.Click += new EventHandler(RemoveScrapbookButtonClicked);
      this.Controls.Add(removeScrapbookButton);

      editScrapbookButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.EDIT, "Edit");
      editScrapbookButton.Click += new EventHandler(EditScrapbookButtonClicked);
      editScrapbookButton.Location = new Point(100, 250);
      this.Controls.Add(editScrapbookButton);

      addScrapbookButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.CREATE_NEW, "Add Scrapbook");
      addScrapbookButton.Location = new Point(170, 250);
      addScrapbookButton.Click += new EventHandler(AddScrapbookButtonClicked);
      this.Controls.Add(addScrapbookButton);

      addNoteButton = UserInterface.GetIconizedButton(3, "Add Scrapbook Note");
      addNoteButton.Location = new Point(330, 520);
      addNoteButton.Click += new EventHandler(AddNoteButtonClicked);
      this.Controls.Add(addNoteButton);

      removeScrapbookBlobButton = UserInterface.GetIconizedButton(Constants.IMAGE_TYPE.TRASH_CAN, "Delete");
      removeScrapbookBlobButton.Location = new Point(410, 520);
      removeScrapbookBlobButton.Click += new EventHandler(RemoveScrapbookBlobButtonClicked);
      this.Controls.Add(removeScrapbookBlobButton);

      addFilesButton = UserInterface.GetIconizedButton(5, "Add Files");
      addFilesButton.Click += new EventHandler(AddFilesButtonClicked);
      addFilesButton.Location = new Point(490, 520);
      this.Controls.Add(addFilesButton);

      addFolderButton = UserInterface.GetIconizedButton(7, "Add Folder");
      addFolderButton.Location = new Point(570, 520);
      addFolderButton.Click += new EventHandler(AddFolderButtonClicked);
      this.Controls.Add(addFolderButton);
    }

    /// <summary>
    /// Adds every file directly in sDir with its own progress window, then recurses depth-first
    /// into each subfolder. Files land flat in the active scrapbook and no folder structure is
    /// kept. It does not check activeScrapbookId or refresh the view, so callers must guard and
    /// reload. An exception is caught at the level where it occurs, which ends that folder's walk
    /// while the caller's loop carries on with its next folder.
    /// </summary>
    private void ProcessDragDropFolder(string sDir)
    {
      try
      {
        string[] files = Directory.GetFiles(sDir);
        // An empty folder shows no progress window but its subfolders are still walked.
        if (files.Length != 0)
        {
          ProgressForm pf = new ProgressForm();
          pf.Show();
          pf.SetMaxSteps(files.Length);
          foreach (string f in Directory.GetFiles(sDir))
          {
            Debug.WriteLine(f);
            AddFile(f);
            pf.Step(f);
          }
          pf.Dispose();
        }
        foreach (string d in Directory.GetDirectories(sDir))
        {
          ProcessDragDropFolder(d);
        }
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    /// <summary>
    /// Nothing happens when no scrapbook is selected. The form gets the selected scrapbook's id to
    /// edit, and the list is not reloaded here afterwards.
    /// </summary>
    private void EditScrapbookButtonClicked(Object sender, EventArgs evt)
    {
      int idx = scrapbookListBox.SelectedIndex;
      if (idx == -1)
      {
        return;
      }
      Scrapbook scrapbook = (Scrapbook)scrapbookListBox.SelectedItem;
      AddScrapbookForm scrapbookForm = new AddScrapbookForm(activePatientId, scrapbook.Id);
      scrapbookForm.ShowDialog();
      scrapbookForm.Dispose();
    }

    /// <summary>
    /// Drops are refused until a scrapbook is active, because blobs are stored under
    /// activeScrapbookId. A single dropped folder is walked at once; otherwise each path is
    /// checked. Dropping a.jpg with a Photos folder adds a.jpg through AddFile and walks Photos
    /// recursively. The view is rebuilt afterwards.
    /// </summary>
    private void ListViewDragDrop(Object sender, DragEventArgs evt)
    {
      if (activeScrapbookId <= 0)
      {
        MessageBox.Show("There is no active Scrapbook, please select one from the list");
        return;
      }
      try
      {
        // A file drop carries the full paths of the dropped files and folders; GetData returns
        // null when the data is not a file drop.
        string[] files = (string[])evt.Data.GetData(DataFormats.FileDrop, false);
        if (files != null && files.Length != 0)
        {
          FileAttributes attr = File.GetAttributes(files[0]);
          if (files.Length == 1 && (attr & FileAttributes.Directory) == FileAttributes.Directory)
          {
            ProcessDragDropFolder(files[0]);
          }
          else
          {
            for (int i = 0; i < files.Length; ++i)
            {
              attr = File.GetAttributes(files[i]);
              if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
              {
                ProcessDragDropFolder(files[i]);
              }
              else
              {
                AddFile(files[i]);
              }
            }
          }
        }

        LoadImageList();

      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    private void ListViewDragEnter(Object sender, DragEventArgs evt)
    {
      // Only file drops are accepted; any other data gets no effect, so DragDrop is not raised for
      // it.
      if (evt.Data.GetDataPresent(DataFormats.FileDrop))
        evt.Effect = DragDropEffects.All;
      else
        evt.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// True when GDI+ can decode the file as an image; any exception means false.
    /// </summary>
    private static bool IsImageFile(string filePath)
    {
      try
      {
        Image.FromFile(filePath);
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Same test on bytes held in memory; GetFileThumbnail uses it to choose between a picture
    /// thumbnail and an extension icon.
    /// </summary>
    private static bool IsImageFile(byte[] bytes)
    {
      try
      {
        Image.FromStream(new MemoryStream(bytes));
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    private void LoadScrapbookData(Scrapbook scrapbook)
    {
      titleTextBox.Text = scrapbook.Title;
      categoryTextBox.Text = scrapbook.Category;
      // The entry date is shown through Database.FormatDate rather than as a raw value.
      entryDateTextBox.Text = Database.FormatDate(scrapbook.EntryDate);
      descriptionTextBox.Text = scrapbook.Description;
      notesTextBox.Text = scrapbook.Notes;
    }

    private void ScrapbookListSelectedIndexChanged(Object sender, EventArgs evt)
    {
      // SelectedItem is null when nothing is selected, and the handler then leaves every state
      // unchanged.
      Scrapbook scrapbook = (Scrapbook)scrapbookListBox.SelectedItem;
      if (scrapbook == null)
      {
        return;
      }

      // Must be set before LoadImageList, which reads blobs by activeScrapbookId.
      activeScrapbookId = scrapbook.Id;
      string title = "Scrapbook: " + scrapbook.Title;
      scrapbookTitleLabel.Text = title;

      LoadImageList();
      LoadScrapbookData(scrapbook);

      // Turns back on the buttons that LoadScrapbookList disabled, since they all need a selected
      // scrapbook.
      removeScrapbookButton.Enabled = true;
      editScrapbookButton.Enabled = true;
      removeScrapbookButton.Enabled = true;
      removeScrapbookBlobButton.Enabled = true;
      addScrapbookButton.Enabled = true;
      addNoteButton.Enabled = true;
      addFilesButton.Enabled = true;
      addFolderButton.Enabled = true;
    }

    /// <summary>
    /// Asks for confirmation, then deletes each selected item's blob row and removes the item from
    /// the view. The image list is left unchanged, so the remaining items' ImageIndex values still
    /// point at their own thumbnails.
    /// </summary>
    private void RemoveScrapbookBlobButtonClicked(Object sender, EventArgs evt)
    {
      bool result = Util.AreYouSure();
      if (!result)
      {
        return;
      }

      ListView.SelectedListViewItemCollection items = listView.SelectedItems;
      foreach (ListViewItem item in items)
      {
        if (item != null)
        {
          ScrapbookBlob scrapbookBlob = (ScrapbookBlob)item.Tag;
          if (scrapbookBlob != null)
          {
            ScrapbookBlob.DeleteById(ObmeLio.conn, scrapbookBlob.Id);
            int idx = listView.SelectedIndices[0];
            listView.Items.RemoveAt(idx);
          }
        }
      }
    }

    private void AddNoteButtonClicked(Object sender, EventArgs evt)
    {
      // Note id 0 asks the form for a new note in the active scrapbook. The view is not rebuilt
      // here, and the button is enabled only while a scrapbook is selected.
      AddScrapbookNoteForm noteForm = new AddScrapbookNoteForm(activeScrapbookId, 0);
      noteForm.ShowDialog();
      noteForm.Dispose();
    }

    private void RemoveScrapbookButtonClicked(Object sender, EventArgs evt)
    {
      bool result = Util.AreYouSure();
      if (!result)
      {
        return;
      }

      // Is a list view item selected?
      int idx = scrapbookListBox.SelectedIndex;
      if (idx != -1)
      {
        Scrapbook scrapbook = (Scrapbook)scrapbookListBox.SelectedItem;
        // The scrapbook row is deleted first, then every blob stored under its id.
        Scrapbook.DeleteById(ObmeLio.conn, scrapbook.Id);
        ScrapbookBlob.DeleteAllByScrapbookId(ObmeLio.conn, scrapbook.Id);
        scrapbookListBox.Items.RemoveAt(idx);
      }
      // The file view is cleared even when no scrapbook was selected. Reloading also resets the
      // active scrapbook to none and disables its buttons.
      listView.Items.Clear();
      LoadScrapbookList();
    }

    /// <summary>
    /// Public and static, so it can run without an instance once the controls exist. It re-reads
    /// the scrapbooks of activePatientId, which is zero if never set, and leaves only Add Scrapbook
    /// enabled until a selection is made.
    /// </summary>
    public static void LoadScrapbookList()
    {
      // Zero means no scrapbook is selected. ListViewDragDrop refuses drops until a selection sets a real
      // id.
      activeScrapbookId = 0;

      scrapbookListBox.Items.Clear();

      List<Scrapbook> scrapbooks = Scrapbook.GetAllByPatientId(ObmeLio.conn, activePatientId);
      foreach (Scrapbook scrapbook in scrapbooks)
      {
        scrapbookListBox.Items.Add(scrapbook);
      }
      removeScrapbookButton.Enabled = false;
      removeScrapbookBlobButton.Enabled = false;
      editScrapbookButton.Enabled = false;

      addScrapbookButton.Enabled = true;
      addNoteButton.Enabled = false;
      addFilesButton.Enabled = false;
      addFolderButton.Enabled = false;
      return;
    }




    private void AddScrapbookButtonClicked(Object sender, EventArgs evt)
    {
      // Id 0 asks the form for a new scrapbook. Passing this page as owner keeps the dialog in
      // front of it.
      AddScrapbookForm scrapbookForm = new AddScrapbookForm(activePatientId, 0);
      scrapbookForm.ShowDialog(this);
      scrapbookForm.Dispose();
    }

    /// <summary>
    /// Keeps the original size when both sides fit; otherwise it scales the longer side to
    /// IMAGE_SIZE and keeps the aspect ratio. For example 1000x500 gives factor 0.255 and 255x127,
    /// 600x600 gives 255x255, and 200x100 stays 200x100.
    /// </summary>
    private static Size GetThumbnailSize(Image original)
    {
      int originalWidth = original.Width;
      int originalHeight = original.Height;

      // Return original if it's smaller than the thumbnail.
      if (originalWidth <= IMAGE_SIZE && originalHeight <= IMAGE_SIZE)
      {
        return new Size(originalWidth, originalHeight);
      }

      double factor;
      if (originalWidth > originalHeight)
      {
        factor = (double)IMAGE_SIZE / originalWidth;
      }
      else
      {
        factor = (double)IMAGE_SIZE / originalHeight;
      }

      // The int casts truncate, so 127.5 becomes 127.
      Size s = new Size((int)(originalWidth * factor), (int)(originalHeight * factor));

      return s;
    }

    /// <summary>
    /// Pads a thumbnail onto a black IMAGE_SIZE square. ImageList scales every image to its
    /// ImageSize, so without the padding a non-square picture would be stretched. On failure the
    /// canvas is returned as far as it was drawn.
    /// </summary>
    static Image GetFinalImage(Image image)
    {
      Image finalImage = new Bitmap(IMAGE_SIZE, IMAGE_SIZE);

      try
      {
        Graphics g = Graphics.FromImage(finalImage);
        SolidBrush b = new SolidBrush(Color.Black);
        Rectangle rect = new Rectangle(0, 0, IMAGE_SIZE, IMAGE_SIZE);
        g.FillRectangle(b, rect);

        g.DrawImage(image, GetImageCenteredStartPoint(image));
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
      return finalImage;
    }

    /// <summary>
    /// This centres on both axes using integer halves. A 255x127 thumbnail gives X = 127 - 127 = 0
    /// and Y = 127 - 63 = 64.
    /// </summary>
    private static Point GetImageCenteredStartPoint(Image thumb)
    {
      Point point = new Point(0, 0);

      try
      {
        Rectangle thumbRect = new Rectangle(0, 0, thumb.Width, thumb.Height);
        Rectangle backGroundRect = new Rectangle(0, 0, IMAGE_SIZE, IMAGE_SIZE);

        int offsetY = backGroundRect.Height / 2 - thumbRect.Height / 2;
        point.Y = offsetY;
        int offsetX = backGroundRect.Width / 2 - thumbRect.Width / 2;
        point.X = offsetX;
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
      return point;
    }

    /// <summary>
    /// Loads the full bytes for one blob. A decodable picture is shrunk, centred and padded; any
    /// other file gets an icon chosen by its stored extension. It returns null on failure, and
    /// LoadImageList then puts a blank image in its place.
    /// </summary>
    private static Image GetFileThumbnail(ScrapbookBlob scrapbookBlob)
    {
      Image image = null;
      try
      {
        bool bIsImageFile = false;
        // Needed because LoadImageList reads the rows without their blob data.
        byte[] bytes = ScrapbookBlob.GetFileBlobById(ObmeLio.conn, scrapbookBlob.Id);
        bIsImageFile = IsImageFile(bytes);
        string ext = scrapbookBlob.Extension;
        if (bIsImageFile)
        {
          image = GetImageFromBytes(bytes);
          Size s = GetThumbnailSize(image);
          // GetThumbnailImage takes an abort callback and a data pointer; null and IntPtr.Zero
          // pass none.
          image = image.GetThumbnailImage(s.Width, s.Height, null, IntPtr.Zero);
          image = GetFinalImage(image);
        }
        else
        {
          image = Util.GetFileImageByExtension(ext);
        }
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
      return image;
    }

    /// <summary>
    /// Returns null after reporting a read failure; AddFile treats null or empty bytes as nothing
    /// to store.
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

    private static Image GetImageFromBytes(byte[] bytes)
    {
      // The stream stays open because an Image made by Image.FromStream needs its stream for as
      // long as the image is in use.
      Stream stream = new MemoryStream(bytes);
      Image image = Image.FromStream(stream);
      return image;
    }

    /// <summary>
    /// Stores one file as a blob under the scrapbook active at the time of the call. It returns the
    /// new row's key, or 0 for empty input or a failed insert.
    /// </summary>
    private long InsertScrapbookBlobFile(string filePath, byte[] bytes)
    {
      long pk = 0;

      if (bytes == null || bytes.Length == 0)
      {
        MessageBox.Show("Error in ScrapbookTabPage.InsertScrapbookBlobFile: bytes is empty or null");
        return 0;
      }

      try
      {
        // Only the name is stored; it is shown in the view and names the temporary copy.
        string fileName = Path.GetFileName(filePath);

        ScrapbookBlob sb = new ScrapbookBlob();
        // The extension is stored lower-cased, which is what the ".obmelio" check in
        // ListViewDoubleClicked relies on.
        sb.Extension = GetFileExtension(filePath);
        sb.ScrapbookId = activeScrapbookId;
        sb.FileName = fileName;
        sb.Title = "My test Title";
        sb.Description = "We did this in the summer, it was awesome.";
        sb.Blob = bytes;

        pk = ScrapbookBlob.Insert(ObmeLio.conn, sb);
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }

      return pk;
    }

    /// <summary>
    /// Writes the blob under its stored file name in the user's temp folder and opens it through
    /// the shell, so the default program for that extension handles it; beach.jpg becomes beach.jpg
    /// directly inside the temp folder, since GetTempPath ends with a separator. An empty blob
    /// opens nothing.
    /// </summary>
    private void WriteFileToTempDirAndStartProcess(string fileName, byte[] bytes)
    {
      if (bytes.Length == 0)
      {
        return;
      }

      try
      {
        string path = Path.GetTempPath() + fileName;
        // An earlier copy with the same name is removed so the new bytes replace it.
        if (File.Exists(path))
        {
          File.Delete(path);
        }
        // OpenOrCreate is enough here because any old file was just deleted, so no stale bytes can
        // remain past the new length.
        FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
        for (int i = 0; i < bytes.Length; ++i)
        {
          fs.WriteByte(bytes[i]);
        }
        fs.Flush();
        fs.Close();
        fs.Dispose();

        Process.Start(path);
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    /// <summary>
    /// Stores each chosen file with a progress window, then rebuilds the view once at the end.
    /// Cancelling the dialog changes nothing.
    /// </summary>
    private void AddFilesButtonClicked(object sender, EventArgs e)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.Multiselect = true;

      if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        if (openFileDialog.FileNames != null)
        {
          ProgressForm pf = new ProgressForm();
          pf.SetMaxSteps(openFileDialog.FileNames.Length);
          pf.Show();
          for (int i = 0; i < openFileDialog.FileNames.Length; ++i)
          {
            AddFile(openFileDialog.FileNames[i]);
            pf.Step(openFileDialog.FileNames[i]);
          }
          pf.Dispose();
        }
        else
        {
          AddFile(openFileDialog.FileName);
        }

        LoadImageList();
      }
    }

    /// <summary>
    /// Returns the extension of the file name, lower-cased, so "C:\Pics\Beach.JPG" gives ".jpg". A
    /// name with no dot gives an empty string.
    /// </summary>
    private string GetFileExtension(string filePath)
    {
      string ext = string.Empty;
      try
      {
        if (string.IsNullOrEmpty(filePath))
        {
          throw new Exception("filePath is null");
        }
        ext = Path.GetExtension(filePath).ToLower();
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
      return ext;
    }

    /// <summary>
    /// Reads and stores one file. Empty or unreadable files are skipped, the returned key is not
    /// used, and the view is not refreshed here, so callers reload it.
    /// </summary>
    private void AddFile(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        MessageBox.Show("Error in ScrapbookTabPage.AddFile() - filePath is empty");
        return;
      }
      try
      {
        byte[] bytes = ReadFile(filePath);
        if (bytes == null || bytes.Length == 0)
        {
          return;
        }

        InsertScrapbookBlobFile(filePath, bytes);
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    /// <summary>
    /// Public and static, so other code can refresh the view without an instance. It clears both
    /// lists and adds one image and one item per blob of activeScrapbookId, so item i uses image i.
    /// BeginUpdate and EndUpdate hold back redrawing until all items are in.
    /// </summary>
    public static void LoadImageList()
    {
      // Progrssbar counter
      try
      {
        ProgressForm pf = new ProgressForm();
        pf.Show();

        listView.Items.Clear();
        imageList.Images.Clear();
        listView.BeginUpdate();

        Image image = null;
        List<ScrapbookBlob> scrapbookBlobs = ScrapbookBlob.GetAllByScrapbookIdWithoutBlob(ObmeLio.conn, activeScrapbookId);
        pf.SetMaxSteps(scrapbookBlobs.Count);
        foreach (ScrapbookBlob scrapbookBlob in scrapbookBlobs)
        {
          pf.Step(scrapbookBlob.FileName);
          image = GetFileThumbnail(scrapbookBlob);
          // A file without a thumbnail gets a blank image, so the two lists stay in step.
          imageList.Images.Add(image ?? new Bitmap(1, 1));

          // The image for this blob was just added, so count is at least one and count - 1 is its
          // position.
          int index = 0;
          int count = imageList.Images.Count;
          if (count > 0)
          {
            index = count - 1;
          }
          ListViewItem item = new ListViewItem();
          item.Text = scrapbookBlob.FileName;
          item.Tag = scrapbookBlob;
          item.ImageIndex = index;
          listView.Items.Add(item);
        }
        listView.EndUpdate();
        pf.Dispose();
      }
      catch (Exception ex)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    // If you click on a obmelio scrapbook node it will pop up a window
    // containing the notes. Clicking on any other scrapbook image will save
    // the blob to the temp direcotry and will start a process using that file
    // name, so whatever the OS file default is for that particular file extension.
    private void ListViewDoubleClicked(Object sender, EventArgs evt)
    {
      ListViewItem item = listView.SelectedItems[0];
      if (item != null)
      {
        ScrapbookBlob scrapbookBlob = (ScrapbookBlob)item.Tag;
        if (scrapbookBlob != null)
        {
          // Files stored through InsertScrapbookBlobFile have lower-cased extensions, so a file
          // named X.OBMELIO also takes this branch.
          if (scrapbookBlob.Extension.Equals(".obmelio"))
          {
            AddScrapbookNoteForm noteForm = new AddScrapbookNoteForm(activeScrapbookId, scrapbookBlob.Id);
            noteForm.ShowDialog();
            noteForm.Dispose();
          }
          else
          {
            // The bytes are fetched on demand because the view's blobs were loaded without their
            // data.
            byte[] bytes = ScrapbookBlob.GetFileBlobById(ObmeLio.conn, scrapbookBlob.Id);
            WriteFileToTempDirAndStartProcess(scrapbookBlob.FileName, bytes);
          }
        }
      }
    }

    /// <summary>
    /// Reuses the folder walk used for drag and drop, then rebuilds the view once. The walk stores
    /// files under activeScrapbookId without checking it; the guard is that this button is enabled
    /// only while a scrapbook is selected.
    /// </summary>
    private void AddFolderButtonClicked(Object sender, EventArgs evt)
    {
      FolderBrowserDialog folderBrowser = new FolderBrowserDialog();

      DialogResult result = folderBrowser.ShowDialog();
      if (result == DialogResult.OK)
      {
        string path = folderBrowser.SelectedPath;
        ProcessDragDropFolder(path);
        LoadImageList();
      }
    }
  }
}
