using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
// the usual Standard Microsoft .Net ADO.Net libraries
using System.Data;
using System.Data.SqlClient;

namespace DbCaptureLib
{
    /// <summary>
    /// Static helpers over SqlClient; each call opens its own connection and closes it before
    /// returning.
    /// </summary>
    public class DBaseApi
    {
        /// <summary>Queue.locked_state: free, held by a client, being OCR'd, claimed by an OCR server's batch
        /// (007's Globals.DBaseLockState named them DOC_UNLOCKED, _LOCKED_TO_CLIENT, _LOCKED_TO_BACKPROC, _INTEND_TO_LOCK).</summary>
        public enum LockState { eDBCUnlocked = 0, eDBCLocked_Client = 1, eDBCLocked_OCRToUnlocked = 2, eDBCLocked_OCR = 3 }
        /// <summary>Queue.dbc_state of a document waiting for OCR.</summary>
        public enum DBCState { eDBCValid = 0 }

        /// <summary>
        /// Create a new Database on a SQL Server Instance
        /// </summary>
        /// <param name="connectionstring"></param>
        /// <param name="dbasename"></param>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        public static bool SQLExecuteCreateDatabase(string connectionstring, string dbasename, ref string strerrmsg)
        {
            /// We can not use parameterised SQL Expressions as the DB Name must be a hardcoded value
            string safename = (dbasename ?? "").Replace("]", "]]");
            // The name is bracket-quoted with any "]" doubled, since a database name cannot be
            // passed as a parameter; null becomes an empty name.
            string strsql = string.Format("CREATE DATABASE [{0}]", safename);
            // Needed to disable compaction in the express version of SQL Server 2005
            strsql += ";" + string.Format("ALTER DATABASE [{0}] SET AUTO_CLOSE OFF", safename);

            // Execute
            return SQLExecuteStatement(connectionstring, strsql, ref strerrmsg);
        }

