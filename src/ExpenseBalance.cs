using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;

/**
 * Details the current balance for a given expense
 * table.
 * */
namespace ObmeLio
{
	/// <summary>
	/// One row of EXPENSE_BALANCE. Balance and date are kept as text, so every calculation first
	/// turns Balance back into a number with Double.Parse.
	/// </summary>
	class ExpenseBalance
	{
		private long id;
		private long patientId;
		private string balance;
		private string date;
		public long Id { get => id; set => id = value; }

		public long PatientId { get => patientId; set => patientId = value; }
		public string Balance { get => balance; set => balance = value; }
		public string Date { get => date; set => date = value; }

		public ExpenseBalance()
		{
		}

		public void Dump()
		{
			string buf = "ExpenseBalance object ";
			buf += "\n ID: " + Id;
			buf += "\n PatientID: " + PatientId;
			buf += "\n Balance: " + Balance;
			buf += "\n Date: " + Date;
			Debug.WriteLine(buf);
		}

		public static void CreateTable(SQLiteConnection conn)
		{
			try
			{
				string createTable = "CREATE TABLE IF NOT EXISTS EXPENSE_BALANCE ";
				createTable += "(";
				createTable += "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ";
				createTable += "PATIENT_ID INTEGER, ";
				createTable += "BALANCE TEXT, ";
				createTable += "DATE TEXT ";
				createTable += ")";
				SQLiteCommand cmd = new SQLiteCommand(createTable, conn);
				cmd.ExecuteNonQuery();
				Debug.WriteLine("EXPENSE_BALANCE TABLE CREATED");
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		public static void DropTable(SQLiteConnection conn)
		{
			try
			{
				string dropTable = "DROP TABLE IF EXISTS EXPENSE_BALANCE ";
				SQLiteCommand cmd = new SQLiteCommand(dropTable, conn);
				cmd.ExecuteNonQuery();
				Debug.WriteLine("EXPENSE_BALANCE TABLE DROPPED");
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// If no row has this ID, the result has Id set but a null Balance and Date. A later
		/// Double.Parse on that Balance throws.
		/// </summary>
		public static ExpenseBalance GetById(SQLiteConnection conn, long id)
		{
			ExpenseBalance balance = new ExpenseBalance();
			try
			{
				string commandStr = "SELECT * FROM EXPENSE_BALANCE WHERE ID = " + id;
				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				while (sqlite_datareader.Read())
				{
					balance.Id = id;
					// These casts expect PATIENT_ID stored as an integer and BALANCE and DATE as
					// text. A NULL in any of them makes the cast throw into the catch, keeping
					// only the fields set before it.
					balance.PatientId = (long) sqlite_datareader["PATIENT_ID"];
					balance.Balance = (string) sqlite_datareader["BALANCE"];
					balance.Date = (string) sqlite_datareader["DATE"];
				}
			}catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			return balance;
		}

		/// <summary>
		/// Returns the new balance. It returns 0 when the cost is null, the exact string "0" or an
		/// error, so 0 also means nothing changed. "0.00" is not caught here. Example: stored "50",
		/// cost "12.5" gives 37.5, written as '37.5'.
		/// </summary>
		public static double SubtractAmountByPatientId(SQLiteConnection conn, long patientId, string costToSubtract)
		{
			double result = 0;

			//don't subtract 0 from balance
			if (costToSubtract == null || costToSubtract.Equals("0")) return 0;

			try
			{
				ExpenseBalance balance = ExpenseBalance.GetByPatientId(conn, patientId);
				// GetByPatientId never returns null. When the patient has no row it gives Balance
				// "0" and Id 0, so the UPDATE matches nothing and the row is inserted instead.
				// Example: cost "20" returns -20 and stores '-20'.
				if (balance != null)
				{
					double currentAmount = Double.Parse(balance.Balance);
					double adjustedAmt = Double.Parse(costToSubtract);

					result = currentAmount - adjustedAmt;

					// The double is written with its current-culture string form and read back
					// with current-culture Double.Parse. Stored text only parses again under the
					// same culture settings.
					string commandStr = "UPDATE EXPENSE_BALANCE SET BALANCE = '" + result + "' ";
					commandStr += " WHERE ID = " + balance.Id;

					SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
					if (cmd.ExecuteNonQuery() == 0)
					{
						InsertResult(conn, patientId, result);
					}
				}
			} catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			return result;
		}

		/// <summary>
		/// Same as SubtractAmountByPatientId with the sign flipped. Example: stored "37.5", amount
		/// "12.5" gives 50.
		/// </summary>
		public static double AddAmountByPatientId(SQLiteConnection conn, long patientId, string amountToAdd)
		{
			double result = 0;

			//don't add 0 to balance
			if (amountToAdd == null || amountToAdd.Equals("0")) return 0;

			try
			{
				ExpenseBalance balance = ExpenseBalance.GetByPatientId(conn, patientId);
				if (balance != null)
				{
					double currentAmount = Double.Parse(balance.Balance);
					double adjustedAmt = Double.Parse(amountToAdd);

					result = currentAmount + adjustedAmt;

					string commandStr = "UPDATE EXPENSE_BALANCE SET BALANCE = '" + result + "' ";
					commandStr += " WHERE ID = " + balance.Id;

					SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
					if (cmd.ExecuteNonQuery() == 0)
					{
						InsertResult(conn, patientId, result);
					}
				}
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			return result;
		}

		/// <summary>
		/// Starts the balance row of a patient who has none with the amount just computed.
		/// </summary>
		private static void InsertResult(SQLiteConnection conn, long patientId, double result)
		{
			ExpenseBalance eb = new ExpenseBalance();
			eb.PatientId = patientId;
			eb.Balance = result.ToString();
			eb.Date = DateTime.Now.Ticks.ToString();
			Insert(conn, eb);
		}

		/**
		 * This method returns a balance item by a give patient ID.
		 * This is useful to let us know how many dollars a patient
		 * has available to spend for services offered by ObmeLio.
		 * If the balance is negative, the patient may be locked out
		 * from using ObmeLio.
		 * */
		public static ExpenseBalance GetByPatientId(SQLiteConnection conn, long id)
		{
			ExpenseBalance balance = new ExpenseBalance();
			bool found = false;
			try
			{
				string commandStr = "SELECT * FROM EXPENSE_BALANCE WHERE PATIENT_ID = " + id;
				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				// If several rows share the patient ID, the last one read wins.
				while (sqlite_datareader.Read())
				{
					balance.Id = (long) sqlite_datareader["ID"];
					balance.PatientId = (long)sqlite_datareader["PATIENT_ID"];
					balance.Balance = (string)sqlite_datareader["BALANCE"];
					balance.Date = (string)sqlite_datareader["DATE"];
					found = true;
				}
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			// No match, or a failure before any row was read, leaves Id 0 and Balance "0", so
			// callers always get a usable object.
			if (!found)
			{
				balance.Balance = "0";
			}
			return balance;
		}

		public static void DeleteById(SQLiteConnection conn, long id)
		{
			try
			{
				string commandStr = "DELETE FROM EXPENSE_BALANCE WHERE ID = " + id;
				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/**
		 * This method returns the ID of the inserted row, or 0 when an
		 * existing balance was updated instead or an error occurred.
		 * */
		public static int Insert(SQLiteConnection conn, ExpenseBalance eb)
		{
			long last_id = 0;

			try
			{
				//try to get by patient id
				string commandStr = "SELECT * FROM EXPENSE_BALANCE WHERE PATIENT_ID = " + eb.PatientId;
				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				// An existing row turns this into an increment: Update adds eb.Balance to the
				// stored amount and does not replace it. Example: stored "100", eb.Balance "25"
				// gives 125.
				if (sqlite_datareader.Read())
				{
					//a balance record already exists, so update it
					long id = (long)sqlite_datareader["ID"];
					eb.Id = id;
					Update(conn, eb);
					return 0;
				}

			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
				return 0; // this should never happen
			}


			//its okay to add a negative balance -- it can stay this way until they pay, which brings it back to a positive amount.

			try
			{
				string commandStr = "INSERT INTO EXPENSE_BALANCE ( ";
				commandStr += "ID, PATIENT_ID, BALANCE, DATE ) ";
				commandStr += "VALUES ( ";
				commandStr += "null, ";
				commandStr += eb.PatientId + ", ";
				commandStr += "'" + Database.EscapeQuotes(eb.Balance) + "', ";
				commandStr += "'" + Database.EscapeQuotes(eb.Date) + "' ";
				commandStr += ")";

				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();

				//now get the last ID that was automatically created
				commandStr = "SELECT MAX(ID) AS MAX_ID FROM EXPENSE_BALANCE";
				cmd = new SQLiteCommand(commandStr, conn);
				SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

				while (sqlite_datareader.Read())
				{
					last_id = (long)sqlite_datareader["MAX_ID"];
				}
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
			// The long ID is cast to int, so IDs above int.MaxValue wrap around.
			return (int) last_id;
		}

		/// <summary>
		/// Adds eb.Balance to the stored balance and overwrites DATE and PATIENT_ID. If eb.Id
		/// matches no row, parsing the null balance throws and nothing is written.
		/// </summary>
		public static void Update(SQLiteConnection conn, ExpenseBalance eb)
		{
			try
			{

				//get the old balance amount and add it to the existing balance
				//if it exists
				ExpenseBalance storedBalance = ExpenseBalance.GetById(conn, eb.Id);
				double oldBalance = Double.Parse(storedBalance.Balance);
				double newBalance = Double.Parse(eb.Balance);
				double finalBalance = oldBalance + newBalance;

				string commandStr = "UPDATE EXPENSE_BALANCE SET ";
				commandStr += "BALANCE = '" + finalBalance + "',";
				commandStr += "DATE = '" + Database.EscapeQuotes(eb.Date) + "', ";
				commandStr += "PATIENT_ID = " + eb.PatientId + " ";
				commandStr += " WHERE ID = " + eb.Id;

				SQLiteCommand cmd = new SQLiteCommand(commandStr, conn);
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
			}
		}
	}
}
