/*
 * Builds SQL Server connection strings from application settings and runs stored procedures, plain
 * commands and queries, wrapping each failure in DbUtilException. Stored procedure calls go
 * through Procedure, which fetches a procedure's parameter list via spUTL_GetProcedureMetaData on
 * first use and caches it in m_ProcedureCache under m_ProcedureCacheLock. It returns a
 * DbUtilProcedure whose Command method binds caller values to input parameters by position.
 * Execute then fills an SQLDBResult with the returned tables and with the output and return
 * values. Each execute method works on its own connection, built from the string it is given.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;

namespace MelnoTor._0.Common
{
    public class ConnectionLog
    {
        /// <summary>
        /// Company index 0 adds no suffix to the catalog name, and any other index is appended as
        /// text. So 0 gives Initial Catalog=PACT2C, 3 gives PACT2C3 and -1 gives PACT2C-1.
        /// </summary>
        public static string GetConnection(int CompanyIndex)
        {
            string PACT_Company = CompanyIndex == 0 ? "" : CompanyIndex.ToString();
            // The lock exists because ConnectionCache is a shared static Dictionary. Clearing it
            // before Add keeps Add from throwing when a CompanyIndex repeats, so the dictionary
            // holds at most one entry and the string is rebuilt from settings on every call.
            lock (ConnectionCache)
            {
                ConnectionCache.Clear();
                // Only the exact setting value SQLServer selects a SQL login built from DBUserID
                // and DBPassword. Any other value, including a missing setting, falls back to
                // Trusted_Connection.
                if (ConfigurationManager.AppSettings["DBAuthentication"] == "SQLServer")
                {
                    ConnectionCache.Add(CompanyIndex, "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=PACT2C" + PACT_Company + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=" + ConfigurationManager.AppSettings["DBPassword"]);
                }
                else
                {

                    ConnectionCache.Add(CompanyIndex, "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=PACT2C" + PACT_Company + ";Trusted_Connection=Yes;");
                }

                return ConnectionCache[CompanyIndex];
            }
        }

        // There is one company database whether the caller works offline or not.
        public static string GetConnection(int CompanyIndex, bool IsOffline)
        {
            return GetConnection(CompanyIndex);
        }

        /// <summary>
        /// Writers hold this lock while loading metadata for a procedure not yet cached, and
        /// readers hold it while fetching a cached entry.
        /// </summary>
        private static System.Threading.ReaderWriterLock m_ProcedureCacheLock = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// Maps each procedure name to its DbUtilProcedure. Entries are added and never removed,
        /// and Hashtable string keys compare case-sensitively, so differently cased names are
        /// loaded and cached separately.
        /// </summary>
        private static Hashtable m_ProcedureCache = new Hashtable();
        /// <summary>
        /// Touched only inside lock(ConnectionCache) in GetConnection.
        /// </summary>
        private static Dictionary<int, string> ConnectionCache = new Dictionary<int, string>();

        /// <summary>
        /// Holds a procedure name and its parameter descriptions in metadata order, followed by the
        /// return-value slot that Procedure appends last.
        /// </summary>
        private class DbUtilProcedure
        {
            public string ProcedureName;
            public ArrayList ProcedureParameters = new ArrayList();

            /// <summary>
            /// Parameters are added only when values is non-null. With null, the command carries no
            /// parameters at all, not even the return value.
            /// </summary>
            public SqlCommand Command(SqlConnection connection, ArrayList values)
            {
                SqlCommand result = new SqlCommand(this.ProcedureName, connection);

                if (values != null)
                {
                    int i = 0;

                    foreach (DbUtilParameter p in ProcedureParameters)
                    {
                        SqlParameter par = result.Parameters.Add(p.ParameterName, p.ParameterType, p.ParameterLength);
                        par.Direction = p.ParameterDirection;

                        // Values are consumed in order by Input parameters only. Output,
                        // InputOutput and return-value parameters are added without taking a
                        // value, and inputs past the end of values get none. Example: @a in, @b
                        // out, @c in with values [1, 2] gives @a=1, @b unset, @c=2.
                        if (p.ParameterDirection == ParameterDirection.Input && (values.Count > i))
                        {
                            par.Value = values[i++];
                        }
                    }
                }

                result.CommandType = CommandType.StoredProcedure;

                return result;
            }
        }

        /// <summary>
        /// Describes one procedure parameter read from the metadata. It also has helpers that turn
        /// metadata type names and direction codes into SqlDbType and ParameterDirection.
        /// </summary>
        private class DbUtilParameter
        {
            private class TypeMap
            {
                public string Name;
                public System.Data.SqlDbType Type;

                public TypeMap(string name, System.Data.SqlDbType type)
                {
                    this.Name = name;
                    this.Type = type;
                }
            }

            /// <summary>
            /// Both numeric and decimal map to SqlDbType.Decimal. Any name not listed here resolves
            /// to Variant in StringToType.
            /// </summary>
            private static TypeMap[] Types =
                                                {
                                                    new TypeMap("bit", SqlDbType.Bit),
                                                    new TypeMap("char", SqlDbType.Char),
                                                    new TypeMap("bigint", SqlDbType.BigInt),
                                                    new TypeMap("binary", SqlDbType.Binary),
                                                    new TypeMap("datetime", SqlDbType.DateTime),
                                                    new TypeMap("decimal", SqlDbType.Decimal),
                                                    new TypeMap("float", SqlDbType.Float),
                                                    new TypeMap("image", SqlDbType.Image),
                                                    new TypeMap("int", SqlDbType.Int),
                                                    new TypeMap("money", SqlDbType.Money),
                                                    new TypeMap("nchar", SqlDbType.NChar),
                                                    new TypeMap("numeric", SqlDbType.Decimal),
                                                    new TypeMap("nvarchar", SqlDbType.NVarChar),
                                                    new TypeMap("real", SqlDbType.Real),
                                                    new TypeMap("smalldatetime", SqlDbType.SmallDateTime),
                                                    new TypeMap("smallint", SqlDbType.SmallInt),
                                                    new TypeMap("smallmoney", SqlDbType.SmallMoney),
                                                    new TypeMap("timestamp", SqlDbType.Timestamp),
                                                    new TypeMap("tinyint", SqlDbType.TinyInt),
                                                    new TypeMap("uniqueidentifier", SqlDbType.UniqueIdentifier),
                                                    new TypeMap("varbinary", SqlDbType.VarBinary),
                                                    new TypeMap("varchar", SqlDbType.VarChar),
                                                    new TypeMap("variant", SqlDbType.Variant),
                                                    new TypeMap("ntext", SqlDbType.NText)
                                                };

            public string ParameterName;
            public SqlDbType ParameterType;
            public int ParameterLength;
            public ParameterDirection ParameterDirection;

            /// <summary>
            /// This is a linear search. Only the table side is lowered, so typeName must already be
            /// lowercase: int matches, while INT falls through to Variant. A null typeName also
            /// yields Variant.
            /// </summary>
            public static SqlDbType StringToType(string typeName)
            {
                SqlDbType typeResult = SqlDbType.Variant;

                foreach (TypeMap map in Types)
                {
                    if (map.Name.ToLower() == typeName)
                    {
                        typeResult = map.Type;
                        break;
                    }
                }

                return typeResult;
            }

            /// <summary>
            /// Code 0 maps to Input and 1 to Output. Every other code, including negative ones,
            /// becomes InputOutput.
            /// </summary>
            public static ParameterDirection IntToDirection(int direction)
            {
                ParameterDirection dirResult = ParameterDirection.InputOutput;

                switch (direction)
                {
                    case 0:
                        dirResult = ParameterDirection.Input;
                        break;
                    case 1:
                        dirResult = ParameterDirection.Output;
                        break;
                }

                return dirResult;
            }
        }

        public class DbUtilReaderResult
        {
            public object Return;
            public ArrayList HashList = new ArrayList();
            public Hashtable Parameters = new Hashtable();
        }

        /// <summary>
        /// The unlocked Contains check lets the cached path skip the writer lock. The second check
        /// inside the lock stops two threads that both missed from loading the same procedure
        /// twice.
        /// </summary>
        private static DbUtilProcedure Procedure(SqlConnection connection, string procedureName, SqlTransaction oTransaction)
        {
            DbUtilProcedure result = null;

            if (!m_ProcedureCache.Contains(procedureName))
            {
                SqlDataReader dr = null;

                try
                {
                    // A timeout of -1 waits for the lock without limit.
                    m_ProcedureCacheLock.AcquireWriterLock(-1);

                    if (!m_ProcedureCache.Contains(procedureName))
                    {
                        result = new DbUtilProcedure();

                        // Runs on the caller's connection and transaction with CommandTimeout 0,
                        // meaning no time limit. Each row supplies the name in column 0, the type
                        // name in column 1, the length in column 2 and the direction code in
                        // column 5.
                        SqlCommand procCommand = new SqlCommand("spUTL_GetProcedureMetaData", connection);
                        procCommand.Parameters.AddWithValue("@objname", procedureName);
                        procCommand.CommandType = CommandType.StoredProcedure;
                        procCommand.Transaction = oTransaction;
                        procCommand.CommandTimeout = 0;

                        dr = procCommand.ExecuteReader();

                        result.ProcedureName = procedureName;

                        while (dr.Read())
                        {
                            DbUtilParameter par = new DbUtilParameter();
                            par.ParameterName = dr.GetString(0);
                            par.ParameterLength = dr.GetInt32(2);
                            par.ParameterType = DbUtilParameter.StringToType(dr.GetString(1));
                            par.ParameterDirection = DbUtilParameter.IntToDirection(dr.GetInt32(5));
                            result.ProcedureParameters.Add(par);
                        }

                        // The return-value parameter is appended after all metadata rows. So every
                        // command built with non-null values has an @RETURN_VALUE, which Execute
                        // copies out.
                        DbUtilParameter returnpar = new DbUtilParameter();
                        returnpar.ParameterName = "@RETURN_VALUE";
                        returnpar.ParameterLength = 4;
                        returnpar.ParameterType = SqlDbType.Int;
                        returnpar.ParameterDirection = ParameterDirection.ReturnValue;
                        result.ProcedureParameters.Add(returnpar);

                        // The entry is stored only after every row has been read. If reading
                        // throws, nothing is cached and the next call tries again.
                        m_ProcedureCache[procedureName] = result;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }

                    // Runs on success and failure alike, after the reader is closed, so the writer
                    // lock is never left held by this method.
                    m_ProcedureCacheLock.ReleaseWriterLock();
                }
            }

            // The result is always re-read under a reader lock. A thread whose inner Contains
            // check found the entry already loaded still has result null here and gets the stored
            // entry.
            try
            {
                m_ProcedureCacheLock.AcquireReaderLock(-1);

                result = (DbUtilProcedure)m_ProcedureCache[procedureName];
            }
            catch (Exception)
            {
            }
            finally
            {
                m_ProcedureCacheLock.ReleaseReaderLock();
            }

            return result;
        }

        /// <summary>
        /// Opens a connection, resolves the metadata on it, builds the command and fills
        /// result.Contents with every result set. Any failure, including the metadata lookup, is
        /// rethrown as DbUtilException with the original as inner exception.
        /// </summary>
        public static SQLDBResult Execute(string procedureName, ArrayList procedureParameters, string strConnection)
        {
            SQLDBResult result = null;
            SqlConnection oConnection = null;
            
            try
            {
                oConnection = new SqlConnection(strConnection);

                oConnection.Open();

                DbUtilProcedure procedure = Procedure(oConnection, procedureName, null);

                SqlCommand command = procedure.Command(oConnection, procedureParameters);
                // A timeout of 0 lets the procedure run without a time limit.
                command.CommandTimeout = 0;
                result = new SQLDBResult();

                // The connection is already open, so Fill leaves it open and the finally block
                // closes it.
                SqlDataAdapter adapter = new SqlDataAdapter(command );

                adapter.Fill(result.Contents);

                // Output and return values are read only after Fill, because SQL Server sends them
                // once all result sets have been consumed. They are stored under the parameter
                // name, such as @RETURN_VALUE.
                foreach (SqlParameter parameter in command.Parameters)
                {
                    switch (parameter.Direction)
                    {
                        case ParameterDirection.InputOutput:
                        case ParameterDirection.Output:
                        case ParameterDirection.ReturnValue:
                            result.Parameters[parameter.ParameterName] = parameter.Value;
                            break;

                        default:
                            break;
                    }
                }
               
            }
            catch (Exception ex)
            {
                throw new DbUtilException(ex.Message, ex);
            }
            finally
            {
                if (oConnection != null)
                {
                    if (oConnection.State == ConnectionState.Open)
                    {
                        oConnection.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs Query as command text with no time limit and returns the ExecuteNonQuery count of
        /// affected rows.
        /// </summary>
        public static int Execute(string Query, string strConnection)
        {
            SqlConnection oConnection = new SqlConnection(strConnection);
            SqlCommand oCommand = new SqlCommand();

            try
            {
                oCommand.Connection = oConnection;
                oConnection.Open();   
                oCommand.CommandTimeout = 0;

                oCommand.CommandText = Query;
                return oCommand.ExecuteNonQuery();   
            }
            catch (Exception ex)
            {
                throw new DbUtilException(ex.Message, ex);
            }
            finally
            {
                if (oConnection != null)
                {
                    if (oConnection.State == ConnectionState.Open)
                    { 
                        oConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The connection is never opened explicitly here: SqlDataAdapter.Fill opens and closes it,
        /// and the using block disposes it. Each result set of Query becomes one table of the
        /// returned DataSet.
        /// </summary>
        public static DataSet ExecuteQuery(string Query, string strConnection)
        {
            DataSet result = new DataSet();

            try
            {
                using (SqlConnection oConnection = new SqlConnection(strConnection))
                {
                    SqlCommand oCommand = new SqlCommand(Query, oConnection);
                    oCommand.CommandTimeout = 0;
                    new SqlDataAdapter(oCommand).Fill(result);
                }
            }
            catch (Exception ex)
            {
                throw new DbUtilException(ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// ErrorCode stays -1 unless a constructor or the setter supplies one. The execute methods
        /// here use the message-and-inner constructor, so they leave it at -1.
        /// </summary>
        public class DbUtilException : Exception
        {
            private int m_nErrorCode = -1;
            public DbUtilException() : base() { }
            public DbUtilException(string message) : base(message) { }

            public DbUtilException(string message, int errCode)
                : base(message)
            {
                this.m_nErrorCode = errCode;
            }
            public DbUtilException(string message, System.Exception inner) : base(message, inner) { }
            public DbUtilException(string message, System.Exception inner, int errCode) : base(message, inner)
            {
                this.m_nErrorCode = errCode;
            }

            public int ErrorCode
            {
                get { return this.m_nErrorCode; }
                set { this.m_nErrorCode = value; }
            }
        }
    }

    /// <summary>
    /// Contents receives the result tables and Parameters receives the output and return values by
    /// name. Return is not filled by Execute.
    /// </summary>
    public class SQLDBResult
    {
        public object Return;
        public DataSet Contents = new DataSet();
        public Hashtable Parameters = new Hashtable();
    }
}