        /// <summary>
        /// Get/Set the shared connection string, after first setting it then the connection is mark as ready for use.
        /// </summary>
        public static String CONNECTION_STRING
        {
            // Null or empty values are ignored, so an earlier string stays in place; unlike Init,
            // this setter never sets INITIALISED.
            set
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    _connectionString = value;
                }
            }

        }

        public static bool INITIALISED
        {
            get { return _initialised; }
        }

        /// <summary>
        /// Pass a valid connection string to the db
        /// </summary>
        /// <param name="connectionstring">Needs to point to the database for capture</param>
        public static void Init(string connectionstring)
        {
            // Only a non-empty string is cached and marks the class initialised; a later call
            // replaces the cached string.
            if (string.IsNullOrEmpty(connectionstring) == false)
            {                
                // Cache the Connection string for 
                _connectionString = connectionstring;
                // Notify the user that there is a valid connection string
                _initialised = true;
            }

        }

        /// <summary>
        /// Returns true when the row is gone or its state or hold flag differs from the caller's
        /// copy. Without a connection string it throws; database errors are appended to errmessage
        /// and it returns false.
        /// </summary>
        public static bool TryGetDocumentChangeFlag(int docid, int dbcstate, int reject,ref string errmessage)
        {
            bool fHasChanged = false;

            // Local Variables
            System.Data.SqlClient.SqlDataReader reader;

            // Does the connection string exist ?
            if (string.IsNullOrEmpty(_connectionString) == false)
            {
                // Create the string
                string strsql = @"
                        SELECT Queue.doc_id, Queue.dbc_state, Queue.on_hold
                        FROM Queue
                        WHERE Queue.doc_id = @doc_id
                        ORDER By Queue.doc_id ASC";

                // Create the Connection & Command
                using (SqlConnection conn = new SqlConnection(_connectionString))
                { 
                    // Create the SQL Command
                    SqlCommand command = new SqlCommand(strsql, conn);

                    // doc_id is the primary key, so at most one row comes back and the ORDER BY
                    // has no effect.
                    command.Parameters.AddWithValue("@doc_id", docid);

                    try
                    {
                        // open the connection
                        conn.Open();

                        // Get the base DataReader populated
                        reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // docid exists but dbcstate may have changed so lets now check dbstate and rejectflag
                            int dbstate = reader.GetInt32(reader.GetOrdinal("dbc_state"));
                            // on_hold is a BIT, read as bool and mapped to 1 or 0 so it can be
                            // compared with the int reject argument.
                            int onhold = (reader.GetBoolean(reader.GetOrdinal("on_hold"))) ? 1 : 0;
                            
                            // Any difference counts as a change, for example a stored state 100
                            // against a passed 101, or on_hold 1 against reject 0.
                            if ((onhold != reject) ||  (dbstate != dbcstate))
                            {
                                // dbstate has changed wrt reject flag and dbstate
                                fHasChanged = true;
                            }
                        }
                        else
                        {
                            // docid no longer exists
                            fHasChanged = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        // The message is appended, not assigned, so a caller that reuses
                        // errmessage collects earlier errors as well.
                        errmessage += "An error occured talking to the databaseDBaseApi " + ex.Message; 
                    }
                }
            }
            else
            {
                // Only the cached connection string set by Init or CONNECTION_STRING is checked
                // here.
                throw new InvalidOperationException("connection string has not been set");
            }


            return fHasChanged;
        }

        /// <summary>
        /// Get the queue for the current database based on profile and state 
        /// </summary>
        /// <param name="docid">is a valid docid</param>
        /// <param name="dbcstate">one of the constants in the help file constQUEUE_STATE_INDEX(100) etc</param>
        /// <param name="onholdtoggle">Documents On Hold or not on Hold</param>
        /// <returns>CaptureQueue</returns>
        public static CaptureQueue sqlGetPartialQueue(int docid, int dbcstate, bool onholdtoggle, bool flatview, string profileName, string profileTags)
        {

            // Create the queue
            CaptureQueue queue = new CaptureQueue();


            // set the record count to zero
            queue.totalRecords = 0;

            // Does the connection string exist ?
            if (string.IsNullOrEmpty(_connectionString) == false)
            {
                // Dont try to get all records only get records if state or docid is > -1               
                if ((docid > -1) || (dbcstate > -1))
                {
                    // Create the string
                    StringBuilder strsql = new StringBuilder("SELECT ");
                    // Every queue row is joined to the profile's tag table, so a document without
                    // a tag row is left out.
                    strsql.Append("Queue.doc_id, ");
                    strsql.Append("Queue.dbc_state, ");
                    strsql.Append("Queue.on_hold, ");
                    strsql.Append("Queue.on_hold_message, ");
                    strsql.Append("Queue.page_count, ");
                    strsql.Append("Queue.data_state, ");
                    strsql.Append("Queue.data_state_message, ");
                    strsql.Append("Queue.date_scanned, ");
                    strsql.Append("Queue.primary_template_id, ");
                    strsql.Append("Queue.primary_template_text, ");
                    strsql.Append("Queue.secondary_template_id, ");
                    strsql.Append("Queue.secondary_template_text, ");
                    strsql.Append("Queue.template_type, ");
                    strsql.Append("Queue.template_type_display ");

                    // Get the Tag data
                    string strTags = profileTags;

                    // Extract the individual tag names
                    foreach (string strtag in strTags.Split(','))
                    {
                        // Add Tags
                        string tagname = strtag.Trim();
                        // Each comma-separated tag becomes an aliased column; for example "Name,
                        // Date" gives [P_Tags].[Name] AS [TAG_Name] for profile P. An empty tag
                        // list still adds one empty column name.
                        strsql.AppendFormat(",{0}.{1} AS {2}", QuoteIdentifier(profileName + "_Tags"), QuoteIdentifier(tagname), QuoteIdentifier("TAG_" + tagname));
                    }

                    // The leading space matters here, because the last tag column was appended
                    // without a trailing space.
                    strsql.AppendFormat("From Queue, {0} ", QuoteIdentifier(profileName + "_Tags"));
                    strsql.AppendFormat("WHERE Queue.doc_id = {0}.doc_id ", QuoteIdentifier(profileName + "_Tags"));

                    // set WHERE CLAUSE TEXT OR DOCID
                    if (dbcstate > -1)
                    {
                        // In flat view the state filter also admits every row whose dbc_state is
                        // 100 or more.
                        strsql.AppendFormat(" AND ((dbc_state = @dbc_state) {0} )",  (flatview)? "OR (Queue.dbc_state >= 100)":"");
                        // The hold filter is applied only when filtering by state; a lookup by
                        // doc_id returns the row whatever its hold status.
                        strsql.AppendFormat(" AND Queue.on_hold = {0}", (onholdtoggle) ? 1 : 0);
                    }
                    else
                        strsql.AppendFormat(" AND Queue.doc_id  = @doc_id");

                    // Order the documents in queue
                    strsql.Append(" ORDER By Queue.doc_id ASC");

                    // Create the Connection & Command
                    using (SqlConnection conn = new SqlConnection(_connectionString))
                    {
                        // Create the SQL Command
                        SqlCommand command = new SqlCommand(strsql.ToString(), conn);

                        // Add the parameter values
                        if (dbcstate > -1)
                        {
                            // Only the parameter that the WHERE clause refers to is added;
                            // dbcstate takes precedence whenever both are above -1.
                            command.Parameters.AddWithValue("@dbc_state", dbcstate);                               
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@doc_id", docid);                                
                        }

                        // If both docid and dbcstate are -1, no query runs and an empty queue with
                        // totalRecords 0 is returned.
                        try
                        {
                            // open the connection
                            conn.Open();

                            // We move the filling of the queue to a dataset in another 
                            DataTable dataTable = new DataTable();
                            // DataTable.Load reads the reader to the end, and the connection is
                            // disposed when the using block ends.
                            dataTable.Load(command.ExecuteReader());

                            // create the dataset
                            queue.hydrateFromDataTable(dataTable);

                        }
                        catch (Exception ex)
                        {
                            // The rethrown message includes the full SQL text and keeps the
                            // original exception as the inner exception.
                            throw new Exception("An error occured talking to the database " + strsql.ToString() + ex.Message, ex);
                        }
                    }
                }
            }
            else
                throw new InvalidOperationException("connection string has not been set");

            return queue;
    }

    /// <summary>
    /// Create the Pocket Queue Database Table - if it does not exist
    /// </summary>
    /// <param name="strconnectionstring"></param>
    /// <param name="strerrmsg"></param>
    /// <returns></returns>
    public static int SQLExecuteCreateQueueTable(string strconnectionstring, ref string strerrmsg)
    {
        // Local Variables
        int iretval = 0;
        // Returns 1 after CREATE TABLE succeeds; an error, such as the table already existing,
        // gives -1 through SQLExecuteScalerNumeric.
        string strsql = "";
        string strsql1 = "";
        string strsql2 = "";
        string strsql3 = "";
        string strsql4 = "";
        string strsqlfinal = "";
        // Create the Queue Table 
        strsql1 = "DECLARE @retval AS INT";

        strsql2 = "SET @retval = 0";

        // doc_id is an identity column; SQLExecuteAddExistingDocument switches IDENTITY_INSERT on
        // so it can write its own ids.
        strsql = "CREATE TABLE Queue(" +
                            "doc_id int IDENTITY(1,1) NOT NULL, " +
                            "dbc_state INT NOT NULL, " +
                            "priority INT NOT NULL, " +
                            "on_hold BIT NOT NULL, " +
                            "on_hold_message VARCHAR(512) NOT NULL, " +
                            "date_scanned VARCHAR(50) NOT NULL, " +   // Date issues so store as strings
                            "date_modified VARCHAR(50) NOT NULL, " +  // date_modified usually set on read
                            "page_count SMALLINT NOT NULL, " +
                            "data_state TINYINT NOT NULL, " +
                            "data_state_message VARCHAR(512) NOT NULL, " +
                            "locked_state tinyint NOT NULL, " +
                            "locked_owner VARCHAR(256) NOT NULL, " +
                            "profile VARCHAR(256) NOT NULL, " +       // profile is (mis) used to store name of grid settings
                            "unpacked BIT NOT NULL, " +
                            "deposit_type TINYINT NOT NULL, " +
                            "primary_template_id VARCHAR(256) NOT NULL, " +
                            "primary_template_text VARCHAR(256) NOT NULL, " +
                            "secondary_template_id INT NOT NULL, " +
                            "secondary_template_text VARCHAR(256) NOT NULL, " +
                            "template_type INT NOT NULL, " +
                            "template_type_display VARCHAR(256) NOT NULL, " +
                            "ocr_request INT NOT NULL, " +
                            "capture_state INT NOT NULL, " +
                            "locked_time DATETIME NOT NULL, " +
                            "locked_reset_count INT NOT NULL, " +
                       "PRIMARY KEY (doc_id) )";

            // This line is reached only when CREATE TABLE did not abort the batch, so 1 signals
            // success.
            strsql3 = "SET @retval = 1";

            strsql4 = "SELECT @retval";

            // Join the strings together
            strsqlfinal = strsql1 + ";" + strsql2 + ";" + strsql + ";" + strsql3 + ";" + strsql4;

        // Execute the SQL String
        iretval = SQLExecuteScalerNumeric(strconnectionstring, strsqlfinal, ref strerrmsg);

        return iretval;        
    }

    /// <summary>
    /// Create the Pocket Queue Database Table - per profile
    /// </summary>
    /// <param name="strconnectionstring"></param>
    /// <param name="strerrmsg"></param>
    /// <returns></returns>
    public static int SQLExecuteCreateProfileTagsTable(string strconnectionstring, string profile,string strsqltagtypes, ref string strerrmsg)
    {
        // Local Variables
        int iretval = 0;
        // strsqltagtypes is the raw column definition list and is placed into the statement
        // without quoting.
        string strsql = "";
        string strsql1 = "";
        string strsql2 = "";
        string strsql3 = "";
        string strsql4 = "";
        string strsqlfinal = "";

        strsql1 = "DECLARE @retval AS INT";

        strsql2 = "SET @retval = 0";

        // The table name is the profile plus "_Tags", bracket-quoted; for example profile "Mail"
        // gives [Mail_Tags].
        strsql = string.Format("CREATE TABLE {0}({1})", QuoteIdentifier(profile + "_Tags"), strsqltagtypes);

        strsql3 = "SET @retval = 1";

        strsql4 = "SELECT @retval";

        // Join the strings together
        strsqlfinal = strsql1 + ";" + strsql2 + ";" + strsql + ";" + strsql3 + ";" + strsql4;

        // Execute the SQL String
        iretval = SQLExecuteScalerNumeric(strconnectionstring, strsqlfinal, ref strerrmsg);

        return iretval;
    }

    /// <summary>
    /// Returns the number of databases with that name, 0 or 1, or -1 on error.
    /// </summary>
    public static int SQLExecuteDatabaseExists(string strconnectionstring, string name, ref string strerrmsg)
    {
        string strsql = "";

        // Single quotes are doubled so the name can be placed inside a string literal.
        strsql = string.Format("SELECT COUNT(*) from sys.databases where name = '{0}'", SQLEncode(name ?? ""));

        // Execute the SQL String
        return SQLExecuteScalerNumeric(strconnectionstring, strsql, ref strerrmsg);        
    }

    /// <summary>
    /// Only tables in the dbo schema are counted.
    /// </summary>
    public static int SQLExecuteTableExists(string strconnectionstring, string name, ref string strerrmsg)
    {
        string strsql = "";

        strsql = string.Format("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'", SQLEncode(name ?? ""));

        // Execute the SQL String
        return SQLExecuteScalerNumeric(strconnectionstring, strsql, ref strerrmsg);
    }

    /// <summary>
    /// Reseeds the Queue identity to 100; the value is read from a ReturnValue parameter.
    /// </summary>
    public static int ReseedQueueIdentity(string strconnectionstring, string name, ref string strerrmsg)
    {
        SqlConnection dbcon = null;

        dbcon = new SqlConnection(strconnectionstring);

        string sql = "DBCC CHECKIDENT (\"Queue\", RESEED, "+ 100 + ")";

        SqlCommand sqlcommand = new SqlCommand();
        SqlParameter Param = new SqlParameter();
        Param.Direction = System.Data.ParameterDirection.ReturnValue;

        //Set up the SQLCommand properties

        sqlcommand.CommandText = sql;
        sqlcommand.Connection = dbcon;

        //Add the parameter

        sqlcommand.Parameters.Add(Param);

        //Open Connection

        dbcon.Open();

        // execute the command
        sqlcommand.ExecuteNonQuery();

        // read the result
        return (int)Param.Value;

    }

    /// <summary>
    /// Returns a numeric value >=0 if the command is successful. Otherwise returns -1
    /// </summary>
    /// <param name="strconnectionstring"></param>
    /// <param name="sql"></param>
    /// <param name="strerrmsg"></param>
    /// <returns></returns>
    public static int SQLExecuteScalerNumeric(string strconnectionstring, string sql, ref string strerrmsg)
    {
        // Returns the first column of the first row cast to int; a null result gives 0 and an
        // error gives -1 with the message in strerrmsg.
        int iretval = 0;
        bool fConnectionOpen = false;
        SqlConnection dbcon = null;
        SqlCommand sqlcommand = null;

        try
        {
            dbcon = new SqlConnection(strconnectionstring);
            sqlcommand = new SqlCommand();
            sqlcommand.Connection = dbcon;
            dbcon.Open();
            fConnectionOpen = true;

            // Make sure we are processing a scalar command
            sqlcommand.CommandText = sql;

            // execute the command
            object result = sqlcommand.ExecuteScalar();
            // With no rows ExecuteScalar returns null. A non-int value such as a bigint makes the
            // cast throw, which ends up as -1.
            if (result == null)
            {
                iretval = 0;
            }
            else
            {
                // read the result
                iretval = (int)result;
            }

            return iretval;
        }
        catch (Exception e)
        {
            // save the exception error message
            strerrmsg = e.ToString();
            return -1;
        }
        finally
        {
            // Close the connection if we are open and got the command object.
            // It is only possible that we created a command object if the connection was 
            // successfully opened in the first place.
            if (fConnectionOpen == true)
            {
                // The connection is closed only when Open succeeded; a failed Open leaves nothing
                // to close.
                sqlcommand.Connection.Close();
            }
        }
    }

    /// <summary>
    /// Returns true when the batch runs; on failure strerrmsg holds the full exception text.
    /// </summary>
    public static bool SQLExecuteStatement(string connectionstring, string sql, ref string strerrmsg)
    {
        bool fOpen = false;
        SqlConnection dbcon = null;
        SqlCommand sqlcommand = null;

        try
        {
            dbcon = new SqlConnection(connectionstring);
            sqlcommand = new SqlCommand(sql);
            sqlcommand.Connection = dbcon;
            dbcon.Open();
            fOpen = true;
            sqlcommand.ExecuteNonQuery();
            return true;
        }
        catch (Exception e)
        {
            strerrmsg = e.ToString();
            return false;
        }
        finally
        {
            // Close the connection if we are open and got the command object.
            // It is only possible that we created a command object if the connection was 
            // successfully opened in the first place.
            if (fOpen == true)
            {
                sqlcommand.Connection.Close();
            }
        }

    }

    /// <summary>
    /// Returns the number of affected rows from ExecuteNonQuery, which is -1 for statements that
    /// affect no rows, the same value used for errors.
    /// </summary>
    public static int SQLExecuteIntFunction(string connectionstring, string sql, ref string strerrmsg)
    {
        // The int to return
        int iretval = 0;
        // local flag for the open state of the connection
        bool fOpen = false;
        SqlConnection dbcon = null;
        SqlCommand sqlcommand = null;

        try
        {
            dbcon = new SqlConnection(connectionstring);
            sqlcommand = new SqlCommand(sql);
            sqlcommand.Connection = dbcon;
            // Open the Connection & Send the SQL Statement
            dbcon.Open();
            // Set the local flag so the finaly block knows whether the connection is open
            fOpen = true;
            iretval = sqlcommand.ExecuteNonQuery();

            return iretval;

        }
        catch (Exception e)
        {

            strerrmsg = e.ToString();
            return -1;
        }
        finally
        {
            // Close the connection if we are open and got the command object.
            // It is only possible that we created a command object if the connection was 
            // successfully opened in the first place.
            if (fOpen == true)
            {
                sqlcommand.Connection.Close();
            }
        }
    }

    /// <summary>
    /// ds is replaced by a new DataSet only when the query runs; on failure it keeps what the
    /// caller passed in.
    /// </summary>
    public static bool SQLExecuteQueryData(string connectionstring, string sql, ref DataSet ds, ref string strerrmsg)
    {
        // data adapter, needed to fill the dataset
        SqlDataAdapter dbadapter = null;
        // Local flag for the open state of the connection
        bool fOpen = false;
        SqlConnection dbcon = null;      
        try
        {
            dbcon = new SqlConnection(connectionstring);
            dbcon.Open();
            fOpen = true;                      
        
            using (dbadapter = new SqlDataAdapter(sql, dbcon))
            {
                ds = new DataSet();
                dbadapter.Fill(ds);
            }    

            return true;
        }
        catch (Exception e)
        {
            strerrmsg = e.ToString();
            return false;
        }
        finally
        {
            // Close if we are open and created a dataset.
            // It is only possible that we did as this is the last operation.
            if (fOpen == true)
            {
                dbcon.Close();
            }
        }

    }

    /// <summary>
    /// Add tags only, document already exists
    /// </summary>
    /// <param name="strconnectionstring"></param>
    /// <param name="docid"></param>
    /// <param name="profile"></param>
    /// <param name="tagnames"></param>
    /// <param name="tagvalues"></param>
    /// <param name="strerrmsg"></param>
    /// <returns></returns>
    public static int SQLExecuteAddTags(string strconnectionstring, string docid, string profile, string[] tagnames, string[] tagvalues, ref string strerrmsg)
    {
        // local variables
        string strsql = "";
        string strsql1 = "";
        string strsql2 = "";
        string strsql3 = "";
        string strsql4 = "";
        string sqlparamnames = "";
        string sqlparamvalues = "";
        string strsqlfinal = "";
        int iretval = 0;
        bool fConnectionOpen = false;
        SqlConnection dbcon = null;
        SqlCommand sqlcommand = null;

        // Check the input strings
        if ((string.IsNullOrEmpty(docid) == true) ||
            (string.IsNullOrEmpty(profile) == true))
        {
            // We need docid and profilename to be valid strings 
            strerrmsg = "Missing document information";
            // Returns 0 both for missing input and for a failed insert; 1 means the tag row was
            // written.
            return 0;
        }

        // First set the parameters for the Queue Table

        strsql1 = "DECLARE @retval AS INT";

        strsql2 = "SET @retval = 0";

        strsql3 = "SET @retval = 1";

        strsql4 = "SELECT @retval";

        // Tag names and values are matched by index, so tagvalues must be at least as long as
        // tagnames. An empty tagnames array gives a column list that starts with a comma.
        for (int i = 0; i < tagnames.Length; i++)
        {
            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamnames) == false)
            {
                sqlparamnames += ", ";
            }
            // Add the paramname
            sqlparamnames += QuoteIdentifier(tagnames[i]);

            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamvalues) == false)
            {
                sqlparamvalues += ", ";
            }
            // Add the paramname
            sqlparamvalues += "@tag" + i;
        }

        // NOTE: We use direct insert as INSERT UDT didnt work
        strsql = string.Format("INSERT INTO {0}({1}, doc_id) VALUES ({2}, @doc_id)", QuoteIdentifier(profile + "_Tags"), sqlparamnames, sqlparamvalues);


        // Join the strings together
        strsqlfinal = strsql1 + ";" + strsql2 + ";" + strsql + ";" + strsql3 + ";" + strsql4 + ";";

        try
        {
            // Open the Connection & Execute the command
            dbcon = new SqlConnection(strconnectionstring);
            sqlcommand = new SqlCommand(strsqlfinal);
            sqlcommand.Connection = dbcon;
            dbcon.Open();
            fConnectionOpen = true;

            // Add all the tags
            for (int i = 0; i < tagnames.Length; i++)
            {
                // Values are passed as parameters @tag0, @tag1 and so on, matching the
                // placeholders built above.
                sqlcommand.Parameters.AddWithValue("@tag" + i, tagvalues[i]);
            }
            sqlcommand.Parameters.AddWithValue("@doc_id", docid);

            // The batch returns the @retval set after the insert, so a successful insert yields 1.
            iretval = (int)sqlcommand.ExecuteScalar();

            return iretval;
        }
        catch (Exception e)
        {
            // save the exception error message
            strerrmsg = e.ToString();
            return 0;
        }
        finally
        {
            // Close the connection if we are open and got the command object.
            // It is only possible that we created a command object if the connection was 
            // successfully opened in the first place.
            if (fConnectionOpen == true)
            {
                sqlcommand.Connection.Close();
            }
        }
    }

    /// <summary>
    /// Add a batch scanner document complete with profile without creating an XML File
    /// </summary>
    /// <param name="strconnectionstring"></param>
    /// <param name="docid"></param>
    /// <param name="profile"></param>
    /// <param name="dbcstate"></param>
    /// <param name="priority"></param>
    /// <param name="onhold"></param>
    /// <param name="onholdmessage"></param>
    /// <param name="pagecount"></param>
    /// <param name="datastate"></param>
    /// <param name="datastatemessage"></param>
    /// <param name="lockedstate"></param>
    /// <param name="lockedowner"></param>
    /// <param name="datescanned"></param>
    /// <param name="datemodified"></param>
    /// <param name="unpacked"></param>
    /// <param name="deposittype"></param>
    /// <param name="primarytplid"></param>
    /// <param name="primarytpltext"></param>
    /// <param name="secondarytplid"></param>
    /// <param name="secondarytpltext"></param>
    /// <param name="templatetype"></param>
    /// <param name="templatetypedisplay"></param>
    /// <param name="ocrrequest"></param>
    /// <param name="capturestate"></param>
    /// <param name="tagnames"></param>
    /// <param name="tagvalues"></param>
    /// <param name="strerrmsg"></param>
    /// <returns></returns>
    public static int SQLExecuteAddExistingDocument(string strconnectionstring, string docid, string profile, 
                    string dbcstate, string priority, string onhold, string onholdmessage, string pagecount,
                    string datastate, string datastatemessage, string lockedstate, string lockedowner, string datescanned,
                    string datemodified, string unpacked, string deposittype, string primarytplid, string primarytpltext,
                    string secondarytplid, string secondarytpltext, string templatetype, string templatetypedisplay,
                    int ocrrequest, int capturestate,
                    string[] tagnames, string[] tagvalues, ref string strerrmsg)
    {
        // local variables
        string strsql = "";
        string strsql1 = "";
        string strsql2 = "";
        string strsql3 = "";
        string strsql4 = "";
        string strsql5 = "";
        string strsql6 = "";
        string strsqltags = "";
        string sqlparamnames = "";
        string sqlparamvalues = "";
        string strsqlfinal = "";
        string strsqlfinal2 = "";
        int iretval = 0;
        bool fConnectionOpen = false;
        SqlConnection dbcon = null;
        SqlCommand sqlcommand = null;
        SqlCommand sqlcommand2 = null;
        SqlTransaction transaction = null;

        // Check the input strings
        if ((string.IsNullOrEmpty(docid) == true) ||
            (string.IsNullOrEmpty(profile) == true))
        {
            // We need docid and profilename to be valid strings 
            strerrmsg = "Missing document information";
            // Returns 1 only when both the tag row and the queue row are inserted, and 0
            // otherwise.
            return 0;
        }

        // First set the parameters for the Queue Table

        strsql1 = "DECLARE @retval AS INT";

        strsql2 = "SET @retval = 0";

        strsql3 = "SET @retval = 1";

        strsql4 = "SELECT @retval";

        // The caller supplies doc_id, so identity insert is switched on for this batch and off
        // again at its end.
        strsql5 = "SET IDENTITY_INSERT Queue ON";

        strsql6 = "SET IDENTITY_INSERT Queue OFF";


        // Create the sql to populate our Queue Table
        strsql = strsql5 + ";" + strsql1 + ";" + strsql2 + ";";
          // The placeholders are all parameters, so the extra Format arguments are not used; the
          // braces-free text passes through unchanged.
          strsql  += string.Format("INSERT INTO Queue(doc_id, profile, dbc_state, priority, on_hold, on_hold_message, data_state, data_state_message, page_count, locked_state, locked_owner, date_scanned, date_modified, unpacked, deposit_type, primary_template_id, primary_template_text, secondary_template_id, secondary_template_text, template_type, template_type_display, ocr_request, capture_state, locked_time, locked_reset_count) VALUES (@doc_id, @profile, @dbc_state, @priority, @on_hold, @on_hold_message, @data_state, @data_state_message, @page_count, @locked_state, @locked_owner, @date_scanned, @date_modified, @unpacked, @deposit_type, @primary_template_id, @primary_template_text, @secondary_template_id, @secondary_template_text, @template_type, @template_type_display, @ocr_request, @capture_state, @locked_time, @locked_reset_count)", docid, profile, dbcstate, priority, onhold, SQLEncode(onholdmessage), datastate, SQLEncode(datastatemessage), pagecount, lockedstate, lockedowner, datescanned, datemodified, unpacked, deposittype, primarytplid, primarytpltext, secondarytplid, secondarytpltext, templatetype, templatetypedisplay,  ocrrequest,  capturestate);
          strsql += ";" + strsql3 + ";" + strsql4 + ";" + strsql6;


        // Create the sql to populate our Tags Table


        for (int i = 0; i < tagnames.Length; i++)
        {
            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamnames) == false)
            {
                sqlparamnames += ", ";
            }
            // Add the paramname
            sqlparamnames += QuoteIdentifier(tagnames[i]);

            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamvalues) == false)
            {
                sqlparamvalues += ", ";
            }
            // Add the paramname
            sqlparamvalues += "@tag" + i;
        }

        // NOTE: We use direct insert as INSERT UDT didnt work
        strsqltags = string.Format("INSERT INTO {0}({1}, doc_id) VALUES ({2}, @doc_id)", QuoteIdentifier(profile + "_Tags"), sqlparamnames, sqlparamvalues);


        // Join the strings together
        strsqlfinal = strsql;
        // The tag insert is a separate batch that runs first; the queue row is written only if it
        // returns a positive value.
        strsqlfinal2 = strsql1 + ";" + strsql2 + ";" + strsqltags + ";" + strsql3 + ";" + strsql4 + ";";

        try
        {
            // Open the Connection & Execute the command
            dbcon = new SqlConnection(strconnectionstring);
            sqlcommand = new SqlCommand(strsqlfinal);
            sqlcommand.Connection = dbcon;
            sqlcommand2 = new SqlCommand(strsqlfinal2);
            sqlcommand2.Connection = dbcon;
            dbcon.Open();
            fConnectionOpen = true;
            transaction = dbcon.BeginTransaction();
            sqlcommand.Transaction = transaction;
            sqlcommand2.Transaction = transaction;

            // Add the common parameters
            sqlcommand.Parameters.AddWithValue("@doc_id", docid);
            sqlcommand.Parameters.AddWithValue("@profile", profile);
            sqlcommand.Parameters.AddWithValue("@dbc_state", dbcstate);
            sqlcommand.Parameters.AddWithValue("@priority", priority);
            sqlcommand.Parameters.AddWithValue("@on_hold", onhold);
            sqlcommand.Parameters.AddWithValue("@on_hold_message", onholdmessage);
            sqlcommand.Parameters.AddWithValue("@data_state", datastate);
            sqlcommand.Parameters.AddWithValue("@data_state_message", datastatemessage);
            sqlcommand.Parameters.AddWithValue("@page_count", pagecount);
            sqlcommand.Parameters.AddWithValue("@locked_state", lockedstate);
            sqlcommand.Parameters.AddWithValue("@locked_owner", lockedowner);
            sqlcommand.Parameters.AddWithValue("@date_scanned", datescanned);
            sqlcommand.Parameters.AddWithValue("@date_modified", datemodified);
            sqlcommand.Parameters.AddWithValue("@unpacked", unpacked);
            sqlcommand.Parameters.AddWithValue("@deposit_type", deposittype);
            sqlcommand.Parameters.AddWithValue("@primary_template_id", primarytplid);
            sqlcommand.Parameters.AddWithValue("@primary_template_text", primarytpltext);
            sqlcommand.Parameters.AddWithValue("@secondary_template_id", secondarytplid);
            sqlcommand.Parameters.AddWithValue("@secondary_template_text", secondarytpltext);
            sqlcommand.Parameters.AddWithValue("@template_type", templatetype);
            sqlcommand.Parameters.AddWithValue("@template_type_display", templatetypedisplay);
            sqlcommand.Parameters.AddWithValue("@ocr_request", ocrrequest);
            sqlcommand.Parameters.AddWithValue("@capture_state", capturestate);
            // An empty string for locked_time converts to the SQL Server default datetime and
            // satisfies NOT NULL.
            sqlcommand.Parameters.AddWithValue("@locked_time", "");  // add an empty field
            sqlcommand.Parameters.AddWithValue("@locked_reset_count", 0);  

            // Add all the tags
            for (int i = 0; i < tagnames.Length; i++)
            {
                sqlcommand2.Parameters.AddWithValue("@tag" + i, tagvalues[i]);
            }
            sqlcommand2.Parameters.AddWithValue("@doc_id", docid);

            // Insert the tags first
            iretval = (int)sqlcommand2.ExecuteScalar();

            // If no errors add the queue entry
            if (iretval > 0)
            {
                // Add the queue entry
                iretval = (int)sqlcommand.ExecuteScalar();
            }




            // Both batches run in one transaction, so if the queue insert fails the tag row
            // is rolled back: closing the connection below rolls back an uncommitted transaction.
            transaction.Commit();
            return iretval;
        }
        catch (Exception e)
        {
            // save the exception error message
            strerrmsg = e.ToString();
            return 0;
        }
        finally
        {
            // Close the connection if we are open and got the command object.
            // It is only possible that we created a command object if the connection was 
            // successfully opened in the first place.
            if (fConnectionOpen == true)
            {
                sqlcommand.Connection.Close();
            }
        }
    }




    /// <summary>
    /// Returns false for null arrays, arrays of different lengths, or empty arrays. Values become
    /// single-quoted literals with quotes doubled.
    /// </summary>
    private static bool GenerateSQLInsertParams(string[] arrparamnames, string[] arrparamvalues,
                                                                                out string sqlparamnames, out string sqlparamvalues)
    {

        sqlparamnames = "";
        sqlparamvalues = "";

        if ((arrparamnames == null) ||
                    (arrparamvalues == null))
        {
            return false;
        }

        if (arrparamnames.Length != arrparamvalues.Length)
        {
            return false;
        }

        if (arrparamnames.Length == 0)
        {
            return false;
        }


        // Create the comma separated list for names and values
        for (int i = 0; i < arrparamnames.Length; i++)
        {
            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamnames) == false)
            {
                sqlparamnames += ", ";
            }
            // Add the paramname
            sqlparamnames += arrparamnames[i];

            // add a comma to the string
            if (string.IsNullOrEmpty(sqlparamvalues) == false)
            {
                sqlparamvalues += ", ";
            }
            // Add the paramname
            sqlparamvalues += "'" + SQLEncode(arrparamvalues[i]) + "'";
        }


        return true;

    }

    /// <summary>
    /// Wraps the name in brackets and doubles "]"; for example a]b becomes [a]]b]. Null becomes [].
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        // Wrap an identifier in brackets, doubling any closing bracket
        return "[" + (name ?? "").Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Doubles each single quote, for example O'Neil becomes O''Neil. A null input throws.
    /// </summary>
    private static string SQLEncode(string strin)
    {
        string strout = "";

        // Replace any ' with ''
        strout = strin.Replace("'", "''");

        return strout;
    }

        // class variables
        private static string _connectionString = "";
        /// <summary>
        /// This flag is set only by Init, never by the CONNECTION_STRING setter.
        /// </summary>
        private static bool _initialised = false;

    }
}
