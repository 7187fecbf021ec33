/*
 * Writes pending DataSet changes into a native database object. Add, Delete and Modify each take
 * the rows in one change state from the first table of the change set. They turn each row into
 * parallel lists of column names and text values and pass them to a record-level helper one row at
 * a time. Each returns false when there are no changes of that state or the changes carry errors.
 * It returns true when the change table is empty, and otherwise true only if every row succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AceMgdUtils
{
    /// <summary>
    /// Column description filled in by GetColumnInfo. Delete reads only strType, and a value of "S"
    /// makes the row value get quoted.
    /// </summary>
    public class ColumnInfor
    {

        public string colName;
        public string strType;
        public string defaultValue;
        public ulong precision = 0;
        public bool isNullAble = false;
        public bool isAutoIncrement = false;
        public ulong maxLenth = 0;
    }

    public partial class MDBAccessWrap
    {

        private unsafe CDBClass* m_DBClass;

        public unsafe bool IsConnected()
        {
            // The native IsOpen result is an integer, and any non-zero value counts as open.
            return m_DBClass != null && m_DBClass->IsOpen() != 0;
        }

        public unsafe bool CloseDB()
        {
            // The native integer result is turned into a bool in the same way, with non-zero
            // meaning success.
            return m_DBClass->CloseDB() != 0;
        }

        public bool Add(string tableName, System.Data.DataSet dataSet)
        {

            System.Data.DataSet myDataSetChanges = null;
            // GetChanges returns a copy holding only added rows, or null when none exist, and null
            // is reported as failure below.
            myDataSetChanges = dataSet.GetChanges(DataRowState.Added);
            if (myDataSetChanges == null || myDataSetChanges.HasErrors == true)
                return false;
            if (myDataSetChanges.Tables[0].Rows.Count < 1)
                return true;


            System.Collections.Generic.List< string> columnNames = new System.Collections.Generic.List< string>();
            System.Collections.Generic.List< string> columnValues = new System.Collections.Generic.List< string>();

            //Grab the column names
            for (int i = 0; i < myDataSetChanges.Tables[0].Columns.Count; i++)
            {
                System.Data.DataColumn dc = myDataSetChanges.Tables[0].Columns[i];
                columnNames.Add(dc.ColumnName);
            }
            bool bSuccess = true;

            //operate data row
            int rowCount = myDataSetChanges.Tables[0].Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                System.Data.DataRow dr = myDataSetChanges.Tables[0].Rows[i];

                //column value
                columnValues.Clear();
                // ItemArray follows column order, so value j lines up with name j. Null database
                // values become empty strings through DBNull.ToString.
                for (int j = 0; j < dr.ItemArray.Length; j++)
                {
                    string temp = dr.ItemArray[j].ToString();
                    columnValues.Add(temp);
                }

                // A failed row only clears bSuccess; the loop still tries every remaining row.
                if (!AddRecords(tableName, columnNames, columnValues, rowCount))
                    bSuccess = false;

            }
            return bSuccess;
        }

        public bool Delete(string tableName, System.Data.DataSet dataSet)
        {
            int wColumnCount;

            System.Data.DataSet myDataSetChanges = null;
            myDataSetChanges = dataSet.GetChanges(DataRowState.Deleted);
            if (myDataSetChanges == null || myDataSetChanges.HasErrors == true)
                return false;
            if (myDataSetChanges.Tables[0].Rows.Count < 1)
                return true;


            System.Collections.Generic.List< string> columnNames = new System.Collections.Generic.List< string>();
            System.Collections.Generic.List< string> columnValues = null;

            //Grab the column names
            wColumnCount = myDataSetChanges.Tables[0].Columns.Count;
            for (int i = 0; i < wColumnCount; i++)
            {
                System.Data.DataColumn dc = myDataSetChanges.Tables[0].Columns[i];
                columnNames.Add(dc.ColumnName);
            }

            bool bSuccess = true;

            //operate data row
            int rowCount = myDataSetChanges.Tables[0].Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                System.Data.DataRow dr = myDataSetChanges.Tables[0].Rows[i];

                //column value
                columnValues = new System.Collections.Generic.List< string>();
                columnValues.Clear();
                for (int j = 0; j < wColumnCount; j++)
                {
                    // Deleted rows no longer expose current values, so each value is read through
                    // DataRowVersion.Original; a plain read would throw.
                    string temp = dr[j, System.Data.DataRowVersion.Original].ToString();

                    columnValues.Add(temp);

                }

                //Construct the WHERE clause
                StringBuilder sb = new StringBuilder();
                // For a text column Name with original value it's and a numeric column Qty with
                // value 3, this builds Name='it''s' and Qty=3. A null original gives Name IS NULL,
                // and nothing is appended after it because the DBNull text is empty.
                for (int j = 0; j < wColumnCount; j++)
                {
                    sb.Append(columnNames[j].ToString());
                    bool isNull = dr[j, System.Data.DataRowVersion.Original] is DBNull;
                    sb.Append(isNull ? " IS NULL" : "=");
                    string strData = columnValues[j].ToString();
                    ColumnInfor tempColumInfor = new ColumnInfor();
                    // The type lookup runs once per column for every row. If it leaves strType
                    // unset, the value is appended without quotes.
                    GetColumnInfo(tableName, columnNames[j], ref tempColumInfor);
                    if (tempColumInfor.strType == "S" && !isNull)
                    {
                        strData = "'" + strData.Replace("'", "''") + "'";
                    }
                    sb.Append(strData);
                    if (j != wColumnCount - 1)
                    {
                        sb.Append(" and ");
                    }
                }
                string columnNamesAndValues = sb.ToString();

                // The whole condition text, covering every column's original value, is the only
                // row criterion DeleteRecords receives.
                if (!DeleteRecords(tableName, columnNamesAndValues))
                    bSuccess = false;

            }
            return bSuccess;
        }

        // 修改记录

        public bool Modify(string tableName, System.Data.DataSet dataSet)
        {
            // Only current values from ItemArray are collected here, so ModifyRecord never sees
            // the old values. Its second argument is passed as an empty string.
            System.Data.DataSet myDataSetChanges = null;
            myDataSetChanges = dataSet.GetChanges(DataRowState.Modified);
            if (myDataSetChanges == null || myDataSetChanges.HasErrors == true)
                return false;

            if (myDataSetChanges.Tables[0].Rows.Count < 1)
                return true;

            System.Collections.Generic.List< string> columnNames = new System.Collections.Generic.List< string>();
            System.Collections.Generic.List< string> columnValues = new System.Collections.Generic.List< string>();

            //Grab the column names
            for (int i = 0; i < myDataSetChanges.Tables[0].Columns.Count; i++)
            {
                System.Data.DataColumn dc = myDataSetChanges.Tables[0].Columns[i];
                columnNames.Add(dc.ColumnName);
            }

            bool bSuccess = true;

            //operate data row
            int rowCount = myDataSetChanges.Tables[0].Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                System.Data.DataRow dr = myDataSetChanges.Tables[0].Rows[i];

                columnValues.Clear();
                for (int j = 0; j < dr.ItemArray.Length; j++)
                {
                    string temp = dr.ItemArray[j].ToString();
                    columnValues.Add(temp);
                }

                if (!ModifyRecord(tableName, string.Empty, columnNames, columnValues))
                    bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Both methods only forward to task dialogs in GlobalFunctions, and neither checks the
        /// connection state.
        /// </summary>
        public void ShowDbEngineError()
        {
            GlobalFunctions.DisplayMissingDbEngineTaskDialog();
        }

        public void ShowDriverTestSetupError()
        {
            GlobalFunctions.DisplayDriverTestSetupErrorTaskDialog();
        }
    }
}
