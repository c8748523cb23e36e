/*
 * Gives the library application its database access through static methods. Each method reads the
 * LMSCS connection string, creates its own SqlConnection, runs a stored procedure and disposes the
 * connection when its using block ends. Callers either pass a procedure name with ready-made
 * SqlParameter objects, or pass plain values that the method wraps in parameters with fixed names.
 * Results come back in one of three shapes: an int read from the first cell of the first row, a
 * disconnected DataSet, or a list of LMSBO business objects mapped column by column from a
 * SqlDataReader. No state is shared between calls, so the methods can be called in any order.
 * MultiDater is the one method that chains several procedures on one connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using LMSBO;

namespace LMSDAL
{
    public class LmsDal
    {
        Lmsbo lbo = new Lmsbo();

        /// <summary>
        /// Runs the login procedure named by query with the caller's parameters and returns the
        /// first cell of its first result row as an int.
        /// </summary>
        public static int Ulogin(List<SqlParameter> aj, string query)
        {
            // ConnectionStrings returns null when no LMSCS entry exists, so a missing config entry
            // surfaces here as a NullReferenceException.
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            // The using block disposes, and so closes, the connection on every path out, including
            // the return statements and any exception from Fill.
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                // A null list throws here. An empty list skips the loop, and the procedure then
                // runs with no parameters.
                if (aj.Count > 0)
                {
                    foreach (SqlParameter prs in aj)
                    {
                        // Each SqlParameter is attached to this command's collection. ADO.NET
                        // rejects adding a parameter that already belongs to another command, so
                        // callers need fresh parameter objects for each call.
                        cmd.Parameters.Add(prs);
                    }
                }
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Fill executes the procedure and copies its first result set into dt; any later
                // result sets are not read.
                da.Fill(dt);

                // Throws if the procedure returns no row. DBNull in that cell also throws, because
                // Convert.ToInt32 cannot convert it.
                int IsUserFound = Convert.ToInt32(dt.Rows[0][0]);
                // Every branch returns the cell's value unchanged, so a result of 1 gives 1, -1
                // gives -1, and 0 or 5 come back as 0 or 5.
                if (IsUserFound == 1) { return 1; }
                else if (IsUserFound == -1) { return -1; }
                else { return IsUserFound; }
            }
        }

        /// <summary>
        /// Runs the procedure named by query with one caller-built parameter and reduces its first
        /// result cell to a success flag.
        /// </summary>
        public static int IRecord(SqlParameter pname, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The caller chooses the parameter's name and value, so it must match what the
                // named procedure expects.
                cmd.Parameters.Add(pname);
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);

                // Throws on an empty result set or on DBNull, as in Ulogin.
                int IsRecordAdded = Convert.ToInt32(dt.Rows[0][0]);
                // Only an exact 1 counts as success. A result of 2, -1 or 0 all return 0.
                if (IsRecordAdded == 1)
                { return 1; }
                else
                { return 0; }
            }
        }
        /// <summary>
        /// Behaves exactly like IRecord: one caller-built parameter, then 1 only when the first
        /// cell is 1, otherwise 0.
        /// </summary>
        public static int IRecord1(SqlParameter pname, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(pname);
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);

                int IsRecordAdded = Convert.ToInt32(dt.Rows[0][0]);
                if (IsRecordAdded == 1)
                { return 1; }
                else
                { return 0; }
            }
        }

        /// <summary>
        /// Like IRecord, but takes any number of caller-built parameters, which suits procedures
        /// that insert a record with several fields.
        /// </summary>
        public static int IRecord2(List<SqlParameter> aj, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                if (aj.Count > 0)
                {
                    foreach (SqlParameter prs in aj)
                    {
                        cmd.Parameters.Add(prs);

                    }
                }

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                // The first cell of the first row decides the result. A missing row or DBNull
                // throws before the comparison.
                int IsRecordAdded = Convert.ToInt32(dt.Rows[0][0]);
                // A result of 1 maps to 1; any other value, for example 3, maps to 0.
                if (IsRecordAdded == 1)
                { return 1; }
                else
                { return 0; }
            }
        }

        /// <summary>
        /// Same flow as IRecord2: adds every parameter from aj1, runs the procedure, and returns 1
        /// only when the first cell equals 1.
        /// </summary>
        public static int IRecord3(List<SqlParameter> aj1, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                if (aj1.Count > 0)
                {
                    foreach (SqlParameter prs in aj1)
                    {
                        cmd.Parameters.Add(prs);

                    }
                }

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                int IsRecordAdded = Convert.ToInt32(dt.Rows[0][0]);
                if (IsRecordAdded == 1)
                { return 1; }
                else
                { return 0; }
            }
        }

        /// <summary>
        /// Runs spDeletePub with the given Id. Nothing is returned, and an Id that matches no row
        /// raises no error here.
        /// </summary>
        public static void DeleteRow(int Id)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spDeletePub", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter prm = new SqlParameter("@Id", Id);
                cmd.Parameters.Add(prm);
                // The connection is opened only after the command is fully built; ExecuteNonQuery
                // requires an open connection.
                con.Open();
                // The affected-row count returned by ExecuteNonQuery is discarded, so callers
                // cannot tell whether anything was deleted.
                cmd.ExecuteNonQuery();

            }
        }

        public static void DeleteRow_1(int Id)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spDeleteBranch", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter prm = new SqlParameter("@Id", Id);
                cmd.Parameters.Add(prm);
                con.Open();
                cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Reads every row spSelectPub returns into Add_Publication_bo objects, in the order the
        /// procedure yields them. An empty result gives an empty list, not null.
        /// </summary>
        public static List<Add_Publication_bo> GetAll()
        {
            List<Add_Publication_bo> lst = new List<Add_Publication_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spSelectPub", con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                // The reader streams rows forward only. It is closed along with the connection
                // when the using block ends.
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    Add_Publication_bo p = new Add_Publication_bo();
                    // A DBNull or non-numeric Id makes Convert.ToInt32 throw, which aborts the
                    // whole list.
                    p.Id = Convert.ToInt32(rdr["Id"]);
                    // ToString on DBNull yields an empty string, so a null Pubname becomes ""
                    // instead of throwing.
                    p.Pubname = rdr["Pubname"].ToString();
                    lst.Add(p);
                }
            }
            return lst;
        }

        /// <summary>
        /// Mirrors GetAll for branches: maps the Id and Branch_Name columns of spSelectBranch into
        /// Add_Branch_bo objects.
        /// </summary>
        public static List<Add_Branch_bo> GetAll_2()
        {
            List<Add_Branch_bo> lst = new List<Add_Branch_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {

                SqlCommand cmd = new SqlCommand("spSelectBranch", con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    Add_Branch_bo p = new Add_Branch_bo();
                    p.Id = Convert.ToInt32(rdr["Id"]);
                    p.Branch_Name = rdr["Branch_Name"].ToString();
                    lst.Add(p);
                }

            }
            return lst;

        }


        /// <summary>
        /// Sends the new name for publication Id to spUpdatePub. Whether any row changed is not
        /// reported.
        /// </summary>
        public static void UpdatePublication(int Id, string Pubname)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spUpdatePub", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter prm1 = new SqlParameter("@Id", Id);
                // The parameter names must match the procedure's own, since SQL Server binds
                // stored procedure arguments by name.
                SqlParameter prm2 = new SqlParameter("@Pubname", Pubname);
                cmd.Parameters.Add(prm1);
                cmd.Parameters.Add(prm2);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static void UpdateBranch(int Id, string Branch_Name)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spUpdateBranch", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter prm1 = new SqlParameter("@Id", Id);
                SqlParameter prm2 = new SqlParameter("@Branch_Name", Branch_Name);
                cmd.Parameters.Add(prm1);
                cmd.Parameters.Add(prm2);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the rows spBorrowBook returns for one id, each mapped to a borrow_book_bo with
        /// book name, day count and issue date.
        /// </summary>
        public static List<borrow_book_bo> BorrowBook(string ssid)
        {
            List<borrow_book_bo> blst = new List<borrow_book_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {

                SqlCommand cmd = new SqlCommand("spBorrowBook", con);
                // The id arrives as text. "42" becomes 42, a null string becomes 0, and text such
                // as "4a" throws FormatException before the connection is opened.
                SqlParameter PARAM1 = new SqlParameter("@Psid", Convert.ToInt32(ssid));
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(PARAM1);

                con.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    borrow_book_bo p = new borrow_book_bo();
                    p.Bookname = rdr["Book_Name"].ToString();
                    p.Days = Convert.ToInt32(rdr["Days"]);
                    // Convert.ToDateTime throws on DBNull, so every row must carry an Issue_Date.
                    p.Idate = Convert.ToDateTime(rdr["Issue_Date"]);
                    blst.Add(p);
                }

            }
            return blst;

        }


        /// <summary>
        /// Like BorrowBook, but calls spReturnBook and also fills Rdate from the Return_Date
        /// column.
        /// </summary>
        public static List<borrow_book_bo> ReturnBook(string ssid1)
        {
            List<borrow_book_bo> cblst = new List<borrow_book_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spReturnBook", con);
                // Same text-to-int conversion as BorrowBook: null gives 0 and non-numeric text
                // throws.
                SqlParameter PARAM2 = new SqlParameter("@Psid1", Convert.ToInt32(ssid1));
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(PARAM2);
                con.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    borrow_book_bo p = new borrow_book_bo();
                    p.Bookname = rdr["Book_Name"].ToString();
                    p.Idate = Convert.ToDateTime(rdr["Issue_Date"]);
                    // A row whose Return_Date is DBNull throws here and aborts the whole list.
                    p.Rdate = Convert.ToDateTime(rdr["Return_Date"]);
                    p.Days = Convert.ToInt32(rdr["Days"]);
                    cblst.Add(p);
                }

            }
            return cblst;

        }


        /// <summary>
        /// Builds penalty report lines for one id from spPenaltyShow, one Penalty_Report_bo per
        /// row.
        /// </summary>
        public static List<Penalty_Report_bo> Penalty_Report_Show(string sid)
        {
            List<Penalty_Report_bo> prblst = new List<Penalty_Report_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            // The conversion runs before any connection is created, so invalid text fails without
            // touching the database.
            int nsid = Convert.ToInt32(sid);
            using (SqlConnection con = new SqlConnection(strcon))
            {

                SqlCommand cmd = new SqlCommand("spPenaltyShow", con);
                SqlParameter PARAM2 = new SqlParameter("@Dis", nsid);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(PARAM2);
                con.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    Penalty_Report_bo p = new Penalty_Report_bo();


                    p.Book_Name = rdr["Book_Name"].ToString();
                    // If Price holds a fractional value, Convert.ToInt32 rounds to the nearest
                    // integer with halves going to the even number, so 12.5 becomes 12 and 13.5
                    // becomes 14.
                    p.Price = Convert.ToInt32(rdr["Price"]);
                    p.Penalty_Amount = Convert.ToInt32(rdr["Penalty_Amount"]);
                    p.Detail = rdr["Detail"].ToString();
                    p.Date = Convert.ToDateTime(rdr["Date"]);
                    prblst.Add(p);

                }
            }
            return prblst;
        }

        //  get Publication UPDATE and get branch name

        public static DataSet FetchPub(string query)
        {
            // Runs the parameterless procedure named by query and returns all of its result sets
            // as tables in a DataSet.
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Fill puts each result set the procedure returns into its own DataTable: Table,
                // Table1, and so on.
                da.Fill(ds);
                // The DataSet stays usable after the connection closes because it holds copies of
                // the rows. The explicit Close is followed by Dispose at the end of the using
                // block, and closing twice does no harm.
                con.Close();
                return ds;
            }

        }

        /// <summary>
        /// Same flow as FetchPub: runs a parameterless procedure by name and returns its results as
        /// a DataSet.
        /// </summary>
        public static DataSet FetchBranch(string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);

                cmd.CommandType = CommandType.StoredProcedure;

                con.Open();
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                con.Close();
                return ds;
            }

        }

        // get fetch book name

        public static DataSet FetchBookName(string pname, string query)
        {
            // Runs the procedure named by query with a single @pName string parameter and returns
            // every result set it produces.
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter PARAM1 = new SqlParameter("@pName", pname);

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(PARAM1);

                con.Open();
                DataSet ds1 = new DataSet();
                SqlDataAdapter da1 = new SqlDataAdapter();
                da1.SelectCommand = cmd;
                da1.Fill(ds1);
                con.Close();
                return ds1;
            }

        }


        /// <summary>
        /// Runs the named procedure with two caller-built parameters and returns its results as a
        /// DataSet.
        /// </summary>
        public static DataSet FetchBookData(SqlParameter p1, SqlParameter p2, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);

                cmd.Parameters.Add(p1);
                cmd.Parameters.Add(p2);
                // Setting CommandType after adding parameters is fine; it only has to be set
                // before Fill executes the command.
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                DataSet dsSData = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsSData);
                con.Close();
                return dsSData;
            }

        }



        /// <summary>
        /// One-parameter version of FetchBookData; the caller builds the parameter, so its name
        /// must match the procedure's.
        /// </summary>
        public static DataSet FetchSName(SqlParameter p1, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);


                cmd.Parameters.Add(p1);

                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                DataSet dsSData = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsSData);
                con.Close();
                return dsSData;
            }

        }

        /// <summary>
        /// Runs the parameterless procedure named by query and returns its result sets in a
        /// DataSet.
        /// </summary>
        public static DataSet FetchSname1(string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);


                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                DataSet dsSData = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsSData);
                con.Close();
                return dsSData;
            }

        }


        public static DataSet FetchRentData(string query, string bme, int siD)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter PARAM1 = new SqlParameter("@bMe", bme);
                SqlParameter PARAM2 = new SqlParameter("@siD", siD);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(PARAM1);
                cmd.Parameters.Add(PARAM2);

                con.Open();
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                con.Close();
                return ds;
            }

        }



        /// <summary>
        /// Looks up an id for the name snam and returns it as an int.
        /// </summary>
        public static int FetchSid(string query, string snam)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                // The procedure name is fixed here as spgetsid; MultiDater runs the same lookup.
                SqlCommand cmd = new SqlCommand("spgetsid", con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                SqlParameter pname = new SqlParameter("@Sname", snam);
                cmd.Parameters.Add(pname);
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                // A name with no match leaves dt empty, so Rows[0] throws. If several rows match,
                // only the first row's first column is used.
                return Convert.ToInt32(dt.Rows[0][0]);
            }
        }

        //Fetching Branch and Student Name

        public static DataSet FetchSbn(string query, int siD)
        {
            // Runs the named procedure with the id bound to @stuID and returns its result sets as
            // a DataSet.
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                SqlParameter pname = new SqlParameter("@stuID", siD);
                cmd.Parameters.Add(pname);
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                con.Close();
                return ds;
            }

        }

        /// <summary>
        /// Calls the named procedure with an id, four text values and the current time, and returns
        /// the first cell it selects as an int.
        /// </summary>
        public static int InstPen(string query, int siD, string bn, string pr, string pa, string pd)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                // DateTime.Now is the local clock of the machine running this code, not the
                // database server's clock.
                DateTime sysdate = DateTime.Now;
                SqlParameter ppn = new SqlParameter("@stuID", siD);
                SqlParameter ppn1 = new SqlParameter("@bn", bn);
                SqlParameter ppn2 = new SqlParameter("@pr", pr);
                SqlParameter ppn3 = new SqlParameter("@pa", pa);
                // pr, pa and pd are sent as strings, so any conversion to numbers or dates happens
                // inside the procedure.
                SqlParameter ppn4 = new SqlParameter("@pd", pd);
                SqlParameter ppn5 = new SqlParameter("@cd", sysdate);
                cmd.Parameters.Add(ppn);
                cmd.Parameters.Add(ppn1);
                cmd.Parameters.Add(ppn2);
                cmd.Parameters.Add(ppn3);
                cmd.Parameters.Add(ppn4);
                cmd.Parameters.Add(ppn5);
                DataTable dt = new DataTable();

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                // The procedure must end by selecting a row. Otherwise Rows[0] throws, and a
                // DBNull first cell throws in Convert.ToInt32.
                return Convert.ToInt32(dt.Rows[0][0]);


            }
        }




        /// <summary>
        /// Records a loan of the book boname to the person named sname for the given number of
        /// days, then writes back the book's updated counters. It always returns 1, whether or not
        /// a loan was recorded.
        /// </summary>
        public static int MultiDater(string boname, string sname, int days)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand("spfetchaqrq", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter PARAM2 = new SqlParameter("@bNme", boname);
                cmd.Parameters.Add(PARAM2);

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // The connection is still closed here. SqlDataAdapter.Fill opens a closed
                // connection itself and closes it again after reading.
                da.Fill(dt);
                // Columns are read by position: column 0 becomes totalquantity, column 2 becomes
                // aq and column 1 becomes rq. The procedure's column order must match this.
                int totalquantity = Convert.ToInt32(dt.Rows[0][0]);
                int aq = Convert.ToInt32(dt.Rows[0][2]);
                int rq = Convert.ToInt32(dt.Rows[0][1]);
                // When aq is 0 or negative, nothing further happens and the method still returns
                // 1.
                if (aq > 0)
                {
                    DateTime sysdate = DateTime.Now;
                    // The due date is the current time plus days. Borrowing on the 10th for 7 days
                    // gives a due date of the 17th at the same clock time.
                    DateTime duedate = sysdate.AddDays(days);

                    SqlCommand cmd1 = new SqlCommand("spgetsid", con);
                    cmd1.CommandType = CommandType.StoredProcedure;
                    // The remaining commands use ExecuteNonQuery, which needs an open connection,
                    // so the connection is opened explicitly here. It stays open until the using
                    // block ends.
                    con.Open();
                    SqlParameter pname = new SqlParameter("@Sname", sname);
                    cmd1.Parameters.Add(pname);
                    DataTable dt1 = new DataTable();
                    SqlDataAdapter da1 = new SqlDataAdapter();
                    da1.SelectCommand = cmd1;
                    da1.Fill(dt1);
                    // Throws if sname matches no row; the loan row is not inserted in that case.
                    int nsid = Convert.ToInt32(dt1.Rows[0][0]);
                    SqlParameter ppn3 = new SqlParameter("@Sid", nsid);
                    SqlParameter ppn2 = new SqlParameter("@BName1", boname);
                    SqlParameter ppn4 = new SqlParameter("@Days", days);
                    SqlParameter ppn5 = new SqlParameter("@ISD", sysdate);
                    SqlParameter ppn6 = new SqlParameter("@RTD", duedate);
                    SqlCommand cmd2 = new SqlCommand("sprentdater", con);
                    cmd2.CommandType = CommandType.StoredProcedure;
                    cmd2.Parameters.Add(ppn3);
                    cmd2.Parameters.Add(ppn2);
                    cmd2.Parameters.Add(ppn4);
                    cmd2.Parameters.Add(ppn5);
                    cmd2.Parameters.Add(ppn6);
                    // sprentdater and the counter update below run as separate commands with no
                    // transaction. If the update fails, the loan row has already been written.
                    cmd2.ExecuteNonQuery();


                    // Worked example: a total of 5 with rq 2 gives rq 3 and aq 5 - 3 = 2. The
                    // available count is recomputed from the total, not decremented from the value
                    // that was read.
                    rq = rq + 1;
                    aq = totalquantity - rq;
                    SqlCommand cmd3 = new SqlCommand("spudq", con);
                    SqlParameter ppn7 = new SqlParameter("@rq", rq);
                    SqlParameter ppn8 = new SqlParameter("@aq", aq);
                    SqlParameter ppn9 = new SqlParameter("@bName", boname);
                    cmd3.CommandType = CommandType.StoredProcedure;
                    cmd3.Parameters.Add(ppn7);
                    cmd3.Parameters.Add(ppn8);
                    cmd3.Parameters.Add(ppn9);
                    DataTable dt2 = new DataTable();

                    SqlDataAdapter da2 = new SqlDataAdapter();
                    da2.SelectCommand = cmd3;
                    // Fill is used only to execute spudq; any rows it returns land in dt2 and are
                    // dropped.
                    da2.Fill(dt2);



                }
            }
            // Reached on both paths, so the result does not show whether the book was lent.
            return 1;
        }


        //Update Student Details
        public static DataSet FetchStuDetail(string query, int ids)
        {
            // Runs the named procedure with the id bound to @ids and returns its result sets, for
            // example to prefill an edit form.
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter StudentId = new SqlParameter("@ids", ids);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(StudentId);

                con.Open();
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                con.Close();
                return ds;
            }

        }

        public static DataSet FetchStuDetail1(string query, string snme)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter StudentName = new SqlParameter("@snme", snme);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(StudentName);

                con.Open();
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                con.Close();
                return ds;
            }

        }

        /// <summary>
        /// Runs an update procedure with the caller's parameters. Fill executes it, and any rows it
        /// returns are discarded because the method returns nothing.
        /// </summary>
        public static void UpdateStuDetail(List<SqlParameter> aj, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                if (aj.Count > 0)
                {
                    foreach (SqlParameter prs in aj)
                    {
                        cmd.Parameters.Add(prs);


                    }
                }


                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Errors raised by the procedure surface here as SqlException; there is no success
                // flag.
                da.Fill(dt);
            }
        }

        public static void ChangePassword(string pass, int id, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter prmName1 = new SqlParameter("@NPass", pass);
                SqlParameter prmName2 = new SqlParameter("@iD", id);
                cmd.Parameters.Add(prmName1);
                cmd.Parameters.Add(prmName2);

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
        }


        /// <summary>
        /// Runs spBorrowBook with no parameters and maps each row into a borrow_book_bo, in the
        /// same way as BorrowBook.
        /// </summary>
        public static List<borrow_book_bo> FetchBranchStudents(string branch)
        {
            List<borrow_book_bo> blst1 = new List<borrow_book_bo>();
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {

                // spBorrowBook is the same procedure BorrowBook calls with @Psid; here it gets no
                // arguments, so it must accept being called without one.
                SqlCommand cmd = new SqlCommand("spBorrowBook", con);
                cmd.CommandType = CommandType.StoredProcedure;

                con.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    borrow_book_bo p = new borrow_book_bo();
                    p.Bookname = rdr["Book_Name"].ToString();
                    p.Days = Convert.ToInt32(rdr["Days"]);
                    p.Idate = Convert.ToDateTime(rdr["Issue_Date"]);
                    blst1.Add(p);
                }

            }
            return blst1;

        }

        public static DataSet ShowData(string stuname, string query)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter spname = new SqlParameter("@Snme", stuname);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(spname);


                DataSet dssname = new DataSet();
                SqlDataAdapter dasname = new SqlDataAdapter();
                dasname.SelectCommand = cmd;
                // The connection was never opened explicitly; Fill opens it for the query and
                // closes it afterwards, so the Close below finds it already closed.
                dasname.Fill(dssname);
                con.Close();
                return dssname;
            }


        }


        public static DataSet FetchBookData1(string query, string bnme)
        {
            string strcon = ConfigurationManager.ConnectionStrings["LMSCS"].ConnectionString;
            using (SqlConnection con = new SqlConnection(strcon))
            {
                SqlCommand cmd = new SqlCommand(query, con);
                SqlParameter PARAM1 = new SqlParameter("@Bname", bnme);
                cmd.Parameters.Add(PARAM1);
                cmd.CommandType = CommandType.StoredProcedure;
                con.Open();
                DataSet dsBdata = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dsBdata);
                con.Close();
                return dsBdata;
            }

        }
    }
}
