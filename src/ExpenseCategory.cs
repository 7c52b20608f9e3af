/*
 * Keeps each patient's expense categories in the SQLite table EXPENSE_CATEGORY through static
 * methods that build a SQL string, run it on the caller's open connection and send any exception
 * to Util.Error instead of throwing it. CreateTable has to have run before rows can be written or
 * read. PopulateDefaultExpenseCategories seeds a fixed list for one patient, and Insert adds one
 * row and hands back its new ID. The readers return "" or an empty list when nothing matches or
 * the query fails. A row belongs to a patient only through the value in PATIENT_ID.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLio
{
	/// <summary>
	/// Holds one EXPENSE_CATEGORY row. Insert does not write the new ID back into Id, so a fresh
	/// object keeps Id 0 unless the caller assigns the returned value.
	/// </summary>
	class ExpenseCategory
	{
		private long id;
		private string name;
		private long patientId;
		public long Id { get => id; set => id = value; }
		public string Name { get => name; set => name = value; }
		public long PatientId { get => patientId; set => patientId = value; }

		public ExpenseCategory()
		{
		}

		/// <summary>
		/// Removes the table and every patient's categories. IF EXISTS makes a call on a missing
		/// table change nothing.
		/// </summary>
		public static void DropTable(SQLiteConnection conn)
		{

			try
			{
				string dropTable = "DROP TABLE IF EXISTS EXPENSE_CATEGORY ";
				SQLiteCommand cmd = new SQLiteCommand(dropTable, conn);
				cmd.ExecuteNonQuery();
				Debug.WriteLine("EXPENSE_CATEGORY TABLE DROPPED");
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/**
		 * This method will inster several new categories into the database
		 * each time a user makes a new account.
		 * */
		public static void PopulateDefaultExpenseCategories(SQLiteConnection conn, long patientId)
		{
			// One try wraps the whole loop, so an exception on one name stops the loop and the
			// rows inserted before it stay in place.
			try
			{
				// "NO CATEGORY" is stored like any other name; ExpenseManageCategoriesForm leaves
				// that exact name out of its list.
				string[] arrayOfCategories = {
					"NO CATEGORY",
					"Car",
					"Child Support",
					"Clothing",
					"Credit Card Payment",
					"Computer",
					"Daycare/Baby Sitter",
					"Donation",
					"Electricity",
					"Entertainment",
					"Food",
					"Furniture",
					"Gas",
					"Gym Membership",
					"Health/Medical",
					"Home Maintenance",
					"Insurance",
					"Internet/ISP",
					"Loans",
					"Medication",
					"Membership Fee",
					"Mortgage",
					"Motorcycle",
					"Office Supplies",
					"Phone",
					"Rent",
					"School Supplies",
					"Software",
					"Travel",
					"Truck",
					"Tuition",
					"Utilities",
					"Water",
					"Other"
				};

				// Each name is a separate INSERT. The table has no unique constraint, so calling
				// this twice for the same patient stores every name twice.
				foreach (string c in arrayOfCategories)
				{
					string commandStr = "INSERT INTO EXPENSE_CATEGORY(ID, NAME, PATIENT_ID) ";
					commandStr += "VALUES( ";
					// Passing null for ID lets AUTOINCREMENT assign the key.
					commandStr = commandStr + "null, '" + c + "', " + patientId + " )";

					SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// IF NOT EXISTS keeps the existing rows when this runs again. PATIENT_ID is a plain
		/// integer column with no foreign key.
		/// </summary>
		public static void CreateTable(SQLiteConnection conn)
		{
			try
			{
				string createTable = "CREATE TABLE IF NOT EXISTS EXPENSE_CATEGORY ( ";
				createTable += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
				createTable += "PATIENT_ID INTEGER, ";
				createTable += "NAME  TEXT ";
				createTable += ")";
				SQLiteCommand cmd = new SQLiteCommand(createTable, conn);
				cmd.ExecuteNonQuery();
				Debug.WriteLine("EXPENSE_CATEGORY TABLE CREATED");
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// An ID that matches no row deletes nothing and raises no error.
		/// </summary>
		public static void DeleteById(SQLiteConnection conn, long categoryId)
		{
			try
			{
				string commandStr = "DELETE FROM EXPENSE_CATEGORY WHERE ID = " + categoryId;

				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();
			} catch (Exception ex)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		public static string GetCategoryNameById(SQLiteConnection conn, long categoryId)
		{
			// Stays "" when no row matches or the query throws. ID is the primary key, so the loop
			// reads at most one row.
			string name = "";
			try
			{
				string commandStr = "SELECT * FROM EXPENSE_CATEGORY WHERE ID = " + categoryId;
				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				while (sqlite_datareader.Read())
				{
					name = (string)sqlite_datareader["NAME"];
				}
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			return name;
		}

		public static List<ExpenseCategory> GetCategoriesByPatientId(SQLiteConnection conn, long patientId)
		{
			List<ExpenseCategory> categories = new List<ExpenseCategory>();
			try
			{
				// ORDER BY NAME uses SQLite's default binary collation, so uppercase sorts first.
				// For example, "Zoo" comes before "apple".
				string commandStr = "SELECT * FROM EXPENSE_CATEGORY WHERE PATIENT_ID = " + patientId + " ORDER BY NAME ";
				using SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				using SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				while (sqlite_datareader.Read())
				{
					ExpenseCategory ec = new ExpenseCategory();
					// Taken from the parameter instead of the column; the WHERE clause makes the
					// two equal.
					ec.PatientId = patientId;
					ec.Id = (long)sqlite_datareader["ID"];
					ec.Name = (string)sqlite_datareader["NAME"];
					categories.Add(ec);
				}
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			return categories;
		}

		/// <summary>
		/// Only NAME is changed, and PatientId is ignored. An Id that matches no row (for example
		/// 0) updates nothing.
		/// </summary>
		public static void Update(SQLiteConnection conn, ExpenseCategory c)
		{
			try
			{
				string commandStr = "UPDATE EXPENSE_CATEGORY SET ";
				commandStr = commandStr + "NAME = '" + Database.EscapeQuotes(c.Name) + "' ";
				commandStr = commandStr + " WHERE ID = " + c.Id;

				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/**
		 * This method returns the ID of the inserted row or 0 in the instance
		 * of an error.
		 * */
		public static int Insert(SQLiteConnection conn, ExpenseCategory c)
		{
			// Stays 0 if the INSERT or the read-back throws, which gives the documented error
			// result.
			long last_id = 0;

			try
			{
				string commandStr = "INSERT INTO EXPENSE_CATEGORY ( ";
				commandStr += "ID, PATIENT_ID, NAME ) ";
				commandStr += "VALUES ( ";
				commandStr += "null, ";
				commandStr += c.PatientId + ", ";
				commandStr = commandStr + "'" + Database.EscapeQuotes(c.Name) + "' ";
				commandStr += ")";

				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();

				//now get the last ID that was automatically created
				commandStr = "SELECT MAX(ID) AS MAX_ID FROM EXPENSE_CATEGORY ";
				// AUTOINCREMENT never reuses or lowers IDs, so the row just inserted holds the
				// highest ID when nothing else has inserted in between.
				cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				while (sqlite_datareader.Read())
				{
					last_id = (long)sqlite_datareader["MAX_ID"];
				}
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}

			return (int) last_id;
		}
	}
}
