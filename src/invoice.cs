/*
 * Builds an HTML invoice for one time-log project, saves it on the user's desktop and opens it.
 * Generate loads the project, takes the sender's address from the project's patient and the
 * recipient's from the customer given at construction. It then writes one table row per task with
 * its time and amount, followed by totals, terms and the rate. Amounts come from
 * CalculateLineItemAmountDue, which charges rateAmount per hour unless rate is "Flat"; under a
 * flat rate every line shows 0 and the flat amount becomes the total. If the project or customer
 * is not found no file is written, and any exception is handed to Util.Error.
 */
using ObmeLio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace ObmeLio
{
    class Invoice
    {
        private long timeLogProjectId;
        private long customerId; //taken from Combo box Selection
        private string invoiceNumber;
        private string terms;
        private long activePatientId;
        /// <summary>
        /// Running totals that Generate adds each task to. They start at zero only at construction,
        /// so a second Generate call on the same object adds onto the first call's totals.
        /// </summary>
        private decimal totalAmountDue = 0;
        private long totalHours = 0;
        private long totalMinutes = 0;
        /// <summary>
        /// Compared with "Flat" using case-sensitive Equals, so any other value, including "flat",
        /// is billed hourly. A null rate throws at the Flat checks; Generate's catch then logs the
        /// error and no file is written.
        /// </summary>
        private string rate;
        /// <summary>
        /// Dollars per hour for hourly billing, or the whole amount due for a flat rate.
        /// </summary>
        private double rateAmount;

        public Invoice(long timeLogProjectId, long custId, string invNumber, string terms, string rate, double rateAmount)
        {
            this.timeLogProjectId = timeLogProjectId;
            this.customerId = custId;
            this.invoiceNumber = invNumber;
            this.terms = terms;
            this.rate = rate;
            this.rateAmount = rateAmount;
        }

        /// <summary>
        /// Address block for the From cell, with lines joined by &lt;br&gt;. An empty field still
        /// leaves its &lt;br&gt;, so a blank line shows. If Patient.GetById returns null, the
        /// property access throws and Generate's catch ends the run.
        /// </summary>
        private string GetInvoiceFromAddress(long patientId)
        {
            string fromAddr;
            Patient p = Patient.GetById(ObmeLio.conn, patientId);
            fromAddr = p.FirstName + " " + p.LastName + "<br>";
            fromAddr = fromAddr + p.Addr1 + "<br>";
            fromAddr = fromAddr + p.Addr2 + "<br>";
            fromAddr = fromAddr + p.City + ", " + p.State + "<br>";
            fromAddr = fromAddr + p.Zip + "<br><br>";
            fromAddr = fromAddr + p.Email + "<br>";
            fromAddr = fromAddr + p.MobilePhoneNumber;
            return fromAddr;
        }

        /// <summary>
        /// Same layout for the Bill To cell, adding the contact name and phone.
        /// </summary>
        private string GetInvoiceToAddress(TimeLogCustomer customer)
        {
            string toAddr = customer.Name + "<br>";
            toAddr = toAddr + customer.Addr1 + "<br>";
            toAddr = toAddr + customer.Addr2 + "<br>";
            toAddr = toAddr + customer.City + ", " + customer.State + "<br>";
            toAddr = toAddr + customer.Zip + "<br>";
            toAddr = toAddr + customer.ContactName + "<br>";
            toAddr = toAddr + customer.Email + "<br>";
            toAddr = toAddr + customer.Phone + "<br>";
            return toAddr; 
        }

        public void Generate()
        {
            try
            {
                
                TimeLogProject tlp = TimeLogProject.GetById(ObmeLio.conn, timeLogProjectId);
                if (tlp != null)
                {
                    //set active patient
                    activePatientId = tlp.PatientId;

                    //Grab the Invoice header straight from the database 
                    string fromInfo = GetInvoiceFromAddress(activePatientId);

                    //return a customer based on the customer Id
                    TimeLogCustomer customer = TimeLogCustomer.GetById(ObmeLio.conn, customerId);
                    if(customer != null)
                    {
                        //Grab the Invoice header straight from the database 
                        string toInfo = GetInvoiceToAddress(customer); 
                        string html = "<!DOCTYPE html>";

                        html += "       <head><title> Invoice </title> ";
                       
                        html += "<style>";
                        html += "table.main {";
                        html += "border-collapse: collapse;";
                        html += "width: 1100px;";
                        html += "table-layout: fixed;";
                        html += "}";
                        html += "table td { ";
                        html += "padding: 5px;";
                        html += "border: solid 1px;";
                        html += "word-wrap: break-word;";
                        html += "}";
                        html += "</style>";
                        
                        html += "</head> ";
                        html += "<body>";
                        html += "<table style=\"width:1100px;\">";
                        html += "<tr>";
                        html += "<td> ";
                        html += "<table style=\"width: 300px\">";

                        html += "<tr><td>";
                        html += "Bill To:";
                        html += toInfo;
                        html += " </td></tr>";
                        html += "</table>";
                        html += "</td> ";

                        html += "<td>";
                        html += "<table style = \"width:400px\">";
                        html += "<tr><td><center><b><p style = \"font-size:50px\"> I N V O I C E</p></b></center></td></tr>";
                        // The date cell shows the current time, passed to FormatShortDate as a
                        // tick count in text.
                        html += "<tr><td><center>" + Database.FormatShortDate(System.DateTime.Now.Ticks.ToString()) + "</center></td></tr>";
                        html += "<tr><td><center>Invoice # " + invoiceNumber + "</center></td></tr>";
                        html += "</table>";
                        html += "</td>";

                        html += "<td>";

                        html += "<table style = \"width:300px\">";
                        html += "<tr><td>";
                        html += "From: ";
                        html += fromInfo;
                        html += "</td></tr>";
                        html += "</table>";
                        html += "</td>";
                        html += "</tr>";
                        html += "</table>";

                        html += "<br><br><br><br>";

                        html += "<table class=\"main\">";
                        html += "<tr><td style=\"width:40px\"></td><td style=\"width:835px\"><b>Work Completed</b></td><td style=\"width:90px\"><b>Hour/Mins</b></td><td style=\"width:90px\"><b>Amount</b></td></tr>";
                        // Row numbers start at 1 and go up by one per task.
                        int lineItemCount = 1;
                        List<TimeLogTask> taskList = TimeLogTask.GetTaskListByProjectId(ObmeLio.conn, timeLogProjectId);
                        foreach (TimeLogTask timeLogTask in taskList)
                        {
                            decimal lineItemAmountDue = 0;
                            lineItemAmountDue = CalculateLineItemAmountDue(timeLogTask);
                            html += "<tr>";
                            // Hours and minutes are printed as stored, without padding, so 3 hours
                            // and 5 minutes shows as 3:5.
                            html += "<td>" + lineItemCount + "</td><td>" + timeLogTask.LineItem + "</td><td>" + timeLogTask.Hours + ":" + timeLogTask.Minutes + "</td><td>" + lineItemAmountDue.ToString("0.00") + "</td>";
                            html += "</tr>";

                            //update count 
                            lineItemCount++;

                            //update amount due, total hours, total minutes
                            totalAmountDue = totalAmountDue + lineItemAmountDue;
                            // Minutes are summed raw here and carried into hours only by
                            // CalculateTotalHoursAndMinutes below.
                            totalHours = totalHours + timeLogTask.Hours;
                            totalMinutes = totalMinutes + timeLogTask.Minutes;

                        }

                        //complete calculation of total hours and minutes (1:120 = 2:00)
                        string totalHoursMins = CalculateTotalHoursAndMinutes(totalHours, totalMinutes);

                        //In the case of a flat rate, the flat rate amount is the total amount due
                        if (rate.Equals("Flat"))
                        {
                            // Replaces the sum of the line items, which is 0 under a flat rate,
                            // with the flat amount. For example, a flat rate of 500 gives a
                            // $500.00 total whatever the hours.
                            totalAmountDue = (decimal)rateAmount;
                        }
                        html += "<tr>";
                        html += "<td><b>Total</b></td ><td></td><td>" + totalHoursMins + "</td><td><b>$" + totalAmountDue.ToString("0.00") + "</b></td>";
                        html += "</tr>";

                        html += "<tr>";
                        html += "<td > Terms </td ><td colspan = \"200\">" + terms + "</td><td></td><td></td >";
                        html += "</tr>";
                        html += "</td >";

                       
                        // Rate line under the table: either the flat amount or the hourly rate,
                        // both formatted to two decimals.
                        string rateInfo = "";
                        if (rate.Equals("Flat"))
                        {
                            rateInfo = "Flat Rate Amount: $" + rateAmount.ToString("0.00");
                        }
                        else {
                            rateInfo = "Hourly Rate: $" + rateAmount.ToString("0.00");
                        }

                        html += "</table >";
                        html += "<table  style = \"width:1100\">";
                        html += "<tr>";
                        html += "<td colspan = \"700\">"+ rateInfo +"</td>";
                        html += "</tr>";
                        html += "</table>";

                        html += "</body>";
                        html += "</html>";

                        // Reached only when both the project and the customer were found.
                        WriteHtml(html);
                    }

                }
            }
            catch (Exception e)
            {
                Util.Error(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Saves to Desktop\ObmeLioInvoice under the user profile, replacing any earlier
        /// invoice with the same number, then opens it with the program registered for .html.
        /// CreateDirectory does nothing when the folder exists. Characters outside ASCII are
        /// written as '?'.
        /// </summary>
        private void WriteHtml(string html)
        {
            try
            {
                // Paths are joined with '/', which Windows accepts as well as '\'.
                string homeFolder = Environment.GetEnvironmentVariable("USERPROFILE");
                string folderPath = homeFolder + "/Desktop" + "/ObmeLioInvoice";
                Directory.CreateDirectory(folderPath);
                byte[] data = Encoding.ASCII.GetBytes(html);

                File.WriteAllBytes(folderPath + "/Invoice_" + invoiceNumber + ".html", data);
                System.Diagnostics.Process.Start(folderPath + "/Invoice_" + invoiceNumber + ".html");
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }

        }
        /// <summary>
        /// Returns hours * rateAmount + minutes / 60 * rateAmount, rounded to cents. At 30 per
        /// hour, 3 hours 28 minutes gives 90 + 28/60*30 = 90 + 14 = 104.00. Math.Round on a decimal
        /// rounds a midpoint to the even digit, so 2.345 becomes 2.34. If anything throws, the
        /// error is logged and 0 is returned.
        /// </summary>
        private decimal CalculateLineItemAmountDue(TimeLogTask task)
        {
            decimal lineItemAmount = 0;
            try
            {
                //Hourly Rate = Rate / Time = $30/hour
                //Convert time worked to decimal and multiply to calculate amount
                //Example timeWorkedHours = 3:28 = 3.466666667
                //Amount Due = timeWorkedHours * hourlyRate

                //for a Flat Rate, Line Item Amount is 0
                if (rate.Equals("Flat"))
                {
                    // Under a flat rate each line shows 0, and Generate substitutes the flat
                    // amount as the total.
                    return 0;
                }

                //Convert minutes to decimal and add to total hours decimal
                double minutesAsHours = task.Minutes / 60.0;
                double minutesDouble = minutesAsHours * rateAmount;

                //Convert hours to decimal
                double hoursDouble = task.Hours * rateAmount;

                double hourlyTotal = hoursDouble + minutesDouble;
                //change from double to decimal
                decimal amountDue = (decimal)hourlyTotal;

                //Round to 2 places
                lineItemAmount = Math.Round(amountDue, 2);
            }
            catch (Exception e)
            {
                Util.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, e);
            }
            return lineItemAmount;
        }

        /// <summary>
        /// Carries whole hours out of the minutes total and returns the result as hours:minutes.
        /// With 1 hour and 120 minutes, the remainder is 0 and 2 hours are added, giving "3:0"; 2
        /// hours and 75 minutes give "3:15". Minutes are not zero-padded.
        /// </summary>
        private string CalculateTotalHoursAndMinutes(long hours, long minutes)
        {
            //convert minutes to decimals -- 1:120 -> 180 or 3:00
            string totalTime;

            //Get remainder minutes after dividing by 60
            long remainderMinutes = minutes % 60;

            //Get count of hours -> for 180 minutes that would be 3
            long hourCount = minutes / 60;

            //add remainder to hours
            hours = hours + hourCount;

            totalTime = hours + ":" + remainderMinutes;

            return totalTime;

        }
    }
}
