-- Schema of the library management system's database: its tables and every stored procedure that
-- LmsDal (src/LMSDAL.cs) and its callers run, in MariaDB's dialect. Load it into an empty database
-- with `mariadb LMS < db/LMS.sql`.
-- The procedures declare no parameters. The SQL Server stand-in (stubs/) runs each call as
-- `SET @Name = ?, ...; CALL name();`, so a procedure reads its parameters from the session
-- variables named as the caller names them (@Id, @Pubname, ...); one the caller did not send is NULL.

CREATE TABLE Publication (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Pubname VARCHAR(100)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Branch (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Branch_Name VARCHAR(100)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Book (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Book_Name VARCHAR(100),
    Author VARCHAR(100),
    Pubname VARCHAR(100),
    Branch_Name VARCHAR(100),
    Price INT,
    Quantity INT,
    Rented_Quantity INT,
    Available_Quantity INT
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Student (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Student_Name VARCHAR(100),
    Branch_Name VARCHAR(100),
    Email VARCHAR(100),
    Password VARCHAR(100)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Rent (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Sid INT,
    Book_Name VARCHAR(100),
    Days INT,
    Issue_Date DATETIME,
    Return_Date DATETIME,
    Returned TINYINT DEFAULT 0
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Penalty (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Sid INT,
    Book_Name VARCHAR(100),
    Price INT,
    Penalty_Amount INT,
    Detail VARCHAR(500),
    `Date` DATETIME
) DEFAULT CHARSET = utf8mb4;

DELIMITER //

-- Procedures that src/LMSDAL.cs names itself

CREATE PROCEDURE spSelectPub()
BEGIN
    SELECT Id, Pubname FROM Publication ORDER BY Id;
END //

CREATE PROCEDURE spSelectBranch()
BEGIN
    SELECT Id, Branch_Name FROM Branch ORDER BY Id;
END //

CREATE PROCEDURE spUpdatePub()
BEGIN
    UPDATE Publication SET Pubname = @Pubname WHERE Id = @Id;
END //

CREATE PROCEDURE spUpdateBranch()
BEGIN
    UPDATE Branch SET Branch_Name = @Branch_Name WHERE Id = @Id;
END //

CREATE PROCEDURE spDeletePub()
BEGIN
    DELETE FROM Publication WHERE Id = @Id;
END //

CREATE PROCEDURE spDeleteBranch()
BEGIN
    DELETE FROM Branch WHERE Id = @Id;
END //

CREATE PROCEDURE spBorrowBook()
BEGIN
    SELECT Book_Name, Days, Issue_Date FROM Rent
    WHERE Returned = 0 AND (@Psid IS NULL OR Sid = @Psid) ORDER BY Id;
END //

CREATE PROCEDURE spReturnBook()
BEGIN
    SELECT Book_Name, Issue_Date, Return_Date, Days FROM Rent
    WHERE Returned = 1 AND Sid = @Psid1 ORDER BY Id;
END //

CREATE PROCEDURE spPenaltyShow()
BEGIN
    SELECT Book_Name, Price, Penalty_Amount, Detail, `Date` FROM Penalty WHERE Sid = @Dis
    ORDER BY Id;
END //

CREATE PROCEDURE spgetsid()
BEGIN
    SELECT Id FROM Student WHERE Student_Name = @Sname;
END //

CREATE PROCEDURE spfetchaqrq()
BEGIN
    SELECT Quantity, Rented_Quantity, Available_Quantity FROM Book WHERE Book_Name = @bNme;
END //

CREATE PROCEDURE sprentdater()
BEGIN
    INSERT INTO Rent (Sid, Book_Name, Days, Issue_Date, Return_Date)
    VALUES (@Sid, @BName1, @Days, @ISD, @RTD);
END //

CREATE PROCEDURE spudq()
BEGIN
    UPDATE Book SET Rented_Quantity = @rq, Available_Quantity = @aq WHERE Book_Name = @bName;
END //

-- Procedures that the callers name

CREATE PROCEDURE spLogin()
BEGIN
    SELECT IF(EXISTS(SELECT 1 FROM Student
                     WHERE Student_Name = @Student_Name AND Password = @Password), 1, -1) AS Result;
END //

CREATE PROCEDURE spAddPub()
BEGIN
    IF EXISTS(SELECT 1 FROM Publication WHERE Pubname = @Pubname) THEN
        SELECT 0 AS Result;
    ELSE
        INSERT INTO Publication (Pubname) VALUES (@Pubname);
        SELECT 1 AS Result;
    END IF;
END //

CREATE PROCEDURE spAddBranch()
BEGIN
    IF EXISTS(SELECT 1 FROM Branch WHERE Branch_Name = @Branch_Name) THEN
        SELECT 0 AS Result;
    ELSE
        INSERT INTO Branch (Branch_Name) VALUES (@Branch_Name);
        SELECT 1 AS Result;
    END IF;
END //

CREATE PROCEDURE spAddBook()
BEGIN
    IF EXISTS(SELECT 1 FROM Book WHERE Book_Name = @Book_Name) THEN
        SELECT 0 AS Result;
    ELSE
        INSERT INTO Book (Book_Name, Author, Pubname, Branch_Name, Price, Quantity,
                          Rented_Quantity, Available_Quantity)
        VALUES (@Book_Name, @Author, @Pubname, @Branch_Name, @Price, @Quantity, 0, @Quantity);
        SELECT 1 AS Result;
    END IF;
END //

CREATE PROCEDURE spAddStudent()
BEGIN
    IF EXISTS(SELECT 1 FROM Student WHERE Student_Name = @Student_Name) THEN
        SELECT 0 AS Result;
    ELSE
        INSERT INTO Student (Student_Name, Branch_Name, Email, Password)
        VALUES (@Student_Name, @Branch_Name, @Email, @Password);
        SELECT 1 AS Result;
    END IF;
END //

CREATE PROCEDURE spFetchBookName()
BEGIN
    SELECT Book_Name FROM Book WHERE Pubname = @pName ORDER BY Id;
END //

CREATE PROCEDURE spFetchBookData()
BEGIN
    SELECT Book_Name, Author, Price, Available_Quantity FROM Book
    WHERE Branch_Name = @Branch_Name AND Pubname = @Pubname ORDER BY Id;
END //

CREATE PROCEDURE spFetchBookData1()
BEGIN
    SELECT Id, Book_Name, Author, Pubname, Branch_Name, Price, Quantity, Rented_Quantity,
           Available_Quantity
    FROM Book WHERE Book_Name = @Bname;
END //

CREATE PROCEDURE spFetchSName()
BEGIN
    SELECT Student_Name FROM Student WHERE Branch_Name = @Branch_Name ORDER BY Id;
END //

CREATE PROCEDURE spSelectStudent()
BEGIN
    SELECT Id, Student_Name FROM Student ORDER BY Id;
END //

CREATE PROCEDURE spFetchSbn()
BEGIN
    SELECT Branch_Name, Student_Name FROM Student WHERE Id = @stuID;
END //

CREATE PROCEDURE spFetchStuDetail()
BEGIN
    SELECT Id, Student_Name, Branch_Name, Email FROM Student WHERE Id = @ids;
END //

CREATE PROCEDURE spFetchStuDetail1()
BEGIN
    SELECT Id, Student_Name, Branch_Name, Email FROM Student WHERE Student_Name = @snme;
END //

CREATE PROCEDURE spUpdateStuDetail()
BEGIN
    UPDATE Student SET Student_Name = @Student_Name, Branch_Name = @Branch_Name, Email = @Email
    WHERE Id = @Id;
END //

CREATE PROCEDURE spChangePassword()
BEGIN
    UPDATE Student SET Password = @NPass WHERE Id = @iD;
END //

CREATE PROCEDURE spShowData()
BEGIN
    SELECT r.Book_Name, r.Issue_Date, r.Days, r.Return_Date
    FROM Rent r JOIN Student s ON s.Id = r.Sid
    WHERE s.Student_Name = @Snme AND r.Returned = 0 ORDER BY r.Id;
END //

CREATE PROCEDURE spFetchRentData()
BEGIN
    SELECT Book_Name, Days, Issue_Date, Return_Date FROM Rent
    WHERE Book_Name = @bMe AND Sid = @siD AND Returned = 0 ORDER BY Id;
END //

-- The book comes back: the penalty is recorded, one open rental of the book by the student is
-- marked returned on @cd, and the copy goes back to stock (available recomputed from the total).
CREATE PROCEDURE spInsertPenalty()
BEGIN
    INSERT INTO Penalty (Sid, Book_Name, Price, Penalty_Amount, Detail, `Date`)
    VALUES (@stuID, @bn, @pr, @pa, @pd, @cd);
    UPDATE Rent SET Returned = 1, Return_Date = @cd
    WHERE Sid = @stuID AND Book_Name = @bn AND Returned = 0 ORDER BY Id LIMIT 1;
    IF ROW_COUNT() > 0 THEN
        UPDATE Book SET Rented_Quantity = Rented_Quantity - 1 WHERE Book_Name = @bn;
        UPDATE Book SET Available_Quantity = Quantity - Rented_Quantity WHERE Book_Name = @bn;
    END IF;
    SELECT 1 AS Result;
END //

DELIMITER ;
