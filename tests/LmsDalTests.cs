/*
 * xUnit facts drive LmsDal's static calls end to end and check each write through other LmsDal
 * reads rather than through the database directly. Small helpers build the SqlParameter lists for
 * adding books and students and for logging in, and Stock reads one book's quantity row. Each fact
 * makes the records it needs under fresh names first. Some facts share the branch "CS" and
 * publication "Pub", so checks on branch-wide lists look for a matching entry rather than an exact
 * count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LMSBO;
using LMSDAL;
using Xunit;

namespace LMSDAL.Tests
{
    // Runs every job of LmsDal against the SQL Server stand-in (start it with stubs/start.sh).
    // Names are made unique, so the tests need no fresh database.
    public class LmsDalTests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and the first ten are kept, as in
        /// "Pub 3f2a9c01bd". A clash between runs is therefore very unlikely.
        /// </summary>
        static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Author and price are fixed, and the FetchBookData check below expects exactly those
        /// values. The facts expect 1 on a first add and 0 when the same book is added again.
        /// </summary>
        static int AddBook(string book, string pub, string branch, int quantity)
        {
            return LmsDal.IRecord2(new List<SqlParameter> {
                new SqlParameter("@Book_Name", book), new SqlParameter("@Author", "Ann Lee"),
                new SqlParameter("@Pubname", pub), new SqlParameter("@Branch_Name", branch),
                new SqlParameter("@Price", 250), new SqlParameter("@Quantity", quantity) }, "spAddBook");
        }

        static int AddStudent(string name, string branch, string password)
        {
            return LmsDal.IRecord3(new List<SqlParameter> {
                new SqlParameter("@Student_Name", name), new SqlParameter("@Branch_Name", branch),
                new SqlParameter("@Email", "s@example.com"), new SqlParameter("@Password", password) }, "spAddStudent");
        }

        /// <summary>
        /// The facts expect 1 when name and password match and -1 otherwise.
        /// </summary>
        static int Login(string name, string password)
        {
            return LmsDal.Ulogin(new List<SqlParameter> {
                new SqlParameter("@Student_Name", name), new SqlParameter("@Password", password) }, "spLogin");
        }

        /// <summary>
        /// Reads the first row of the first table, so it throws when no row comes back for the
        /// book.
        /// </summary>
        static DataRow Stock(string book)
        {
            return LmsDal.FetchBookData1("spFetchBookData1", book).Tables[0].Rows[0];
        }

        [Fact]
        public void LoginNeedsTheRightPasswordAndTakesAChangedOne()
        {
            string name = Unique("Student");
            Assert.Equal(1, AddStudent(name, "CS", "old"));
            Assert.Equal(1, Login(name, "old"));
            Assert.Equal(-1, Login(name, "wrong"));

            // FetchSid's result is the student id that ChangePassword takes, so the change goes to
            // the student just added.
            LmsDal.ChangePassword("new", LmsDal.FetchSid("spgetsid", name), "spChangePassword");
            Assert.Equal(1, Login(name, "new"));
            // The old password must stop working, not just the new one start working.
            Assert.Equal(-1, Login(name, "old"));
        }

        [Fact]
        public void PublicationIsAddedOnceListedRenamedAndDeleted()
        {
            string name = Unique("Pub");
            Assert.Equal(1, LmsDal.IRecord(new SqlParameter("@Pubname", name), "spAddPub"));
            // A repeated name is expected to give 0 rather than an exception.
            Assert.Equal(0, LmsDal.IRecord(new SqlParameter("@Pubname", name), "spAddPub"));
            Add_Publication_bo pub = LmsDal.GetAll().Single(p => p.Pubname == name);
            // The Id column is cast to int, so it must come back as int, not long.
            Assert.Contains(LmsDal.FetchPub("spSelectPub").Tables[0].Rows.Cast<DataRow>(), r => (int)r["Id"] == pub.Id);

            LmsDal.UpdatePublication(pub.Id, name + " new");
            Assert.Equal(name + " new", LmsDal.GetAll().Single(p => p.Id == pub.Id).Pubname);
            LmsDal.DeleteRow(pub.Id);
            Assert.DoesNotContain(LmsDal.GetAll(), p => p.Id == pub.Id);
        }

        [Fact]
        public void BranchIsAddedOnceListedRenamedAndDeleted()
        {
            string name = Unique("Branch");
            Assert.Equal(1, LmsDal.IRecord1(new SqlParameter("@Branch_Name", name), "spAddBranch"));
            Assert.Equal(0, LmsDal.IRecord1(new SqlParameter("@Branch_Name", name), "spAddBranch"));
            Add_Branch_bo branch = LmsDal.GetAll_2().Single(b => b.Branch_Name == name);
            // This list is matched by name, while the publication list above is matched by Id.
            Assert.Contains(LmsDal.FetchBranch("spSelectBranch").Tables[0].Rows.Cast<DataRow>(), r => (string)r["Branch_Name"] == name);

            LmsDal.UpdateBranch(branch.Id, name + " new");
            Assert.Equal(name + " new", LmsDal.GetAll_2().Single(b => b.Id == branch.Id).Branch_Name);
            LmsDal.DeleteRow_1(branch.Id);
            Assert.DoesNotContain(LmsDal.GetAll_2(), b => b.Id == branch.Id);
        }

        [Fact]
        public void BookIsAddedOnceWithAllCopiesAvailableAndFoundByPublicationAndBranch()
        {
            string book = Unique("Book"), pub = Unique("Pub"), branch = Unique("Branch");
            Assert.Equal(1, AddBook(book, pub, branch, 3));
            Assert.Equal(0, AddBook(book, pub, branch, 3));

            DataRow row = Stock(book);
            // Available_Quantity should equal Quantity minus Rented_Quantity, which is 3 - 0 = 3
            // here.
            Assert.Equal(3, (int)row["Quantity"]);
            Assert.Equal(0, (int)row["Rented_Quantity"]);
            Assert.Equal(3, (int)row["Available_Quantity"]);
            Assert.Equal(book, LmsDal.FetchBookName(pub, "spFetchBookName").Tables[0].Rows[0]["Book_Name"]);
            DataRow data = LmsDal.FetchBookData(new SqlParameter("@Branch_Name", branch), new SqlParameter("@Pubname", pub), "spFetchBookData").Tables[0].Rows[0];
            // The ItemArray comparison fixes both the column order and the types: name, author,
            // price as int, then quantity.
            Assert.Equal(new object[] { book, "Ann Lee", 250, 3 }, data.ItemArray);
        }

        [Fact]
        public void StudentIsAddedOnceFoundAndUpdated()
        {
            string name = Unique("Student"), branch = Unique("Branch");
            Assert.Equal(1, AddStudent(name, branch, "pw"));
            Assert.Equal(0, AddStudent(name, branch, "pw"));

            int sid = LmsDal.FetchSid("spgetsid", name);
            Assert.Equal(name, LmsDal.FetchSName(new SqlParameter("@Branch_Name", branch), "spFetchSName").Tables[0].Rows[0]["Student_Name"]);
            Assert.Contains(LmsDal.FetchSname1("spSelectStudent").Tables[0].Rows.Cast<DataRow>(), r => (int)r["Id"] == sid);
            // The branch comes before the student's name in this row.
            Assert.Equal(new object[] { branch, name }, LmsDal.FetchSbn("spFetchSbn", sid).Tables[0].Rows[0].ItemArray);
            Assert.Equal(sid, LmsDal.FetchStuDetail1("spFetchStuDetail1", name).Tables[0].Rows[0]["Id"]);

            LmsDal.UpdateStuDetail(new List<SqlParameter> {
                new SqlParameter("@Id", sid), new SqlParameter("@Student_Name", name),
                new SqlParameter("@Branch_Name", branch), new SqlParameter("@Email", "new@example.com") }, "spUpdateStuDetail");
            Assert.Equal(new object[] { sid, name, branch, "new@example.com" }, LmsDal.FetchStuDetail("spFetchStuDetail", sid).Tables[0].Rows[0].ItemArray);
        }

        [Fact]
        public void IssuedBookIsListedAsBorrowedAndTakenFromStock()
        {
            string book = Unique("Book"), name = Unique("Student");
            // The names "Pub" and "CS" are shared with other facts, so branch-wide results below
            // can hold their books as well.
            AddBook(book, "Pub", "CS", 2);
            AddStudent(name, "CS", "pw");
            int sid = LmsDal.FetchSid("spgetsid", name);

            // With 2 copies and one issue, the stock row below should read 1 rented and 1
            // available.
            Assert.Equal(1, LmsDal.MultiDater(book, name, 14));
            DataRow row = Stock(book);
            Assert.Equal(1, (int)row["Rented_Quantity"]);
            Assert.Equal(1, (int)row["Available_Quantity"]);
            borrow_book_bo borrowed = Assert.Single(LmsDal.BorrowBook(sid.ToString()));
            Assert.Equal(book, borrowed.Bookname);
            Assert.Equal(14, borrowed.Days);
            // The issue date is expected to be about now. A minute's slack either side allows for
            // slow calls and clock skew between test and database.
            Assert.InRange(borrowed.Idate, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // Contains is used rather than Single because other facts issue books in branch "CS"
            // too.
            Assert.Contains(LmsDal.FetchBranchStudents("CS"), b => b.Bookname == book);
            Assert.Equal(book, LmsDal.ShowData(name, "spShowData").Tables[0].Rows[0]["Book_Name"]);
            DataRow rent = LmsDal.FetchRentData("spFetchRentData", book, sid).Tables[0].Rows[0];
            // The return date should be the issue date plus the 14 days given, to within a second.
            Assert.Equal(borrowed.Idate.AddDays(14), (DateTime)rent["Return_Date"], TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void NoCopyIsIssuedWhenNoneIsAvailable()
        {
            string book = Unique("Book"), first = Unique("Student"), second = Unique("Student");
            AddBook(book, "Pub", "CS", 1);
            AddStudent(first, "CS", "pw");
            AddStudent(second, "CS", "pw");
            LmsDal.MultiDater(book, first, 7);

            // The second student still gets 1 back even though the only copy is out, so the result
            // alone does not show whether a copy was issued. The empty borrow list and unchanged
            // stock do show it.
            Assert.Equal(1, LmsDal.MultiDater(book, second, 7));
            Assert.Empty(LmsDal.BorrowBook(LmsDal.FetchSid("spgetsid", second).ToString()));
            DataRow row = Stock(book);
            Assert.Equal(1, (int)row["Rented_Quantity"]);
            Assert.Equal(0, (int)row["Available_Quantity"]);
        }

        [Fact]
        public void PenaltyReturnsTheBookAndIsReported()
        {
            string book = Unique("Book"), name = Unique("Student");
            AddBook(book, "Pub", "CS", 2);
            AddStudent(name, "CS", "pw");
            int sid = LmsDal.FetchSid("spgetsid", name);
            LmsDal.MultiDater(book, name, 7);

            // Price and penalty amount go in as the strings "250" and "30" and are expected back
            // as ints in the report.
            Assert.Equal(1, LmsDal.InstPen("spInsertPenalty", sid, book, "250", "30", "returned late"));
            // Recording the penalty is expected to end the loan. The book leaves the borrowed list
            // and shows in the returned list, and both copies are available again.
            Assert.Empty(LmsDal.BorrowBook(sid.ToString()));
            borrow_book_bo returned = Assert.Single(LmsDal.ReturnBook(sid.ToString()));
            Assert.Equal(book, returned.Bookname);
            Assert.InRange(returned.Rdate, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            DataRow row = Stock(book);
            Assert.Equal(0, (int)row["Rented_Quantity"]);
            Assert.Equal(2, (int)row["Available_Quantity"]);
            Penalty_Report_bo penalty = Assert.Single(LmsDal.Penalty_Report_Show(sid.ToString()));
            Assert.Equal(book, penalty.Book_Name);
            Assert.Equal(250, penalty.Price);
            Assert.Equal(30, penalty.Penalty_Amount);
            Assert.Equal("returned late", penalty.Detail);
        }

        // The pool holds 100 connections: a call that leaves its connection open fails on the 101st.
        [Fact]
        public void RepeatedCallsGiveTheirConnectionsBack()
        {
            string name = Unique("Student"), pub = Unique("Pub");
            AddStudent(name, "CS", "pw");
            int sid = LmsDal.FetchSid("spgetsid", name);
            // Runs 101 rounds, one more than the pool holds, each with seven calls. Most adds
            // repeat names already added, so they exercise the duplicate case.
            for (int i = 0; i < 101; i++)
            {
                Assert.Equal(1, Login(name, "pw"));
                LmsDal.IRecord(new SqlParameter("@Pubname", pub), "spAddPub");
                LmsDal.IRecord1(new SqlParameter("@Branch_Name", pub), "spAddBranch");
                AddBook(pub, pub, "CS", 1);
                AddStudent(name, "CS", "pw");
                LmsDal.UpdateStuDetail(new List<SqlParameter> { new SqlParameter("@Id", sid), new SqlParameter("@Student_Name", name),
                    new SqlParameter("@Branch_Name", "CS"), new SqlParameter("@Email", "s@example.com") }, "spUpdateStuDetail");
                LmsDal.ChangePassword("pw", sid, "spChangePassword");
            }
        }

        [Fact]
        public void FailingProcedureRaisesSqlException()
        {
            // No procedure of that name exists, so the failure must reach the caller as
            // SqlException rather than as an empty or null result.
            Assert.Throws<SqlException>(() => LmsDal.FetchPub("spNoSuchProcedure"));
        }
    }
}
