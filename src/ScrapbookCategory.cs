/*
 * Maps rows of the SCRAPBOOK_CATEGORY SQLite table, which holds category names per patient, to
 * ScrapbookCategory objects. Static methods take an open SQLiteConnection and create or drop the
 * table, seed a fixed list of default names, and insert, rename, delete and look up categories.
 * Errors are caught in each method and passed, with the class and method name, to Util.Error,
 * after which the method returns its default or partial result. Insert returns the new id by
 * reading the table's largest ID after the insert.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Reflection;

namespace ObmeLio
{
  class ScrapbookCategory
  {
    private long id;
    private String name;
    private long patientId;


    //------------------------------------------------------------------------------------------
    // Id
    // -----------------------------------------------------------------------------------------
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
    // Name
    // -----------------------------------------------------------------------------------------
    public String Name
    {
      get
      {
        return this.name;
      }

      set
      {
        this.name = value;
      }
    }

    //------------------------------------------------------------------------------------------
    // PatientId
    // -----------------------------------------------------------------------------------------
    public long PatientId
    {
      get
      {
        return this.patientId;
      }

      set
      {
        this.patientId = value;
      }
    }


    //------------------------------------------------------------------------------------------
    // ScrapbookCategory
    // -----------------------------------------------------------------------------------------
    public ScrapbookCategory()
    {

    } // ScrapbookCategory









    //------------------------------------------------------------------------------------------
    // DropTable
    // -----------------------------------------------------------------------------------------
    public static void DropTable(SQLiteConnection conn)
    {
      try
      {
        string SQL = "DROP TABLE IF EXISTS SCRAPBOOK_CATEGORY ";
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
        Debug.WriteLine("SCRAPBOOK_CATEGORY TABLE DROPPED");
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
    } // DropTable




    //------------------------------------------------------------------------------
    // PopulateDefaultScrapbookCategories
    // -----------------------------------------------------------------------------
    public static void PopulateDefaultScrapbookCategories(
      SQLiteConnection conn, long patientId)
    {
      try
      {
        // Nine default names are inserted, one statement each, every time this runs; nothing stops
        // a second call from adding duplicates for the same patient.
        string[] categoryNames =
          { "NO CATEGORY", "Personal", "Family", "Friends", "Work",
          "Relationships", "Health", "Finances", "Other"};

        foreach (string category in categoryNames)
        {
          string SQL = "INSERT INTO SCRAPBOOK_CATEGORY(ID, NAME, PATIENT_ID) ";
          SQL += "VALUES( ";
          // The names are concatenated inside single quotes, which works only because none of
          // these literals contains a quote; the other methods pass names as parameters.
          SQL += "null, '" + category + "', " + patientId.ToString() + " )";
          SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
    } // PopulateDefaultScrapbookCategories






    //------------------------------------------------------------------------------------------
    // CreateTable
    // -----------------------------------------------------------------------------------------
    public static void CreateTable(SQLiteConnection conn)
    {
      try
      {
        string SQL = "CREATE TABLE IF NOT EXISTS SCRAPBOOK_CATEGORY ( ";
        // AUTOINCREMENT keeps ids from being reused, which the MAX(ID) lookup in Insert relies on.
        SQL += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
        SQL += "PATIENT_ID INTEGER, ";
        SQL += "NAME  TEXT ";
        SQL += ")";

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
        Debug.WriteLine("SCRAPBOOK_CATEGORY TABLE CREATED");
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
    } // CreateTable





    //-------------------------------------------------
    // DeleteById
    // ------------------------------------------------
    public static void DeleteById(SQLiteConnection conn, long categoryId)
    {
      try
      {
        // Deleting a category does not change SCRAPBOOK_BLOB rows here.
        string SQL = "DELETE FROM SCRAPBOOK_CATEGORY WHERE ID = " + categoryId.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
    } // DeleteById





    //------------------------------------------------------------------------------
    // GetCategoryNameById
    // -----------------------------------------------------------------------------
    public static String GetCategoryNameById(
      SQLiteConnection conn, long categoryId)
    {
      String name = "";
      try
      {
        string SQL = "SELECT * FROM SCRAPBOOK_CATEGORY WHERE ID = " + categoryId.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();

        while (reader.Read() == true)
        {
          // ID is the primary key, so at most one name is read; an unknown id or a failed query
          // returns "".
          name = (string)reader["NAME"];
        }
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
      return name;

    } // GetCategoryNameById






    //------------------------------------------------
    // GetCategoriesByPatientId 
    // -----------------------------------------------
    public static List<ScrapbookCategory>
      GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
    {
      List<ScrapbookCategory> categoryList = new List<ScrapbookCategory>();

      try
      {
        string SQL = "SELECT * FROM SCRAPBOOK_CATEGORY WHERE PATIENT_ID = " + patientId.ToString();
        // SQLite's default binary collation sorts by character code, so uppercase comes before
        // lowercase, and the defaults list as Family, Finances, Friends, Health, NO CATEGORY,
        // Other, Personal, Relationships, Work.
        SQL += " ORDER BY NAME ";
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();

        while (reader.Read() == true)
        {
          ScrapbookCategory category = new ScrapbookCategory();
          // The patient id is copied from the argument, not read from the row, since the WHERE
          // clause already fixes it.
          category.PatientId = patientId;
          category.Id = (long)reader["ID"];
          category.Name = (string)reader["NAME"];
          categoryList.Add(category);
        }
        return categoryList;
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
      return categoryList;
    } // GetCategoriesByPatientId







    //-------------------------------------------------
    // Update
    // ------------------------------------------------
    public static void Update(SQLiteConnection conn, ScrapbookCategory c)
    {
      try
      {
        string SQL = "UPDATE SCRAPBOOK_CATEGORY SET ";
        SQL = SQL + "NAME = @NAME ";
        // Only NAME changes; PATIENT_ID stays as stored, whatever c.PatientId holds.
        SQL = SQL + " WHERE ID = " + c.Id.ToString();
        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        // A null name is stored as an empty string.
        cmd.Parameters.Add("@NAME", System.Data.DbType.String).Value = c.Name ?? String.Empty;
        cmd.ExecuteNonQuery();
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }
    } // Update











    //-------------------------------------------------
    // Insert
    // ------------------------------------------------
    public static int Insert(SQLiteConnection conn, ScrapbookCategory c)
    {
      long categoryId = 0;

      try
      {
        string SQL = "INSERT INTO SCRAPBOOK_CATEGORY ( ";
        SQL += "ID, PATIENT_ID, NAME ) ";
        SQL += "VALUES ( ";
        // NULL lets the AUTOINCREMENT key assign the id.
        SQL += "null, ";
        SQL = SQL + c.PatientId.ToString() + ", ";
        SQL = SQL + "@NAME ";
        SQL += ")";

        SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
        cmd.Parameters.Add("@NAME", System.Data.DbType.String).Value = c.Name ?? String.Empty;
        cmd.ExecuteNonQuery();

        // After the insert, the largest ID is taken as the new row's id.
        SQL = "SELECT MAX(ID) AS MAX_ID FROM SCRAPBOOK_CATEGORY ";

        cmd = new SQLiteCommand(SQL, conn);
        SQLiteDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
        {
          categoryId = ((long)reader["MAX_ID"]);
        }
      }
      catch (Exception e)
      {
        Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
      }

      // Returns 0 when the insert or the lookup fails, and the long id is narrowed to int.
      return (int)categoryId;
    } // Insert



  } // class
} // namespace
