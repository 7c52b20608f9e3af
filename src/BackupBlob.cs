/*
 * Stores file contents and metadata as rows of BACKUP_BLOB, each tied to a BACKUP_BATCH row by
 * BATCH_ID. Insert writes a row with the file bytes bound as a binary parameter and returns the
 * highest ID. GetById loads metadata and content, GetAllByBatchIdWithoutBlob loads only a batch's
 * metadata, and GetFileBlobById loads only content. Content is read by GetBytes in 2048-byte
 * chunks from column index 9, which depends on FILE_BLOB being the tenth column in CreateTable's
 * order. Each method that runs SQL catches exceptions, reports them through Util.Error and returns
 * its default value.
 */
namespace ObmeLio
{
    using System.Text;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Data.SQLite;

    class BackupBlob
    {
        // blob index - the last column in the Database, used for getting specific index
        private const int BLOB_COLUMN_INDEX = 9;

        /// <summary>
        /// Assigned by SQLite through AUTOINCREMENT. Insert sends NULL for it.
        /// </summary>
        private Int64 id; // backup id
        private Int64 batchId; // id of BACKUP_BATCH row to relate to 
        private string fileName;
        private string extension;
        private string creationDate;
        private string fullName;
        /// <summary>
        /// Kept as text; Insert stores null as an empty string.
        /// </summary>
        private string isReadOnly;
        private string lastAccessTime;
        /// <summary>
        /// Stored in its own column, so metadata reads report the size without copying the content.
        /// </summary>
        private Int64 length;
        /// <summary>
        /// Null in objects returned by GetAllByBatchIdWithoutBlob.
        /// </summary>
        private byte[] blob; // blob column

        /// <summary>
        /// Id - getter / setter
        /// </summary>
        public long Id { get => id; set => id = value; }

        /// <summary>
        /// BatchId - getter / setter
        /// </summary>
        public long BatchId { get => batchId; set => batchId = value; }

        /// <summary>
        /// FileName - getter / setter
        /// </summary>
        public string FileName { get => fileName; set => fileName = value; }

        /// <summary>
        /// Extension - getter / setter
        /// </summary>
        public string Extension { get => extension; set => extension = value; }

        /// <summary>
        /// Blob - getter / setter
        /// </summary>
        public byte[] Blob { get => blob; set => blob = value; }

        /// <summary>
        /// CreationDate - getter/setter
        /// </summary>
        public string CreationDate { get => creationDate; set => creationDate = value; }

        /// <summary>
        /// FullName - getter / setter
        /// </summary>
        public string FullName { get => fullName; set => fullName = value; }

        /// <summary>
        /// IsReadOnly - getter / setter
        /// </summary>
        public string IsReadOnly { get => isReadOnly; set => isReadOnly = value; }
        
        /// <summary>
        /// LastAccessTime - getter / setter
        /// </summary>
        public string LastAccessTime { get => lastAccessTime; set => lastAccessTime = value; }

        /// <summary>
        /// Length - getter / setter
        /// </summary>
        public long Length { get => length; set => length = value; }

        public BackupBlob()
        {
        }

        /// <summary>
        /// Dump ... for debugging
        /// </summary>
        public void Dump()
        {
            // Prints metadata only. The blob bytes are not written, only Length.
            string s = "BackupBlob object: ";
            s = s + System.Environment.NewLine + "Id: " + this.Id.ToString();
            s = s + System.Environment.NewLine + "BatchID: " + this.batchId.ToString();
            s = s + System.Environment.NewLine + "fileName: " + this.fileName;
            s = s + System.Environment.NewLine + "Extension: " + this.extension;
            s = s + System.Environment.NewLine + "Date: " + this.creationDate;
            s = s + System.Environment.NewLine + "FUllName: " + this.fullName;
            s = s + System.Environment.NewLine + "IsReadOnly: " + this.isReadOnly;
            s = s + System.Environment.NewLine + "LastAccessTime: " + this.lastAccessTime;
            s = s + System.Environment.NewLine + "Length: " + this.length.ToString();
            Debug.WriteLine(s);
        }

        /// <summary>
        /// BytesToString
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string BytesToString(byte[] bytes)
        {
            // ASCII decoding turns every byte above 127 into '?', so binary content cannot be
            // recovered from the text. Example: {72, 105} gives "Hi".
            string s = Encoding.ASCII.GetString(bytes);
            return s;
        }

