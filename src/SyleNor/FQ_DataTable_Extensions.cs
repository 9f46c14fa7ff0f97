using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace SyleNor
{
    /// <summary>
    /// Extension methods of System.Data.DataTable: conversion to a MatrixTable, CSV and XML files,
    /// column selection, sorting and the table viewer.
    /// </summary>
    public static class FQ_DataTable_Extensions
    {
        const char Separator = ',';

        /// <summary>
        /// Converts the DataTable to a MatrixTable against md, as MatrixTable.Import_from_DataTable.
        /// </summary>
        public static MatrixTable FQ_ConvertToMatrixTable(this DataTable dt, MetaData md, string TextReplaceNull = "NULL",
                                                          int NumReplaceNull = 0, double KeyFigReplaceNull = 0.0)
        {
            return MatrixTable.Import_from_DataTable(dt, md, TextReplaceNull, NumReplaceNull, KeyFigReplaceNull);
        }

        #region CSV
        /// <summary>
        /// Writes the table to a CSV file: a line of column names, then one line per row.
        /// Numbers and dates are written in the invariant culture, so FQ_ImportFromCSVfile reads
        /// back the same values. A null is an empty field, an empty text a quoted one ("").
        /// </summary>
        public static void FQ_ExportToCSVfile(this DataTable dt, string path)
        {
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                string[] fields = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                    fields[i] = CsvField(dt.Columns[i].ColumnName);
                writer.WriteLine(String.Join(Separator.ToString(), fields));

                foreach (DataRow row in dt.Rows)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                        fields[i] = CsvField(row[i]);
                    writer.WriteLine(String.Join(Separator.ToString(), fields));
                }
            }
        }

        /// <summary>
        /// Writes the table to a CSV file that the user picks in a save dialog. Nothing is written
        /// when the dialog is cancelled.
        /// </summary>
        public static void FQ_ExportToCSVfile(this DataTable dt)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                dialog.DefaultExt = "csv";
                if (dialog.ShowDialog() == DialogResult.OK)
                    dt.FQ_ExportToCSVfile(dialog.FileName);
            }
        }

        /// <summary>
        /// Reads a CSV file written by FQ_ExportToCSVfile into a new DataTable. Each column gets
        /// the type of its field in md (the types of MatrixTable.ToDataTable); a name unknown to
        /// md stays a text column. The table the method is called on is not used.
        /// </summary>
        public static DataTable FQ_ImportFromCSVfile(this DataTable dt, MetaData md, string path)
        {
            DataTable result = new DataTable();
            List<List<string>> records = ReadCsvRecords(File.ReadAllText(path));
            // A table without columns is written as one empty line.
            if (records.Count == 0 || (records[0].Count == 1 && records[0][0] == null))
                return result;

            foreach (string name in records[0])
            {
                switch (md.GetFieldType(name))
                {
                    case FieldType.IntegerAttribute:
                        result.Columns.Add(name, typeof(int));
                        break;
                    case FieldType.DateAttribute:
                        result.Columns.Add(name, typeof(DateTime));
                        break;
                    case FieldType.KeyFigure:
                        result.Columns.Add(name, typeof(Double));
                        break;
                    default:
                        result.Columns.Add(name, typeof(string));
                        break;
                }
            }

            for (int j = 1; j < records.Count; j++)
            {
                if (records[j].Count != result.Columns.Count)
                    throw new Exception("FQ_ImportFromCSVfile: line " + (j + 1) + " has " + records[j].Count
                                        + " fields, the header has " + result.Columns.Count + ".");
                DataRow row = result.NewRow();
                for (int i = 0; i < result.Columns.Count; i++)
                    row[i] = ParseCsvField(records[j][i], result.Columns[i].DataType);
                result.Rows.Add(row);
            }
            return result;
        }

        static string CsvField(object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            string s;
            if (value is double)
                s = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            else if (value is DateTime)
                s = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            else
                s = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (s.Length == 0 || s.IndexOfAny(new char[] { Separator, '"', '\r', '\n' }) >= 0)
                s = "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        static object ParseCsvField(string s, Type type)
        {
            if (s == null)
                return DBNull.Value;
            if (type == typeof(int))
                return Int32.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(Double))
                return Double.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return s;
        }

        /// <summary>
        /// Splits CSV text into records of fields. A quoted field may hold separators, quotes
        /// (doubled) and line breaks. An empty field without quotes is null.
        /// </summary>
        static List<List<string>> ReadCsvRecords(string text)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false, inQuotes = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                        inQuotes = false;
                }
                else if (c == '"')
                {
                    inQuotes = true;
                    quoted = true;
                }
                else if (c == Separator || c == '\r' || c == '\n')
                {
                    record.Add(quoted || field.Length > 0 ? field.ToString() : null);
                    field.Length = 0;
                    quoted = false;
                    if (c != Separator)
                    {
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        records.Add(record);
                        record = new List<string>();
                    }
                }
                else
                    field.Append(c);
            }
            // The last line may end without a line break.
            if (quoted || field.Length > 0 || record.Count > 0)
            {
                record.Add(quoted || field.Length > 0 ? field.ToString() : null);
                records.Add(record);
            }
            return records;
        }
        #endregion CSV

        #region XML
        /// <summary>
        /// Stores the table as FileDir + Filename + ".schema.xml" and ".xml", named as
        /// MetaData.ExportToXMLfile names its files: FileDir must end with a separator, and
        /// IfAddTimeStamp appends "_" and the current time with every non-digit made "_".
        /// A table without a name is given the name "Table" first, because WriteXml needs one.
        /// </summary>
        public static void FQ_StoreTableAsXMLfile(this DataTable dt, string Filename, string FileDir = "", bool IfAddTimeStamp = true)
        {
            string fullname = FileDir + Filename;
            if (IfAddTimeStamp == true)
            {
                string myTStamp = (System.DateTime.Now).ToLocalTime().ToString();
                myTStamp = Regex.Replace(myTStamp, @"\D", "_");
                fullname = fullname + "_" + myTStamp;
            }
            if (String.IsNullOrEmpty(dt.TableName))
                dt.TableName = "Table";

            dt.WriteXmlSchema(fullname + ".schema.xml");
            dt.WriteXml(fullname + ".xml");
        }

        /// <summary>
        /// Reads a table stored by FQ_StoreTableAsXMLfile from FileDir + Filename + ".schema.xml"
        /// and ".xml" (with its time stamp, if it has one) into a new DataTable. The schema is
        /// read first, so the columns keep their types. The table the method is called on is
        /// not used.
        /// </summary>
        public static DataTable FQ_ReadTableFromXMLfile(this DataTable dt, string Filename, string FileDir = "")
        {
            string fullName = FileDir + Filename;
            DataTable result = new DataTable();
            XmlReaderSettings settings = new XmlReaderSettings();
            // As in MetaData.ImportFromXMLfile: no DTD, and nothing fetched from outside.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader schemaReader = XmlReader.Create(fullName + ".schema.xml", settings))
                result.ReadXmlSchema(schemaReader);
            using (XmlReader dataReader = XmlReader.Create(fullName + ".xml", settings))
                result.ReadXml(dataReader);
            return result;
        }
        #endregion XML

        /// <summary>
        /// Returns a new table with only the columns OrderedFields, in that order.
        /// </summary>
        public static DataTable FQ_PartitionColumn(this DataTable dt, TextVector OrderedFields)
        {
            return new DataView(dt).ToTable(false, OrderedFields.toArray);
        }

        /// <summary>
        /// Returns a new table with the rows sorted by expression, a DataView sort string such as
        /// "a, b DESC" (ascending when no order is given).
        /// </summary>
        public static DataTable FQ_Sort(this DataTable dt, string expression)
        {
            return new DataView(dt, "", expression, DataViewRowState.CurrentRows).ToTable();
        }

        #region Viewer
        /// <summary>
        /// Shows the table in a Form_TableViewer without waiting and returns the open window.
        /// </summary>
        public static Form_TableViewer FQ_ViewTable(this DataTable dt, string header)
        {
            Form_TableViewer viewer = new Form_TableViewer(dt, header);
            viewer.Show();
            return viewer;
        }

        /// <summary>
        /// Shows the table in a Form_TableViewer as a modal window and returns it once the user
        /// has closed it.
        /// </summary>
        public static Form_TableViewer FQ_ViewTable2(this DataTable dt, string header)
        {
            Form_TableViewer viewer = new Form_TableViewer(dt, header);
            viewer.ShowDialog();
            return viewer;
        }
        #endregion Viewer
    }
}
