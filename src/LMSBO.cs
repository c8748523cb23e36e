/*
 * Plain property holders that LmsDal returns from its reads: publications, branches, a student's
 * borrowed or returned books, and penalty records. Lmsbo has no members.
 */
using System;

namespace LMSBO
{
    public class Lmsbo
    {
    }

    public class Add_Publication_bo
    {
        public int Id { get; set; }
        public string Pubname { get; set; }
    }

    public class Add_Branch_bo
    {
        public int Id { get; set; }
        public string Branch_Name { get; set; }
    }

    public class borrow_book_bo
    {
        /// <summary>
        /// The tests read Idate for issued books and Rdate for returned ones, and Days holds the
        /// loan length given at issue.
        /// </summary>
        public string Bookname { get; set; }
        public int Days { get; set; }
        public DateTime Idate { get; set; }
        public DateTime Rdate { get; set; }
    }

    public class Penalty_Report_bo
    {
        public string Book_Name { get; set; }
        public int Price { get; set; }
        public int Penalty_Amount { get; set; }
        public string Detail { get; set; }
        public DateTime Date { get; set; }
    }
}