        /// <summary>
        /// ByteArrayToString
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] buffer)
        {
            // A null buffer gives an empty string. Otherwise each byte is written as its decimal
            // value with no separator, so {1, 23} and {12, 3} both give "123" and the text cannot
            // be split back into bytes.
            string s = "";
            if (buffer == null)
            {
                return string.Empty;
            }
            else
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    s = s + buffer[i].ToString();
                }
                return s;
            }
        }


        /// <summary>
        /// GetById
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="id"></param>
        public static BackupBlob GetById(SQLiteConnection conn, long id)
        {
            // Stays null when no row matches or the query fails, unlike BackupBatch.GetById, which
            // returns an empty object.
            BackupBlob o = null;

            try
            {
                string s = "SELECT * FROM BACKUP_BLOB WHERE ID = " + id.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(s, conn);

                using SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    o = new BackupBlob();
                    o.Id = (Int64)rdr["ID"];
                    o.BatchId = (Int64)rdr["BATCH_ID"];
                    o.FileName = (string)rdr["FILE_NAME"];
                    o.Extension = (string)rdr["EXTENSION"];
                    o.CreationDate = (string)rdr["CREATION_DATE"];
                    o.FullName = (string)rdr["FULL_NAME"];
                    o.IsReadOnly = ((string)rdr["IS_READ_ONLY"]);
                    o.LastAccessTime = ((string)rdr["LAST_ACCESS_TIME"]);
                    o.Length = ((Int64)rdr["LENGTH"]);
                    // GetBytes reads the reader's current row, so it must run inside the loop
                    // while the reader is positioned there.
                    o.Blob = GetBytes(rdr);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return o;
        }

        /// <summary>
        /// GetAllByBatchId - with no Blob, metadata only
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public static List<BackupBlob> GetAllByBatchIdWithoutBlob(SQLiteConnection conn, long batchId)
        {
            // Empty when the batch has no files.
            List<BackupBlob> l = new List<BackupBlob>();
            try
            {
                // The query still selects every column; only the copy into Blob is skipped.
                string s = "SELECT * FROM BACKUP_BLOB WHERE BATCH_ID = " + batchId.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(s, conn);

                using SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    BackupBlob o = new BackupBlob();
                    o.Id = (Int64)rdr["ID"];
                    o.BatchId = (Int64)rdr["BATCH_ID"];
                    o.FileName = (string)rdr["FILE_NAME"];
                    o.Extension = (string)rdr["EXTENSION"];
                    o.CreationDate = (string)rdr["CREATION_DATE"];
                    o.FullName = (string)rdr["FULL_NAME"];
                    o.IsReadOnly = ((string)rdr["IS_READ_ONLY"]);
                    o.LastAccessTime = ((string)rdr["LAST_ACCESS_TIME"]);
                    o.Length = ((Int64)rdr["LENGTH"]);
                    // Set to null explicitly. Callers fetch the content with GetFileBlobById(conn,
                    // o.Id) when they need it.
                    o.Blob = null;
                    l.Add(o);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return l;
        }

        /// <summary>
        /// GetFileBlobById - blob only
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="backupBlobId"></param>
        /// <returns></returns>
        public static byte [] GetFileBlobById(SQLiteConnection conn, long backupBlobId)
        {
            // Stays null when no row has that ID or the read fails.
            byte[] blob = null;
            try
            {
                string s = "SELECT * FROM BACKUP_BLOB WHERE ID = " + backupBlobId.ToString();
                using SQLiteCommand cmd = new SQLiteCommand(s, conn);

                using SQLiteDataReader rdr = cmd.ExecuteReader();
                // ID is the primary key, so this assigns at most once.
                while (rdr.Read())
                {
                    blob = GetBytes(rdr);
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            return blob;
        }

        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="backupBlob"></param>
        /// <returns></returns>
        public static int Insert(SQLiteConnection conn, BackupBlob backupBlob)
        {
            // Stays 0 on failure, so 0 means no row ID was obtained.
            Int64 id = 0;
            try
            {
                string s = "INSERT INTO BACKUP_BLOB (ID, BATCH_ID, FILE_NAME, EXTENSION, CREATION_DATE, FULL_NAME, IS_READ_ONLY, LAST_ACCESS_TIME, LENGTH, FILE_BLOB )";
                // FILE_NAME and FULL_NAME read the private fields, which hold the same values as
                // the FileName and FullName properties.
                s = s + "VALUES( NULL, " + backupBlob.BatchId.ToString() + ", '" + Database.EscapeQuotes(backupBlob.fileName) + "', '";
                s = s + Database.EscapeQuotes(backupBlob.Extension) + "','" + Database.EscapeQuotes(backupBlob.CreationDate) + "', ";
                s = s + "'" + Database.EscapeQuotes(backupBlob.fullName) + "', ";
                s = s + "@IS_READ_ONLY, ";
                s = s + "@LAST_ACCESS_TIME, ";
                s = s + backupBlob.Length.ToString() + ", ";
                s = s + " @FILE_BLOB )";

                // blob parameter - bind parameter for the file content
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                // A null IsReadOnly or LastAccessTime becomes an empty string, so the readers'
                // (string) casts find text.
                cmd.Parameters.AddWithValue("@IS_READ_ONLY", backupBlob.IsReadOnly ?? string.Empty);
                cmd.Parameters.AddWithValue("@LAST_ACCESS_TIME", backupBlob.LastAccessTime ?? string.Empty);
                // Binding as DbType.Binary stores the bytes as a BLOB without turning them into
                // SQL text.
                cmd.Parameters.Add("@FILE_BLOB", System.Data.DbType.Binary).Value = backupBlob.Blob;
                cmd.ExecuteNonQuery();

                // get id
                s = "SELECT MAX(ID) AS MAX_ID FROM BACKUP_BLOB";
                // Takes the highest ID as the new row's ID, as BackupBatch.Insert does.
                cmd = new SQLiteCommand(s, conn);
                using SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    id = (Int64)rdr["MAX_ID"];
                }
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
            // Narrowed to int, although SQLite IDs are 64-bit.
            return (int)id;
        }

        /// <summary>
        /// Copies the FILE_BLOB value of the reader's current row into one array by reading at
        /// increasing offsets. Example: a 5000-byte blob is read as 2048, 2048 and 904 bytes; the
        /// read at offset 5000 returns 0 and the loop ends. An empty blob gives an empty array.
        /// </summary>
        private static byte[] GetBytes(SQLiteDataReader reader)
        {
            // The buffer is reused for each chunk; only the first bytesRead bytes of it are
            // written out each time.
            const int CHUNK_SIZE = 2048;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                // reader.GetBytes returns how many bytes it copied, starting at fieldOffset. A
                // result of 0 means the end of the value.
                while ((bytesRead = reader.GetBytes(BLOB_COLUMN_INDEX, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)bytesRead);
                    fieldOffset += bytesRead;
                }
                // ToArray returns only the bytes written, not the stream's spare capacity.
                return stream.ToArray();
            }
        }


        /// <summary>
        /// CreateTable
        /// </summary>
        /// <param name="conn"></param>
        public static void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // IF NOT EXISTS means calling this again leaves an existing table and its rows as
                // they are.
                string s = "CREATE TABLE IF NOT EXISTS BACKUP_BLOB ";
                s = s + "(";
                s = s + "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
                s = s + "BATCH_ID INTEGER, ";
                s = s + "FILE_NAME TEXT, ";
                s = s + "EXTENSION TEXT, ";
                s = s + "CREATION_DATE TEXT, ";
                s = s + "FULL_NAME TEXT, ";
                s = s + "IS_READ_ONLY TEXT, ";
                s = s + "LAST_ACCESS_TIME  TEXT, ";
                s = s + "LENGTH INTEGER, ";
                // Must stay the tenth column to match BLOB_COLUMN_INDEX.
                s = s + "FILE_BLOB BLOB ";
                s = s + ")";
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("BACKUP_BLOB TABLE CREATED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// DropTable
        /// </summary>
        /// <param name="conn"></param>
        public static void DropTable(SQLiteConnection conn)
        {
            try
            {
                // Removes all file rows. The BACKUP_BATCH rows they belonged to stay in place.
                string s = "DROP TABLE IF EXISTS BACKUP_BLOB ";
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
                Debug.WriteLine("BACKUP_BLOB TABLE DROPPED");
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// DeleteById
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="id"></param>
        public static void DeleteById(SQLiteConnection conn, long id)
        {
            try
            {
                // Removes one file row and leaves its batch row in BACKUP_BATCH.
                string s = "DELETE FROM BACKUP_BLOB WHERE ID = " + id.ToString();
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// DeleteAllByBatchId
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="batchId"></param>
        public static void DeleteAllByBatchId(SQLiteConnection conn, long batchId)
        {
            try
            {
                // Removes a batch's files but not the batch row. BackupBatch.DeleteById removes
                // both.
                string s = "DELETE FROM BACKUP_BLOB WHERE BATCH_ID = " + batchId.ToString();
                SQLiteCommand cmd = new SQLiteCommand(s, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
