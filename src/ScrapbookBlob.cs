/*
 * Maps rows of the SCRAPBOOK_BLOB SQLite table to objects that hold a stored file's bytes and its
 * name, extension, title, description and date. Static methods take an open SQLiteConnection and
 * build SQL text for each operation. Reads copy columns into a new object, and the file bytes come
 * through GetBytes in fixed-size chunks. Listing by scrapbook leaves the bytes out, and
 * GetFileBlobById fetches them for one row. On a failed query, methods report the exception and
 * return what they had so far, such as null, a partial list or 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SQLite;
using static System.Environment;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Text;

namespace ObmeLio
{
  class ScrapbookBlob
  {
    private long id;
    private long scrapbookId;
    private string fileName;
    private string extension;
    private string title;
    private string description;
    /// <summary>
    /// Filled from the DATE column; Insert ignores this value and writes the current
    /// DateTime.Now.Ticks there as text.
    /// </summary>
    private string date;
    /// <summary>
    /// Holds the whole file in memory; rows loaded through GetAllByScrapbookIdWithoutBlob leave it
    /// null.
    /// </summary>
    private byte[] blob;



    //------------------------------------------------------------------------------------------
    // id
    // ------------------------------------------------------------------------------------------
    public long Id
    {
      get
      {
        return this.id;
      }

      set
      {
        this.id = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // scrapbookId
    // ------------------------------------------------------------------------------------------
    public long ScrapbookId
    {
      get
      {
        return this.scrapbookId;
      }

      set
      {
        this.scrapbookId = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // fileName
    // ------------------------------------------------------------------------------------------
    public string FileName
    {
      get
      {
        return this.fileName;
      }

      set
      {
        this.fileName = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // extension
    // ------------------------------------------------------------------------------------------
    public string Extension
    {
      get
      {
        return this.extension;
      }

      set
      {
        this.extension = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // title
    // ------------------------------------------------------------------------------------------
    public string Title
    {
      get
      {
        return this.title;
      }

      set
      {
        this.title = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // description
    // ------------------------------------------------------------------------------------------
    public string Description
    {
      get
      {
        return this.description;
      }

      set
      {
        this.description = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // blob
    // ------------------------------------------------------------------------------------------
    public byte[] Blob
    {
      get
      {
        return this.blob;
      }

      set
      {
        this.blob = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // date
    // ------------------------------------------------------------------------------------------
    public string Date
    {
      get
      {
        return this.date;
      }

      set
      {
        this.date = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // ScrapbookBlob
    // ------------------------------------------------------------------------------------------
    public ScrapbookBlob()
    {

    } // ScrapbookBlob




    //------------------------------------------------------------------------------------------
    // Dump
    // ------------------------------------------------------------------------------------------
    public void Dump()
    {
      // Date and Blob are not included in the dump.
      string s = "ScrapbookBlob object: ";
      s += NewLine + "Id: " + Id.ToString();
      s += NewLine + "ScrapbookId: " + this.scrapbookId.ToString();
      s += NewLine + "fileName: " + this.fileName;
      s += NewLine + "Extension: " + this.extension;
      s += NewLine + "Title: " + this.title;
      s += NewLine + "Description: " + this.description;
      Debug.WriteLine(s);
    } // Dump



    //------------------------------------------------------------------------------------------
    // BytesToString(bytes)
    // ------------------------------------------------------------------------------------------
    public static string BytesToString(byte[] bytes)
    {
      // Decodes each byte as one ASCII character; bytes above 127 come out as '?' under the
      // default ASCII decoder.
      return Encoding.ASCII.GetString(bytes);
    } // BytesToString



    //------------------------------------------------------------------------------------------
    // ByteArrayToString(buffer)
    // ------------------------------------------------------------------------------------------
    public static string ByteArrayToString(byte[] buffer)
    {
      // Unlike BytesToString, this writes each byte's decimal value with no separator, so { 1, 23
      // } and { 12, 3 } both give "123".
      string output = "";
      if (buffer == null)
      {
        // A null buffer gives an empty string instead of throwing.
        return String.Empty;
      }
      for (int i = 0; i < buffer.Length; i++)
      {
        output = output + buffer[i].ToString();
      }
      return output;
    } // ByteArrayToString



    //------------------------------------------------------------------------------------------
    // GetById
    // -----------------------------------------------------------------------------------------
    public static ScrapbookBlob GetById(SQLiteConnection conn, long scrapbookBlobId)
    {
      ScrapbookBlob sb = null;
      try
      {

        // ID is the primary key, so at most one row matches.
        string SQL = "SELECT * FROM SCRAPBOOK_BLOB WHERE ID = " + scrapbookBlobId.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();

        // Any earlier assignment is replaced by the last row read, and the method returns null
        // when no row matches.
        while (reader.Read() == true)
        {
          sb = new ScrapbookBlob();
          sb.Id = (long)reader["ID"];
          sb.ScrapbookId = (long)reader["SCRAPBOOK_ID"];
          sb.FileName = ((string)reader["FILE_NAME"]);
          sb.Extension = (string)reader["EXTENSION"];
          sb.Title = (string)reader["TITLE"];
          sb.Date = (string)reader["DATE"];
          sb.Description = (string)reader["DESCRIPTION"];
          // GetBytes reads column 7 by position, which is FILE_BLOB only while SELECT * returns
          // the column order set in CreateTable.
          sb.Blob = GetBytes(reader);
        }

      }
      catch (Exception e)
      {
        // The method name is found through reflection and passed to Util.Error with the exception;
        // sb is still returned afterwards.
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
      return sb;
    } // GetById




    //------------------------------------------------------------------------------------------
    // GetAllByScrapbookIdWithoutBlob
    // -----------------------------------------------------------------------------------------
    public static List<ScrapbookBlob> GetAllByScrapbookIdWithoutBlob(SQLiteConnection conn, long scrapbookId)
    {
      List<ScrapbookBlob> scrapbookBlobs = new List<ScrapbookBlob>();
      try
      {

        // SELECT * still returns FILE_BLOB, but its bytes are never read here.
        string SQL = "SELECT * FROM SCRAPBOOK_BLOB WHERE SCRAPBOOK_ID = " + scrapbookId.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();

        while (reader.Read() == true)
        {
          ScrapbookBlob sb = new ScrapbookBlob();
          sb.Id = (long)reader["ID"];
          sb.ScrapbookId = (long)reader["SCRAPBOOK_ID"];
          sb.FileName = ((string)reader["FILE_NAME"]);
          sb.Extension = (string)reader["EXTENSION"];
          sb.Title = (string)reader["TITLE"];
          sb.Date = (string)reader["DATE"];
          sb.Description = (string)reader["DESCRIPTION"];
          // The bytes are left out so that listing a scrapbook does not copy every file;
          // GetFileBlobById loads them for one entry on demand.
          sb.Blob = null;

          scrapbookBlobs.Add(sb);
        }

      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
      // If a row fails partway, the rows already added are returned and the failing one is not.
      return scrapbookBlobs;
    } // GetAllByScrapbookIdWithoutBlob







    //------------------------------------------------------------------------------------------
    // GetFileBlobById
    // -----------------------------------------------------------------------------------------
    public static byte[] GetFileBlobById(SQLiteConnection conn, long scrapbookBlobId)
    {
      byte[] bytes = null;
      try
      {

        string SQL = "SELECT * FROM SCRAPBOOK_BLOB WHERE ID = " + scrapbookBlobId.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();

        while (reader.Read() == true)
        {
          // Returns null when no row has this ID or when the query throws.
          bytes = GetBytes(reader);
        }

      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
      return bytes;
    } // GetFileBlobById




    //-------------------------------------------------
    // Insert
    // ------------------------------------------------
    public static int Insert(SQLiteConnection conn, ScrapbookBlob scrapbookBlob)
    {
      long scrapbookBlobId = 0;

      try
      {
        string SQL = "INSERT INTO SCRAPBOOK_BLOB (ID, SCRAPBOOK_ID, FILE_NAME, EXTENSION, TITLE, DESCRIPTION, FILE_BLOB, DATE )";
        // Passing NULL for ID lets the AUTOINCREMENT primary key assign the next value. The
        // scrapbook id is written straight into the SQL as a number, while the text and the blob
        // go in as parameters.
        SQL = SQL + "VALUES( NULL, " + scrapbookBlob.ScrapbookId.ToString() + ", @FILE_NAME, ";
        SQL = SQL + "@EXTENSION, @TITLE, @DESCRIPTION, @FILE_BLOB, ";
        // The date is stored as the tick count of the local time, quoted so that the TEXT column
        // receives a string.
        SQL = SQL + "'" + DateTime.Now.Ticks.ToString() + "')";

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.Parameters.Add("@FILE_NAME", System.Data.DbType.String).Value = scrapbookBlob.fileName ?? String.Empty;
        cmd.Parameters.Add("@EXTENSION", System.Data.DbType.String).Value = scrapbookBlob.Extension ?? String.Empty;
        cmd.Parameters.Add("@TITLE", System.Data.DbType.String).Value = scrapbookBlob.title ?? String.Empty;
        cmd.Parameters.Add("@DESCRIPTION", System.Data.DbType.String).Value = scrapbookBlob.description ?? String.Empty;
        // Unlike the text fields, a null Blob is passed on as is, with no substitute value.
        cmd.Parameters.Add("@FILE_BLOB", System.Data.DbType.Binary).Value = scrapbookBlob.Blob;
        cmd.ExecuteNonQuery();

        // The new row's id is taken as the largest ID in the table after the insert; with
        // AUTOINCREMENT this is the row just written, as long as no other insert runs between the
        // two statements.
        SQL = "SELECT MAX(ID) AS MAX_ID FROM SCRAPBOOK_BLOB";
        cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
        {
          scrapbookBlobId = ((long)reader["MAX_ID"]);
        }
      }
      catch (Exception e)
      {
        // On failure the user sees a message box and the method returns 0.
        MessageBox.Show("Error in ScrapbookBlob.InsertBlob(): " + e.Message);
      }

      // The long id is narrowed to int, so ids above int.MaxValue would not come back intact.
      return (int)scrapbookBlobId;
    } // Insert




    //-------------------------------------------------
    // GetBytes
    // ------------------------------------------------
    static byte[] GetBytes(SQLiteDataReader reader)
    {
      // For a 5000-byte blob the loop reads 2048, 2048 and 904 bytes, then a read of 0 ends it and
      // yields the 5000-byte array.
      const int ChunkSize = 2 * 1024;
      byte[] buffer = new byte[ChunkSize];
      long bytesRead;
      long fieldOffset = 0;
      using (MemoryStream stream = new MemoryStream())
      {
        // Column 7 is FILE_BLOB in the order CreateTable gives it. The reader must already be on a
        // row when this is called.
        while ((bytesRead = reader.GetBytes(7, fieldOffset, buffer, 0, buffer.Length)) > 0)
        {
          stream.Write(buffer, 0, (int)bytesRead);
          // Advancing the offset by the count actually read lets the last, shorter chunk finish
          // the field exactly.
          fieldOffset += bytesRead;
        }
        // An empty blob makes the first read return 0, giving an empty array.
        return stream.ToArray();
      }
    } // GetBytes




    //------------------------------------------------------------------------------------------
    // CreateTable
    // -----------------------------------------------------------------------------------------
    public static void CreateTable(SQLiteConnection conn)
    {
      try
      {
        string SQL;
        SQL = "CREATE TABLE IF NOT EXISTS SCRAPBOOK_BLOB ";
        SQL += "(";
        // AUTOINCREMENT keeps ids from being reused after deletes, which the MAX(ID) lookup in
        // Insert relies on.
        SQL += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
        SQL += "SCRAPBOOK_ID INTEGER, ";
        SQL += "FILE_NAME TEXT, ";
        SQL += "EXTENSION TEXT, ";
        SQL += "TITLE TEXT, ";
        SQL += "DATE TEXT, ";
        SQL += "DESCRIPTION TEXT, ";
        // FILE_BLOB must stay at position 7, since GetBytes reads the bytes by that index.
        SQL += "FILE_BLOB BLOB ";
        SQL += ")";

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
        Debug.WriteLine("SCRAPBOOK_BLOB TABLE CREATED");
      }
      catch (Exception e)
      {
        Debug.WriteLine("Error in SCRAPBOOK.CreateTable: " + e.Message);
        MessageBox.Show("Error in SCRAPBOOK.CreateTable(): " + e.Message);
      }
    } // CreateTable




    //------------------------------------------------------------------------------------------
    // DropTable
    // -----------------------------------------------------------------------------------------
    public static void DropTable(SQLiteConnection conn)
    {
      try
      {
        // IF EXISTS lets this run even when the table is absent, and every stored file is lost.
        string SQL = "DROP TABLE IF EXISTS SCRAPBOOK_BLOB ";

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
        Debug.WriteLine("SCRAPBOOK_BLOB TABLE DROPPED");
      }
      catch (Exception e)
      {
        Debug.WriteLine("Error in SCRAPBOOK_BLOB.DropTable(): " + e.Message);
        MessageBox.Show("Error in SCRAPBOOK_BLOB.DropTable(): " + e.Message);
      }
    } // DropTable




    //------------------------------------------------------------------------------------------
    // DeleteById
    // -----------------------------------------------------------------------------------------
    public static void DeleteById(SQLiteConnection conn, long id)
    {
      try
      {
        string SQL = "DELETE FROM SCRAPBOOK_BLOB WHERE ID = " + id.ToString();

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        MessageBox.Show("Error in SCRAPBOOK_BLOB.DeleteById(): " + e.Message);
      }
    } // DeleteById




    //------------------------------------------------------------------------------------------
    // DeleteAllByScrapbookId
    // -----------------------------------------------------------------------------------------
    public static void DeleteAllByScrapbookId(SQLiteConnection conn, long scrapbookId)
    {
      try
      {
        // Removes every file in one scrapbook; when none match, the statement changes nothing and
        // raises no error.
        string SQL = "DELETE FROM SCRAPBOOK_BLOB WHERE SCRAPBOOK_ID = " + scrapbookId.ToString();

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        MessageBox.Show("Error in SCRAPBOOK_BLOB.DeleteAllByScrapbookId(): " + e.Message);
      }
    } // DeleteAllByScrapbookId





  } // class
} // namespace
