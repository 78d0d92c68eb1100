using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.DataAccess.Client;
using Xunit;

namespace RPTMailer.Tests
{
    public class OperationTests
    {
        /// <summary>
        /// A fresh OPR_ITEMS table holding AB (1) and CDE (2).
        /// </summary>
        static operation Items()
        {
            operation opr = new operation();
            // Dropping the table first keeps rows from earlier runs out of the count.
            opr.sqedit("DROP TABLE IF EXISTS OPR_ITEMS");
            opr.sqedit("CREATE TABLE OPR_ITEMS (NAME VARCHAR(10), QTY NUMERIC)");
            opr.sqinsert("INSERT INTO OPR_ITEMS VALUES ('AB', 1), ('CDE', 2)");
            return opr;
        }

        static string[] Names(operation opr)
        {
            return opr.DTSET("SELECT NAME FROM OPR_ITEMS ORDER BY NAME").Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void Queries_ReturnTheirRows()
        {
            operation opr = Items();
            DataSet dtset = opr.DTSET("SELECT NAME FROM OPR_ITEMS");
            // DTSET names its result table DEV.
            Assert.Equal("DEV", dtset.Tables[0].TableName);
            Assert.Equal(2, dtset.Tables[0].Rows.Count);
            Assert.Equal(2, opr.TableDset("SELECT NAME FROM OPR_ITEMS", "ITEMS").Tables["ITEMS"].Rows.Count);

            // Parameters are added to the returned adapter's command before Fill; their names
            // match :qty and :name without the colon.
            OracleDataAdapter da = opr.DaDsSet("SELECT NAME FROM OPR_ITEMS WHERE QTY = :qty AND NAME <> :name");
            da.SelectCommand.Parameters.Add("qty", OracleDbType.Int32).Value = 2;
            da.SelectCommand.Parameters.Add("name", OracleDbType.Varchar2).Value = "AB";
            DataSet ds = new DataSet();
            da.Fill(ds, "DEV");
            Assert.Equal("CDE", ds.Tables["DEV"].Rows.Cast<DataRow>().Single()["NAME"]);

            OracleDataReader dr = opr.datadisp("SELECT NAME FROM OPR_ITEMS ORDER BY NAME");
            Assert.True(dr.Read());
            Assert.Equal("AB", dr["NAME"]);
            Assert.True(dr.Read());
            Assert.Equal("CDE", dr.GetString(0));
            // The reader is closed before the next query, since it holds the connection until
            // then.
            dr.Close();

            // QTY 1 matches only AB, so the second Read gives false.
            dr = opr.QueryParamExecGetData("SELECT NAME FROM OPR_ITEMS WHERE QTY = :qty", new[] { Data.P("qty", 1) });
            Assert.True(dr.Read());
            Assert.Equal("AB", dr["NAME"]);
            Assert.False(dr.Read());
            dr.Close();

            DataTable dev = opr.QueryParamExecGetDataSet("SELECT NAME FROM OPR_ITEMS WHERE QTY = :qty", new[] { Data.P("qty", 2) }).Tables["DEV"];
            Assert.Equal("CDE", dev.Rows.Cast<DataRow>().Single()["NAME"]);
            opr.closecon();
        }

        [Fact]
        public void Statements_ChangeTheRows()
        {
            operation opr = Items();
            opr.sqinsert("INSERT INTO OPR_ITEMS VALUES ('F', 3)");
            opr.sqedit("UPDATE OPR_ITEMS SET NAME = 'G' WHERE NAME = 'F'");
            opr.sqdelete("DELETE FROM OPR_ITEMS WHERE NAME = 'AB'");
            opr.QueryParamExec("INSERT INTO OPR_ITEMS VALUES (:name, :qty)", new[] { Data.P("name", "H"), Data.P("qty", 4) });
            // Trace: AB, CDE; F is inserted, renamed G; AB is deleted; H is inserted, leaving CDE,
            // G, H.
            Assert.Equal(new[] { "CDE", "G", "H" }, Names(opr));
            // Quantities are now CDE 2, G 3 and H 4, so QTY > 2 matches G and H, which gives 2.
            Assert.Equal(2, opr.QueryParamExecReturn("UPDATE OPR_ITEMS SET QTY = 0 WHERE QTY > :qty", new[] { Data.P("qty", 2) }));
            opr.closecon();
        }

        [Fact]
        public void Transactions_CommitKeepsAndRollbackDrops()
        {
            // The table is built on one operation and closed; the transactions then run on a new
            // one.
            Items().closecon();
            operation opr = new operation();
            opr.Trans_Begin();
            opr.sqinsert("INSERT INTO OPR_ITEMS VALUES ('KEPT', 1)");
            opr.Trans_Commit();
            opr.Trans_Begin();
            opr.sqinsert("INSERT INTO OPR_ITEMS VALUES ('DROPPED', 1)");
            opr.Trans_Rollback();
            // A separate operation reads the table, so it sees KEPT, which was committed, and not
            // DROPPED, which was rolled back.
            Assert.Equal(new[] { "AB", "CDE", "KEPT" }, Names(new operation()));
            // Committing without Trans_Begin is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new operation().Trans_Commit());

            opr.open_con();
            opr.closecon();
            // After closecon the object is expected to be unusable: open_con then throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => opr.open_con());
        }

        [Fact]
        public void Procedures_RunWithTheirParameters()
        {
            operation opr = Items();
            // OPR_ADD inserts one row. OPR_ADD_ALL inserts each name of an array with one
            // quantity. OPR_LIST returns the names with a given quantity, and OPR_CLEAR deletes
            // every row.
            opr.sqedit("CREATE OR REPLACE FUNCTION OPR_ADD(P_NAME VARCHAR, P_QTY INTEGER) RETURNS VOID LANGUAGE SQL AS 'INSERT INTO OPR_ITEMS VALUES ($1, $2)'");
            opr.sqedit("CREATE OR REPLACE FUNCTION OPR_ADD_ALL(P_NAMES VARCHAR[], P_QTY INTEGER) RETURNS VOID LANGUAGE SQL AS 'INSERT INTO OPR_ITEMS SELECT UNNEST($1), $2'");
            opr.sqedit("CREATE OR REPLACE FUNCTION OPR_LIST(P_QTY INTEGER) RETURNS TABLE (NAME VARCHAR) LANGUAGE SQL AS 'SELECT NAME FROM OPR_ITEMS WHERE QTY = $1 ORDER BY NAME'");
            opr.sqedit("CREATE OR REPLACE FUNCTION OPR_CLEAR() RETURNS VOID LANGUAGE SQL AS 'DELETE FROM OPR_ITEMS'");
            opr.ProcExecNoParam("OPR_CLEAR");
            Assert.Empty(Names(opr));

            opr.ProcedureExec("OPR_ADD", new[] { Data.P("P_NAME", "X"), Data.P("P_QTY", 5) });
            // AB and CDE are inserted with qty 5 beside X, giving the three names checked next.
            opr.ProcedureExecArray("OPR_ADD_ALL", "P_NAMES", new List<string> { "AB", "CDE" }, new[] { Data.P("P_QTY", 5) });
            Assert.Equal(new[] { "AB", "CDE", "X" }, Names(opr));

            // Only input parameters are passed on, so OPR_LIST gets just P_QTY; this output cursor
            // receives the rows it returns.
            OracleParameter cursor = new OracleParameter("P_ROWS", OracleDbType.RefCursor) { Direction = ParameterDirection.Output };
            OracleDataReader dr = opr.ProcGetData("OPR_LIST", new[] { Data.P("P_QTY", 5), cursor });
            Assert.True(dr.Read());
            Assert.Equal("AB", dr["NAME"]);
            dr.Close();
            DataTable table = opr.ProcGetDataSet("OPR_LIST", new[] { Data.P("P_QTY", 5), cursor }).Tables[0];
            // All three rows have qty 5, and OPR_LIST orders them by name.
            Assert.Equal(new[] { "AB", "CDE", "X" }, table.Rows.Cast<DataRow>().Select(r => r["NAME"]));
            opr.closecon();
        }
    }
}
