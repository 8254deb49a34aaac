/*
 * Runs read-only SQL against the database named by the "UIS" connection string and returns the
 * rows as a DataTable. ExcuteQuery owns the connection: callers build an unconnected SqlCommand
 * with its parameters, and ExcuteQuery attaches a new connection, opens it, loads all rows and
 * disposes the connection before returning. CheckLogin looks up a student row by ID and password
 * with a parameterized text query. CheckLoginByEmail reduces an email address to its local part
 * and passes that to a stored procedure. Failures inside the query path are rethrown as a
 * BusinessLayerException with status 500.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace QUADARIO.Security.Rest.v1
{
    public static class ADO_UIS
    {
        /// <summary>
        /// The command is attached to a new connection, so it must not already belong to another
        /// connection or transaction. The connection string is read before the try, so errors there
        /// are not wrapped. Errors from opening or reading are wrapped with the original exception
        /// kept as the inner exception.
        /// </summary>
        public static DataTable ExcuteQuery(SqlCommand command)
        {
            string URIS = ConfigurationManager.ConnectionStrings["UIS"].ConnectionString;
            var dataTable = new DataTable();
            using (SqlConnection conn = new SqlConnection(URIS))
            {
                command.Connection = conn;
                try
                {
                    conn.Open();
                    var reader = command.ExecuteReader();
                    // DataTable.Load reads the reader to the end, so the table is complete and
                    // stays usable after the using block disposes the connection.
                    dataTable.Load(reader);
                    reader.Close();
                    return dataTable;
                }
                catch (Exception ex)
                {
                    throw new BusinessLayerException(500, "Kết nối UIS không được", ex);
                }
                
            }
        }
        /// <summary>
        /// Both StudentID and PW go in as SQL parameters, so the input values never become part of
        /// the query text. No match gives an empty table. The address column joins five parts with
        /// ISNULL, so one missing part leaves an empty segment instead of nulling the whole string;
        /// with all five parts null it yields ", , , , ".
        /// </summary>
        public static DataTable CheckLogin(string userName, string password)
        {
            try
            {
                string queryString = "SELECT StudentID, PW, StudentName, Gender, BirthDay, FirstName, LastName, CourseID, DepartmentName, OriginCourseID, OlogyID, ClassStudentID, StudyStatusName, IDCard, IssueDateIDCard, IssuePlaceIDCard, ContactPersonPhone, Email, (ISNULL(PermanentResidence, '') + ', ' + ISNULL(WardInfo, '') + ', ' + ISNULL(DistrictName, '') + ', ' + ISNULL(ProvinceName, '') + ', ' + ISNULL(CountryName, '')) AS Adress"
                                     + "  FROM vw_psc1_Students WHERE StudentID = @StudentID AND PW = @password";
                SqlCommand cmd = new SqlCommand(queryString);
                SqlParameter sqlStuId = new SqlParameter("@StudentID", userName);
                cmd.Parameters.Add(sqlStuId);
                SqlParameter paraPass = new SqlParameter("@password", password);
                cmd.Parameters.Add(paraPass);
                var data = ExcuteQuery(cmd);
                // ExcuteQuery either returns a table, possibly with zero rows, or throws, so a
                // failed match arrives here as an empty table.
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                throw new BusinessLayerException(500, "Kết nối UIS không được", e);
            }
        }
        public static DataTable CheckLoginByEmail(string email)
        {
            try
            {
                string mailUser = string.Empty;
                if (email.Contains("@"))
                {
                    System.Net.Mail.MailAddress addr = new System.Net.Mail.MailAddress(email);
                    mailUser = addr.User;
                }
                else
                    mailUser = email;

                var command = new SqlCommand("sp_Onegate_ThongTinSinhVien");
                // StoredProcedure makes the command text a procedure name; @studId gets the
                // derived ID and @slTake the fixed value 1.
                command.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter sqlStuId = new SqlParameter("@studId", mailUser);
                command.Parameters.Add(sqlStuId);
                SqlParameter paraPass = new SqlParameter("@slTake", 1);
                command.Parameters.Add(paraPass);


                var data = ExcuteQuery(command);
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                throw new BusinessLayerException(500, "Kết nối UIS không được", e);
            }
        }
    }
}
