/*
 * Runs one borrowing scenario end to end through LmsDal's static calls: four adds by named
 * procedure, one issue of the new book to the new student, then a lookup of that student's id and
 * a listing of what the id has borrowed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using LMSBO;
using LMSDAL;

namespace Example
{
    public class Program
    {
        // Adds a publication, a branch, a book and a student, issues the book to the student and
        // prints the student's borrowed books (run after stubs/start.sh).
        public static void Main()
        {
            // The six-digit time of day keeps names apart between runs; for example, 14:05:09
            // gives "140509". Two runs within the same second would reuse the same names.
            string tag = DateTime.Now.ToString("HHmmss");
            LmsDal.IRecord(new SqlParameter("@Pubname", "Penguin " + tag), "spAddPub");
            LmsDal.IRecord1(new SqlParameter("@Branch_Name", "Computer " + tag), "spAddBranch");
            // The book names the publication and branch added just above, so those names must
            // match them exactly.
            LmsDal.IRecord2(new List<SqlParameter> {
                new SqlParameter("@Book_Name", "C# Basics " + tag), new SqlParameter("@Author", "Ann Lee"),
                new SqlParameter("@Pubname", "Penguin " + tag), new SqlParameter("@Branch_Name", "Computer " + tag),
                new SqlParameter("@Price", 250), new SqlParameter("@Quantity", 3) }, "spAddBook");
            LmsDal.IRecord3(new List<SqlParameter> {
                new SqlParameter("@Student_Name", "Ravi " + tag), new SqlParameter("@Branch_Name", "Computer " + tag),
                new SqlParameter("@Email", "ravi@example.com"), new SqlParameter("@Password", "secret") }, "spAddStudent");

            LmsDal.MultiDater("C# Basics " + tag, "Ravi " + tag, 14);

            int sid = LmsDal.FetchSid("spgetsid", "Ravi " + tag);
            foreach (borrow_book_bo b in LmsDal.BorrowBook(sid.ToString()))
            {
                Console.WriteLine(b.Bookname + ", issued " + b.Idate + " for " + b.Days + " days");
            }
        }
    }
}
