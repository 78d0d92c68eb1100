/*
 * Wraps one OracleConnection per instance, created by the constructor from the default
 * ConnectionString or a string the caller supplies. Most methods open that connection only when it
 * is not already open, build a new OracleCommand into the shared cmd field, and run SQL text or a
 * stored procedure. Results come back as a DataSet, an unfilled OracleDataAdapter, an
 * OracleDataReader, or an affected-row count. Trans_Begin must run before Trans_Commit or
 * Trans_Rollback, and both of those close the connection. The methods that return a reader leave
 * the connection open for the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;

public class operation
{
    /// <summary>
    /// Pooling options shared by every connection string below, appended to each one as a suffix.
    /// </summary>
    static string strConnectionPool = "Connection Lifetime=0; Pooling=true; Max Pool Size=5000; Min Pool Size=0; Enlist=true; Connection Timeout=15; Incr Pool Size=5; Decr Pool Size=100;";

    /// <summary>
    /// Used by the parameterless constructor. The other strings take effect only when passed to
    /// operation(string).
    /// </summary>
    public string ConnectionString = "USER ID=TCIGROUP; PASSWORD=<password>; DATA SOURCE=TLOG;" + strConnectionPool;
    public string ConnectionStringTOS = "USER ID=SCSCORE; PASSWORD=<password>; DATA SOURCE=SCS;" + strConnectionPool;
    public string ConnectionStringCCS = "USER ID=CCSCORE; PASSWORD=<password>; DATA SOURCE=CCS;" + strConnectionPool;
    public string ConnectionStringCLS = "USER ID=CLSCORE; PASSWORD=<password>; DATA SOURCE=CLS;" + strConnectionPool;
    public string ConnectionStringCC = "USER ID=CCCORE; PASSWORD=<password>; DATA SOURCE=CC;" + strConnectionPool;
    public string ConnectionStringTLI = "USER ID=TLICORE; PASSWORD=<password>; DATA SOURCE=TLI;" + strConnectionPool;
    public string ConnectionStringUAT = "USER ID=TCICORE; PASSWORD=<password>; DATA SOURCE=UAT;" + strConnectionPool;
    public string ConnectionStringSEA = "USER ID=SEACORE; PASSWORD=<password>; DATA SOURCE=SEA;" + strConnectionPool;
    public string ConnectionStringILSPL = "USER ID=CORER; PASSWORD=<password>; DATA SOURCE=UAT;" + strConnectionPool;
    public string ConnectionStringINTL = "USER ID=INTLCORE; PASSWORD=<password>; DATA SOURCE=INTL;" + strConnectionPool;
    public string ConnectionStringPUMP = "USER ID=TCICOREG; PASSWORD=<password>; DATA SOURCE=TCIPMP;" + strConnectionPool;
    public string ConnectionStringTLOGBNG = "USER ID=TCIGROUP; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringSCSBNG = "USER ID=SCSCORE; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringCCSBNG = "USER ID=CCSCORE; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringCLSBNG = "USER ID=CLSCORE; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringFRTBNG = "USER ID=TCICORE; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringSEABNG = "USER ID=SEACORE; PASSWORD=<password>; DATA SOURCE=BNGDB;" + strConnectionPool;
    public string ConnectionStringXPS = "USER ID=XPSCORE; PASSWORD=<password>; DATA SOURCE=XPS;" + strConnectionPool;

    /// <summary>
    /// A single connection per instance, reused by every method. cmd is overwritten by each call,
    /// so an instance should run one command at a time.
    /// </summary>
    OracleConnection con;
    OracleCommand cmd;
    OracleTransaction trans;

    public operation()
    {
        con = new OracleConnection(ConnectionString);
    }

    public operation(string ConnStr)
    {
        con = new OracleConnection(ConnStr);

    }

    /// <summary>
    /// Opens the connection if needed and stores the transaction in trans. Trans_Commit and
    /// Trans_Rollback read that field, so they need this call first.
    /// </summary>
    public void Trans_Begin()
    {
        if (con.State != ConnectionState.Open)
            con.Open();

        trans = con.BeginTransaction();

    }
    public void open_con()
    {
        if (con.State != ConnectionState.Open)
            con.Open();
    }

    /// <summary>
    /// Commits and closes the connection. A later call on the same instance reopens it through the
    /// State check that the methods share.
    /// </summary>
    public void Trans_Commit()
    {
        trans.Commit();
        con.Close();
    }

    public void Trans_Rollback()
    {
        trans.Rollback();
        con.Close();
    }

    /// <summary>
    /// Closes and disposes the connection, ending the pooled connection's use by this instance.
    /// </summary>
    public void closecon()
    {
        con.Close();
        con.Dispose();
    }
    /// <summary>
    /// Does not open the connection itself: Fill opens it if closed and closes it again, but leaves
    /// an already open connection open.
    /// </summary>
    public System.Data.DataSet DTSET(string sqlstr)
    {
        System.Data.DataSet ds = new System.Data.DataSet();
        OracleDataAdapter da = new OracleDataAdapter(sqlstr, con);
        da.Fill(ds, "DEV");
        return ds;
    }

    /// <summary>
    /// Returns the adapter unfilled so the caller can add bind parameters to SelectCommand before
    /// calling Fill, as SendDocMail does.
    /// </summary>
    public OracleDataAdapter DaDsSet(string sqlstr)
    {
        return new OracleDataAdapter(sqlstr, con);
    }


    /// <summary>
    /// Same as DTSET, except the filled table takes the caller's name instead of "DEV".
    /// </summary>
    public System.Data.DataSet TableDset(string sqlstr, string tablestr)
    {
        System.Data.DataSet ds = new System.Data.DataSet();
        OracleDataAdapter da = new OracleDataAdapter(sqlstr, con);
        da.Fill(ds, tablestr);
        return ds;
    }

    /// <summary>
    /// The reader needs the connection to stay open, so this method never closes it; the caller
    /// must close the reader and then the connection.
    /// </summary>
    public OracleDataReader datadisp(string sqlstr)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }

        cmd = new OracleCommand(sqlstr, con);

        return cmd.ExecuteReader();
    }

    /// <summary>
    /// The same open-and-ExecuteNonQuery pattern as sqedit and sqdelete; only the method name
    /// differs among the three.
    /// </summary>
    public void sqinsert(string sqlstr)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlstr, con);
        cmd.ExecuteNonQuery();
    }

    public void sqedit(string sqlstr)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }

        cmd = new OracleCommand(sqlstr, con);

        cmd.ExecuteNonQuery();
    }

    public void sqdelete(string sqlstr)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }

        cmd = new OracleCommand(sqlstr, con);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs a stored procedure with the parameters added in array order. Output parameters can be
    /// read from the caller's OracleParameter objects after the call returns.
    /// </summary>
    public void ProcedureExec(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }
    /// <summary>
    /// Execute SP with Array Param List
    /// </summary>
    public void ProcedureExecArray(string SqlStr, string lstParamName, List<string> lstValue, OracleParameter[] Param)
    {
        // Runs a stored procedure whose first parameter is a PL/SQL associative array of strings,
        // followed by the extra parameters in Param.
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();

        // Added before Param's entries, so with positional binding the array must be the
        // procedure's first argument.
        var arrParam = cmd.Parameters.Add(lstParamName, OracleDbType.Varchar2);
        arrParam.Direction = ParameterDirection.Input;
        arrParam.CollectionType = OracleCollectionType.PLSQLAssociativeArray;
        // For a list like ["AB", "CDE"], Size is 2, ArrayBindSize is [2, 3], and ArrayBindStatus
        // holds two Success entries. A null entry throws when its Length is read.
        arrParam.Value = lstValue.ToArray();
        arrParam.Size = lstValue.Count();
        arrParam.ArrayBindSize = lstValue.Select(e => e.Length).ToArray();
        arrParam.ArrayBindStatus = Enumerable.Repeat(OracleParameterStatus.Success, lstValue.Count()).ToArray();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    public void QueryParamExec(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    /// <summary>
    /// Returns the count from ExecuteNonQuery, which for an UPDATE, INSERT or DELETE is the number
    /// of rows it changed.
    /// </summary>
    public int QueryParamExecReturn(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        int affectedRecords = cmd.ExecuteNonQuery();
        cmd.Dispose();
        return affectedRecords;
    }

    /// <summary>
    /// The command runs once through ExecuteNonQuery and again when Fill executes it to load rows
    /// into "DEV".
    /// </summary>
    public System.Data.DataSet QueryParamExecGetDataSet(string SqlStr, OracleParameter[] Param)
    {

        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter OraAPt = new OracleDataAdapter(cmd);
        cmd.ExecuteNonQuery();
        System.Data.DataSet ds = new System.Data.DataSet();
        OraAPt.Fill(ds, "DEV");
        cmd.Dispose();
        return ds;
    }

    public OracleDataReader QueryParamExecGetData(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// Like QueryParamExecGetData, but it runs a stored procedure. The returned reader keeps the
    /// connection open until the caller closes it.
    /// </summary>
    public OracleDataReader ProcGetData(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// Expects the last entry in Param to be an output ref cursor. For three parameters, Param[2]
    /// must be that cursor. After ExecuteNonQuery, its Value holds the OracleRefCursor that Fill
    /// reads rows from. An empty Param array fails at index -1.
    /// </summary>
    public System.Data.DataSet ProcGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != System.Data.ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter OraAPt = new OracleDataAdapter(cmd);
        cmd.ExecuteNonQuery();
        System.Data.DataSet ds = new System.Data.DataSet();
        OraAPt.Fill(ds, (OracleRefCursor)cmd.Parameters[Param.Length - 1].Value);
        cmd.Dispose();
        return ds;
    }

    /// <summary>
    /// Opens only when the state is exactly Closed, whereas the other methods open on any state
    /// other than Open.
    /// </summary>
    public void ProcExecNoParam(string sqin)
    {
        if (con.State == System.Data.ConnectionState.Closed)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
        cmd.Dispose();  //drops the command object after use
    }
}
