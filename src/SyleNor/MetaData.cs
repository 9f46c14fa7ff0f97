/*
 * Keeps a schema of named, typed fields, plus hierarchies that group fields into levels, each
 * backed by a matrix of allowed value combinations. Fields enter one by one through AddNewField
 * and its variants, or all at once through Initialize or TryInitialize, which first normalize the
 * input with ValidateAndNormalize and NormalizeMatrices. Hierarchies enter through
 * AddNewHierarchy, which requires the fields to exist already and each child value to map to a
 * single parent. ToDataSet and WriteXmlFiles write a field table followed by a pair of tables per
 * hierarchy, and ImportFromXMLfile reads that layout back in the same order. The static filter
 * methods resolve selected values through the hierarchies down to leaf values and report which
 * selection rows each input row matches, with string_to_find acting as a wildcard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Xml;
using ArgumentErrors;
using NullErrors;
using RangeErrors2;

namespace SyleNor
{
    /// <summary>
    /// FieldNames and FieldTypes are parallel: index i of each describes the same field, and every
    /// path that sets fields sets both. HierarchyFieldsI and HMatricesI are parallel too: entry k
    /// lists one hierarchy's fields from the top level to the leaf, and HMatricesI[k] has one
    /// column per listed field, in the same order. HierarchyCount reads only HMatricesI, so the two
    /// arrays must keep the same length.
    /// </summary>
    public sealed class MetaData
    {
        #region --- Члены класса -------------------------------------------------

        /// <summary>
        /// Field names in insertion order. AddNewField stores them lowercased; the Initialize path
        /// stores the trimmed names produced by ValidateAndNormalize.
        /// </summary>
        private TextVector FieldNames;
        /// <summary>
        /// FieldTypes[i] is the type of FieldNames[i]; the typed getters such as TextAttributes and
        /// KeyFigures rely on that pairing.
        /// </summary>
        private FieldType[] FieldTypes;
        /// <summary>
        /// Each entry runs from the coarsest level at index 0 to the leaf at the last index. A
        /// field that is not last in its list appears in no other hierarchy, while a last field may
        /// be the last field of several hierarchies; ValidateAndNormalize and AddNewHierarchy both
        /// enforce this.
        /// </summary>
        private TextVector[] HierarchyFieldsI;
        /// <summary>
        /// In each matrix a value in one column determines a single value in the column to its
        /// left, so every leaf value has exactly one chain of parents.
        /// </summary>
        private TextMatrix[] HMatricesI;

        #endregion -----------------------------------------------------------------
        #region --- Конструкторы

        /// <summary>
        /// Every new instance starts with three text fields, date, owner and keyfigure. A freshly
        /// built MetaData is therefore never empty and has a FieldCount of 3, and readers such as
        /// ReadFieldsFromDataTable can meet those names again in their input.
        /// </summary>
        public MetaData()
        {
            ProtosHelp.TrackUsage(true, false);
            this.AddNewField("date", FieldType.TextAttribute);
            this.AddNewField("owner", FieldType.TextAttribute);
            this.AddNewField("keyfigure", FieldType.TextAttribute);
        }

        /// <summary>
        /// Returns an instance that already holds the three constructor fields, so IsEmpty is false
        /// for it.
        /// </summary>
        public static MetaData CreateEmptyMetaData()
        {
            return new MetaData();
        }

        /// <summary>
        /// построить MetaData из обычной DataTable
        /// </summary>
        public static MetaData ReadFieldsFromDataTable(DataTable DTable)
        {
            // Checks run in this order: null table, exactly two columns, at least one row, both
            // columns typed string. The first check that fails throws.
            if (DTable == null)
                throw new Exception("MKlfqb=> DTable is null.");

            if (DTable.Columns.Count != 2)
                throw new Exception("MKlfqb=> DTable must have 2 columns:"
                                                  + " PropertyName, PropertyType");

            if (DTable.Rows.Count == 0)
                throw new Exception("MKlfqb=> DTable must have at least one row.");

            if (DTable.Columns[0].DataType != typeof(System.String) ||
                 DTable.Columns[1].DataType != typeof(System.String))
                throw new Exception("MKlfqb=> DTable must have:"
                                   + " 2 columns, columns' type = string");

            string myRegularExpression,
                     myName, myType;

            // The pattern accepts one or more characters, none of which is a space. Tabs,
            // punctuation and other symbols pass, and group 1 is the whole string.
            myRegularExpression = @"^([^ ]+)$";

            // The result already contains date, owner and keyfigure, and ToDataSet writes them
            // too, so a row that repeats a field with its type is skipped (AddFieldIfNew); a row
            // that gives one of them another type throws.
            MetaData result = new MetaData();

            // Each row gives a name in column 0 and a type in column 1. A DBNull cell fails the
            // string cast and throws InvalidCastException, which is not wrapped. Because result is
            // a local, a failure on any row discards everything read so far.
            for (int i = 0; i < DTable.Rows.Count; i++)
            {
                Match matched = Regex.Match((string)DTable.Rows[i][0],
                                                              myRegularExpression);
                if (!matched.Success)
                    throw new Exception("MKlfqb=> names of the variables must be "
                                  + "one-word strings containing"
                                  + " letters, digits, the underscore characters.");
                // Names are lowercased here and again inside AddFieldIfNew, so later lookups are
                // case-insensitive.
                myName = matched.Groups[1].ToString().ToLower();

                matched = Regex.Match((string)DTable.Rows[i][1], myRegularExpression);
                if (!matched.Success)
                    throw new Exception("MKlfqb=> variables' types must be "
                                  + "one-word strings containing"
                                  + " letters, digits, the underscore characters.");
                myType = matched.Groups[1].ToString().ToLower();

                // Type words are matched as aliases after lowercasing. textattrib or textattribute
                // gives a text attribute; intattrib, intattribute, integerattrib or
                // integerattribute an integer attribute; dateattrib or dateattribute a date
                // attribute; key, fig, figure, keyfig or keyfigure a key figure. The optional \s
                // can only match non-space whitespace, because the one-word check already rejected
                // spaces. The strings that ToDataSet writes, such as TextAttribute, lower to
                // textattribute and match.
                if (Regex.IsMatch(myType, @"^text\s?attrib(ute)?$"))
                {
                    try { result.AddFieldIfNew(myName, FieldType.TextAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("MKlfqb=> text attribute: " + myName
                                        + " - " + exc.Message
                                        + " was not created in the instance of"
                                        + " MetaData class.");
                    }
                }

                else if (Regex.IsMatch(myType, @"^int(eger)?\s?attrib(ute)?$"))
                {
                    try { result.AddFieldIfNew(myName, FieldType.IntegerAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("MKlfqb=> integer attribute: " + myName
                                        + " - " + exc.Message
                                        + " was not created in the instance of"
                                        + " MetaData class.");
                    }
                }

                else if (Regex.IsMatch(myType, @"^date\s?attrib(ute)?$"))
                {
                    try { result.AddFieldIfNew(myName, FieldType.DateAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("MKlfqb=> date attribute: " + myName
                                        + " - " + exc.Message
                                        + " was not created in the instance of"
                                        + " MetaData class.");
                    }
                }

                else if (Regex.IsMatch(myType, @"^(key\s?)?(fig(ure)?)?$"))
                {
                    try { result.AddFieldIfNew(myName, FieldType.KeyFigure); }
                    catch (Exception exc)
                    {
                        throw new Exception("MKlfqb=> key figure: " + myName
                                        + " - " + exc.Message
                                        + " was not created in the instance of"
                                        + " MetaData class.");
                    }
                }

                else
                {
                    // Any other type word stops the whole read. This includes plain text, which
                    // TryParseTypeName would accept.
                    throw new Exception("MKlfqb=> the var type: " + myType +
                                        " is is not correctly defined.");
                }
            }

            return result;
        }

        /// <summary>
        /// построить MetaData read from XML file. This function reads 
        /// not only the schema of new MetaData but also its data.
        /// </summary>
        public static MetaData ImportFromXMLfile(string Filename, string FileDir = "")
        {
            // FileDir and Filename are joined with no separator, so a non-empty FileDir must end
            // with one. The schema is read from name.schema.xml and the data from name.xml, the
            // pair WriteXmlFiles produces; if that method added a timestamp, Filename must include
            // it. Every failure, including those in the hierarchy steps below, surfaces as one
            // exception whose message starts with the same building-DSet text.
            try
            {
                DataSet DSet = new DataSet();
                string fullName = FileDir + Filename;
                try
                {
                    // A DTD in either file makes the reader throw, and a null XmlResolver means no
                    // external resources are fetched.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    // The schema is read first so that ReadXml loads rows into the declared tables
                    // and column types. ReadFieldsFromDataTable later insists that both columns of
                    // the first table are strings.
                    using (XmlReader schemaReader = XmlReader.Create(fullName + ".schema.xml", settings))
                        DSet.ReadXmlSchema(schemaReader);
                    using (XmlReader dataReader = XmlReader.Create(fullName + ".xml", settings))
                        DSet.ReadXml(dataReader);
                }
                catch (Exception exc)
                {
                    throw new Exception("yCRtQj9Z6w=> exc in building up DSet.\n"
                                                      + exc.Message + "\nEnd of message.");
                }

                // Table 0 is the field table, and its rows go through the same alias matching as
                // any DataTable.
                MetaData res = ReadFieldsFromDataTable(DSet.Tables[0]);
                // "hierarchy" is added after the fields are read, so the hierarchy tables below
                // can be converted with it as a text column.
                res.AddFieldIfNew("hierarchy", FieldType.TextAttribute);

                // Tables after the first are read in pairs, as ToDataSet writes them: Tables[i]
                // holds a hierarchy's values and Tables[i + 1] its ordered field names in the
                // column hierarchy. With tables [fields, Hierarchy0, HierarchyFields0, Hierarchy1,
                // HierarchyFields1], i takes the values 1 and then 3.
                for (int i = 1; i < DSet.Tables.Count; i += 2)
                {
                    MatrixTable myMatTable, myHVectTable;
                    TextVector myHFields;

                    // Both tables are converted against res, which by now knows every field,
                    // including hierarchy. The values table can list its columns in a different
                    // order; the MatrixTable overload of AddNewHierarchy rebuilds the matrix by
                    // selecting columns along myHFields.
                    myMatTable = DSet.Tables[i].FQ_ConvertToMatrixTable(res,
                                                                   "Mixed", 0, 0);
                    myHVectTable = DSet.Tables[i + 1].FQ_ConvertToMatrixTable(res,
                                                                      "Mixed", 0, 0);
                    myHFields = myHVectTable.GetColumnTextAttribute("hierarchy");
                    res.AddNewHierarchy(myHFields, myMatTable);

                } //for int i

                // The returned instance also holds the text field hierarchy, even when no
                // hierarchy tables follow the field table.
                return res;

            }//try
            catch (Exception exc)
            { throw new Exception("yCRtQj9Z6w=> exc in building up DSet.\n" + exc.Message); }
        }

        #endregion

        // --- об операциях -------------------------------------------------------
        #region --- (non-static) методы ------------------------------------------

        internal bool TryInitialize(TextVector OrderedFieldNames,
               TextVector FieldTypes, TextVector[] HFields, TextMatrix[] HMatrices,
                                                                        out string msg)
        {
            // Non-throwing twin of Initialize. The same checks run, and on failure msg carries the
            // reason. Nothing is assigned before both checks pass, so a failed call leaves the
            // instance as it was. Names and type words are trimmed, types are normalized so that
            // text becomes textattribute, and cells are trimmed before anything is stored.
            FieldType[] types;
            if (!ValidateAndNormalize(ref OrderedFieldNames, ref FieldTypes,
                                                ref HFields, out msg, out types))
            {
                return false;
            }
            if (!NormalizeMatrices(ref HMatrices, out msg))
            {
                return false;
            }
            // Types come from the enum array parsed by ValidateAndNormalize, not from the
            // FieldTypes strings. Clone gives this instance its own array of enum values.
            this.FieldNames = new TextVector(OrderedFieldNames);
            this.FieldTypes = (FieldType[])types.Clone();
            this.HierarchyFieldsI = (from o in HFields
                                     select new TextVector(o)).ToArray<TextVector>();
            this.HMatricesI = (from o in HMatrices
                               select new TextMatrix(o)).ToArray<TextMatrix>();
            return true;
        }
        /// <summary>
        /// Performs the same checks and storing as TryInitialize, but a failed check throws with
        /// the message from ValidateAndNormalize or NormalizeMatrices. No field is assigned until
        /// both checks pass, so after a throw the instance keeps its previous fields and
        /// hierarchies.
        /// </summary>
        internal void Initialize(TextVector OrderedFieldNames, TextVector FieldTypes, TextVector[] HFields,
               TextMatrix[] HMatrices)
        {
            string msg;
            FieldType[] types;
            if (!ValidateAndNormalize(ref OrderedFieldNames, ref FieldTypes,
                                                ref HFields, out msg, out types))
            {
                throw new Exception("HNWAmh=> " + msg + " Meta-data was not initialized.");
            }
            if (!NormalizeMatrices(ref HMatrices, out msg))
            {
                throw new Exception("HNWAmh=> " + msg + " Meta-data was not initialized.");
            }
            this.FieldNames = new TextVector(OrderedFieldNames);
            this.FieldTypes = (FieldType[])types.Clone();
            this.HierarchyFieldsI = new TextVector[HFields.Length];
            for (int i = 0; i < HFields.Length; i++)
            {
                this.HierarchyFieldsI[i] = new TextVector(HFields[i]);
            }
            this.HMatricesI = new TextMatrix[HMatrices.Length];
            for (int j = 0; j < HMatrices.Length; j++)
            {
                this.HMatricesI[j] = new TextMatrix(HMatrices[j]);
            }
        }

        /// <summary>
        /// Replaces all fields and hierarchies with a fixed sample: nine text fields and three
        /// hierarchies whose matrices have eight rows each. The arrays are assigned directly, not
        /// through AddNewField or AddNewHierarchy, so none of their checks apply to this data. The
        /// three constructor fields are replaced, and keyfigure is not among the new names.
        /// </summary>
        internal void LoadDefaultData()
        {
            this.FieldNames = new TextVector(new string[]
            {
                "date", "owner",
                "keyfigure_name_1", "keyfigure_name_2",
                "hattribute_name_1", "hattribute_name_2", "hattribute_name_3",
                "iattribute_name_1", "iattribute_name_2"
            });
            this.FieldTypes = new FieldType[]
            {
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute,
                FieldType.TextAttribute
            };
            // Each hierarchy lists its fields top level first. The matrix at the same position in
            // HMatricesI has one column per listed field.
            this.HierarchyFieldsI = new TextVector[3]
            {
                new TextVector("keyfigure_name_1", "keyfigure_name_2"),
                new TextVector("hattribute_name_1", "hattribute_name_2", "hattribute_name_3"),
                new TextVector("iattribute_name_1", "iattribute_name_2")
            };
            // Some cells below hold ALL, the same string that string_to_find defaults to in the
            // filter and intersection methods.
            string[,] keyFigureCells = new string[8, 2];
            keyFigureCells[0, 0] = "12/11/2016";
            keyFigureCells[0, 1] = "John";
            keyFigureCells[1, 0] = "12/12/2016";
            keyFigureCells[1, 1] = "Jane";
            keyFigureCells[2, 0] = "12/13/2016";
            keyFigureCells[2, 1] = "Jane";
            keyFigureCells[3, 0] = "12/14/2016";
            keyFigureCells[3, 1] = "Jane";
            keyFigureCells[4, 0] = "12/15/2016";
            keyFigureCells[4, 1] = "Jane";
            keyFigureCells[5, 0] = "12/16/2016";
            keyFigureCells[5, 1] = "Jane";
            keyFigureCells[6, 0] = "12/17/2016";
            keyFigureCells[6, 1] = "Kate";
            keyFigureCells[7, 0] = "Total";
            keyFigureCells[7, 1] = "ALL";
            TextMatrix keyFigureMatrix = new TextMatrix(keyFigureCells);
            string[,] hAttributeCells = new string[8, 3];
            hAttributeCells[0, 0] = "Stock1";
            hAttributeCells[0, 1] = "stock";
            hAttributeCells[0, 2] = "t88";
            hAttributeCells[1, 0] = "Stock2";
            hAttributeCells[1, 1] = "stock";
            hAttributeCells[1, 2] = "t88";
            hAttributeCells[2, 0] = "Stock3";
            hAttributeCells[2, 1] = "stock";
            hAttributeCells[2, 2] = "t88";
            hAttributeCells[3, 0] = "Commodity1";
            hAttributeCells[3, 1] = "indx";
            hAttributeCells[3, 2] = "t92";
            hAttributeCells[4, 0] = "Commodity1";
            hAttributeCells[4, 1] = "indx";
            hAttributeCells[4, 2] = "t92";
            hAttributeCells[5, 0] = "Commodity1";
            hAttributeCells[5, 1] = "indx";
            hAttributeCells[5, 2] = "t963";
            hAttributeCells[6, 0] = "ALL";
            hAttributeCells[6, 1] = "ALL";
            hAttributeCells[6, 2] = "ALL";
            hAttributeCells[7, 0] = "ALL";
            hAttributeCells[7, 1] = "ALL";
            hAttributeCells[7, 2] = "ALL";
            TextMatrix hAttributeMatrix = new TextMatrix(hAttributeCells);
            string[,] iAttributeCells = new string[8, 2];
            iAttributeCells[0, 0] = "Region1";
            iAttributeCells[0, 1] = "East";
            iAttributeCells[1, 0] = "Region2";
            iAttributeCells[1, 1] = "East";
            iAttributeCells[2, 0] = "Region3";
            iAttributeCells[2, 1] = "East";
            iAttributeCells[3, 0] = "Region4";
            iAttributeCells[3, 1] = "West";
            iAttributeCells[4, 0] = "Region5";
            iAttributeCells[4, 1] = "West";
            iAttributeCells[5, 0] = "Region6";
            iAttributeCells[5, 1] = "West";
            iAttributeCells[6, 0] = "Region7";
            iAttributeCells[6, 1] = "Baltic";
            iAttributeCells[7, 0] = "ALL";
            iAttributeCells[7, 1] = "ALL";
            TextMatrix iAttributeMatrix = new TextMatrix(iAttributeCells);
            // The order here must match HierarchyFieldsI: entry 0 pairs with the two-field list,
            // entry 1 with the three-field list and entry 2 with the last list.
            this.HMatricesI = new TextMatrix[]
            {
                keyFigureMatrix,
                hAttributeMatrix,
                iAttributeMatrix
            };
        }
        /// <summary>
        /// Reads only FieldNames; hierarchies play no part. Because the constructor adds three
        /// fields, an instance is empty only after FieldNames has been replaced by a null or
        /// zero-length vector.
        /// </summary>
        public bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.FieldNames == null || this.FieldNames.nLength == 0)
                    return true;
                return false;
            }
        }
        #region --- теги, внутренняя структура

        /// <summary>
        /// возвращает общее количество полей таблицы.
        /// </summary>
        public int FieldCount
        {
            // Zero for an empty instance; otherwise the length of FieldNames, which FieldTypes
            // matches.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this == null || this.IsEmpty == true)
                    return 0;
                return this.FieldNames.nLength;
            }
        }

        /// <summary>
        /// возвращает количество иерархий полей
        /// </summary>
        public int HierarchyCount
        {
            // Counts HMatricesI. A null array and a zero-length array both give 0, which
            // AddNewHierarchy uses to skip the checks against existing hierarchies.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.HMatricesI == null ||
                     this.HMatricesI.Length == 0)
                    return 0;
                else return this.HMatricesI.Length;
            }
        }

        /// <summary>
        /// возвращает массив векторов, где каждый элемент - вектор полей
        /// одной иерархии
        /// </summary>
        public TextVector[] HierarchyFields
        {
            // Returns the stored array itself, so writing into its elements changes this instance.
            // GetHierarchyFields returns a newly built vector instead.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.HierarchyFieldsI;
            }
        }

        public TextMatrix[] HierarchyMatrices
        {
            // Returns the stored array, like HierarchyFields. CopyHierarchyMatrix and
            // GetHierarchyMatrix build a new TextMatrix instead.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.HMatricesI;
            }
        }

        public TextVector TextAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Collects the names whose parallel FieldTypes entry is TextAttribute, keeping
                // FieldNames order. When there are none, a new empty TextVector comes back rather
                // than null. The three getters below follow the same pattern for their own types.
                List<string> lsres = new List<string>();
                for (int i = 0; i < this.FieldNames.nLength; i++)
                {
                    if (this.FieldTypes[i] == FieldType.TextAttribute)
                    {
                        lsres.Add(this.FieldNames[i]);
                    }
                }
                if (lsres.Count > 0)
                {
                    return new TextVector(lsres.ToArray());
                }
                return new TextVector();
            }
        }

        public TextVector DateAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Example: fields [date, owner, d1] with d1 a DateAttribute give [d1]. The
                // constructor's date field is a TextAttribute and is not included.
                List<string> lsres = new List<string>();
                for (int i = 0; i < this.FieldNames.nLength; i++)
                {
                    if (this.FieldTypes[i] == FieldType.DateAttribute)
                    {
                        lsres.Add(this.FieldNames[i]);
                    }
                }
                if (lsres.Count > 0)
                {
                    return new TextVector(lsres.ToArray());
                }
                return new TextVector();
            }
        }

        public TextVector IntegerAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Includes only fields typed IntegerAttribute. Key figures are listed separately
                // by KeyFigures, although BuildHierarchyTable treats every non-text field as
                // numeric.
                List<string> lsres = new List<string>();
                for (int i = 0; i < this.FieldNames.nLength; i++)
                {
                    if (this.FieldTypes[i] == FieldType.IntegerAttribute)
                    {
                        lsres.Add(this.FieldNames[i]);
                    }
                }
                if (lsres.Count > 0)
                {
                    return new TextVector(lsres.ToArray());
                }
                return new TextVector();
            }
        }

        public TextVector KeyFigures
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The constructor's keyfigure field is typed TextAttribute, so it does not appear
                // here, and a new instance gives an empty vector.
                List<string> lsres = new List<string>();
                for (int i = 0; i < this.FieldNames.nLength; i++)
                {
                    if (this.FieldTypes[i] == FieldType.KeyFigure)
                    {
                        lsres.Add(this.FieldNames[i]);
                    }
                }
                if (lsres.Count > 0)
                {
                    return new TextVector(lsres.ToArray());
                }
                return new TextVector();
            }
        }

        public TextVector AllFields
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.FieldNames.IsEmpty == true)
                    return new TextVector();
                return new TextVector(this.FieldNames);
            }
        }

        #endregion
        #region --- добавить новое поле или иерархию полей

        /// <summary>
        /// Accepts only the four full type words, compared after lowercasing, so TextAttribute and
        /// textattribute both give TextAttribute. Short forms that AddNewFields accepts, such as
        /// intattrib or key, and the text alias of TryParseTypeName give Undefined here rather than
        /// throwing. Only null or empty input throws.
        /// </summary>
        internal static FieldType ParseFieldType(string strTypeName)
        {
            if (strTypeName == null ||
                 strTypeName == "")
                throw new Exception("SwevQV=> null or empty variable not allowed");

            Dictionary<string, FieldType> dict = new Dictionary<string, FieldType>();
            dict.Add("textattribute", FieldType.TextAttribute);
            dict.Add("integerattribute", FieldType.IntegerAttribute);
            dict.Add("dateattribute", FieldType.DateAttribute);
            dict.Add("keyfigure", FieldType.KeyFigure);

            try
            {
                string strlower = strTypeName.ToLower();
                if (dict.ContainsKey(strlower))
                {
                    return dict[strlower];
                }
                return FieldType.Undefined;
            }//try
            catch (Exception exc)
            {
                throw new Exception("SwevQV=> " + exc.Message);
            }//catch
        }

        /// <summary>
        /// добавляет новый описатель в MetaData.  
        /// FieldName - имя нового добавляемого поля,
        /// как правило, атрибута или ключевого показателя.
        /// FType - тип добавляемого поля: TextAttribute, IntegerAttribute,
        /// DateAttribute или KeyFigure
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewField(string FieldName, FieldType FType)
        {
            // A null or empty name throws first, because the later checks call methods on the
            // string. Nothing is changed until every check passes, so a throw leaves FieldNames
            // and FieldTypes as they were.
            if (FieldName == null || FieldName == "")
            {
                throw new Exception("WjDcwG=> variable {field} should not be empty" +
                                                 " or null.");
            }//if

            // The duplicate test runs before the name test, so a repeated name is reported as a
            // duplicate even when it is also malformed. Names are stored lowercase, so the name
            // is lowercased for this test too.
            if (this.FieldNames != null && TextVector.IfValueFoundInSet(FieldName.ToLower(),
                                              this.FieldNames, "WjDcwG") == true)
            {
                throw new Exception("WjDcwG=> variable {field}: " + FieldName
                                     + " already exists. It will not be added.");
            }//if
            // The pattern forbids only the space character, so names such as a.b or a-b are
            // stored.
            if (CheckIfProperFieldName(FieldName) == false)
            {
                throw new Exception("pTtYTt=> variable " + FieldName +
                          " has characters, which can not be used for "
                                          + "names of variables.");
            }
            // Undefined, or any value outside the four named members, is refused here.
            if (FType != FieldType.TextAttribute && FType != FieldType.IntegerAttribute
              && FType != FieldType.DateAttribute && FType != FieldType.KeyFigure)
            {
                throw new Exception("vNAubU=> FType is not correctly defined.");
            }//if

            // The stored name is lowercased: adding Region stores region, and a later AddNewField
            // with REGION is reported as a duplicate.
            string strNewPropName = FieldName.ToLower();
            // The first field creates both parallel arrays. Each later field rebuilds them one
            // element longer, so index i still pairs a name with its type.
            if (this.FieldNames == null || this.FieldNames.IsEmpty)
            {
                this.FieldNames = new TextVector(strNewPropName);
                this.FieldTypes = new FieldType[] { FType };
            }
            else
            {
                this.FieldNames = TextVector.Append(this.FieldNames,
                                                      new TextVector(strNewPropName));
                List<FieldType> lsAttribType = new List<FieldType>(
                                                        this.FieldTypes.ToArray());
                lsAttribType.Add(FType);
                this.FieldTypes = lsAttribType.ToArray();
            }//else
        } //AddNewField
        public static void AddNewField(MetaData md, string FieldName, FieldType FType)
        {
            md.AddNewField(FieldName, FType);
        }

        /// <summary>
        /// это формальный метод для добавления нескольких полей,
        /// но в обычном смысле - лучше не пользоваться
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewFields(string[] FieldNames, string[] FieldTypes)
        {
            // Both arrays must be non-empty and of equal length. Fields are added one at a time
            // through AddNewField, so when element j fails, the fields before j stay added and the
            // rest are not tried.
            if (FieldNames == null || FieldNames.Count() == 0)
            {
                throw new Exception("UQQgGd=> variable {FieldNames} should not be empty"
                                                                + " or null.");
            }//if
            if (FieldTypes == null || FieldTypes.Count() == 0)
            {
                throw new Exception("UQQgGd=> variable {AttributeTypes}"
                                              + " should not be empty or null.");
            }//if
            if (FieldNames.Count() != FieldTypes.Count())
            {
                throw new Exception("UQQgGd=> FieldNames and AttributeTypes"
                                              + " should have equal dimensions.");
            }//if

            string strPropName, typestr;
            // Same one-word pattern as ReadFieldsFromDataTable: any run of characters without a
            // space.
            string myRegularExpression = @"^([^ ]+)$";

            for (int j = 0; j < FieldNames.Count(); j++)
            {
                // Names and type words are lowercased before matching. A null element makes
                // ToLower throw a NullReferenceException, which is not wrapped.
                strPropName = FieldNames[j].ToLower();
                typestr = FieldTypes[j].ToLower();

                Match matched = Regex.Match(strPropName, myRegularExpression);
                if (!matched.Success)
                    throw new Exception("UQQgGd=> names of the variables must be "
                                       + "one-word strings containing"
                                       + " letters, digits, the underscore characters."
                                       + " The string: " + strPropName + " is not"
                                                           + " in right format.");
                matched = Regex.Match(typestr, myRegularExpression);
                if (!matched.Success)
                    throw new Exception("UQQgGd=> variables' types must be "
                                               + "one-word strings containing"
                                               + " letters, digits, the underscore characters."
                                               + " The string: " + typestr + " is not "
                                                           + " in right format.");
                // Uses the same aliases as ReadFieldsFromDataTable. Example: names [qty, region]
                // with types [intattrib, textattribute] add qty as IntegerAttribute and region as
                // TextAttribute. A type of plain text reaches the final else and throws.
                if (Regex.IsMatch(typestr, @"^text\s?attrib(ute)?$"))
                {
                    try { this.AddNewField(strPropName, FieldType.TextAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("ncVBVJ=> text attribute " + strPropName
                          + " - " + exc.Message
                             + " was not created in the instance of MetaData class.");
                    }
                } //if (text)

                else if (Regex.IsMatch(typestr, @"^int(eger)?\s?attrib(ute)?$"))
                {
                    try { this.AddNewField(strPropName, FieldType.IntegerAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("ncVBVJ=> int attribute " + strPropName
                                  + " - " + exc.Message
                                          + " was not created in the instance of"
                                                  + " MetaData class.");
                    }
                }//if (int)

                else if (Regex.IsMatch(typestr, @"^date\s?attrib(ute)?$"))
                {
                    try { this.AddNewField(strPropName, FieldType.DateAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception("ncVBVJ=> date attribute " + strPropName
                          + " - " + exc.Message
                             + " was not created in the instance of MetaData class.");
                    }
                }//if (date)

                else if (Regex.IsMatch(typestr, @"^(key\s?)?(fig(ure)?)?$"))
                {
                    // As in every branch here, a name that already exists makes AddNewField throw.
                    // AddFieldsIfNew is the variant that skips names already present with the same
                    // type.
                    try { this.AddNewField(strPropName, FieldType.KeyFigure); }
                    catch (Exception exc)
                    {
                        throw new Exception("ncVBVJ=> key figure: " + strPropName
                          + " - " + exc.Message
                             + " was not created in the instance of MetaData class.");
                    }
                }//if (keyfigure)

                else
                {
                    throw new Exception("ncVBVJ=> the var type: " + typestr
                                     + " is is not correctly defined.");
                }//else
            }//for j
        }//AddNewFields

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewFields(TextVector FieldNames, TextVector FieldTypes)
        {
            // Checks for emptiness and equal length, then passes the elements as arrays to the
            // string[] overload. Fields added before a failing element stay added.
            if (FieldNames == null || FieldNames.nLength == 0)
            {
                throw new Exception("AqtGWd=> variable FieldNames should not be empty."
                                     + " This 'attribute' will not be added.");
            }//if
            if (FieldTypes == null || FieldTypes.nLength == 0)
            {
                throw new Exception("AqtGWd=> variable FieldTypes should not be empty."
                                       + " This 'attribute' will not be added.");
            }//if
            if (FieldNames.nLength != FieldTypes.nLength)
            {
                throw new Exception("AqtGWd=> FieldNames and FieldTypes should have"
                           + " equal number of elements. Nothing was added.");
            }//if

            try
            {
                this.AddNewFields(FieldNames.toArray, FieldTypes.toArray);
            }//try
            catch (Exception exc)
            {
                throw new Exception("AqtGWd=> new fields can not be added to MetaData:\n"
                                           + exc.Message);
            }//catch
        }//AddNewFields

        /// <summary>
        /// добавляет новый атрибут ТОЛЬКО если этого атрибута
        /// нет в Header`е. Если атрибут есть, но не того типа - 
        /// выдается сообщение об ошибке.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldIfNew(string FieldName, FieldType FType)
        {
            // Idempotent per name. A field already present with the same type leaves the instance
            // unchanged, the same name with another type throws, and a new name goes to
            // AddNewField. Example: with owner stored as TextAttribute, adding Owner as
            // TextAttribute does nothing, while adding owner as KeyFigure throws.
            if (FieldName == null || FieldName == "")
            {
                throw new Exception("iTKpke=> variable {AttribName} should " +
                                             "not be empty or null.");
            }//if
            if (FType == FieldType.Undefined)
            {
                throw new Exception(
                                "CGqlwW=> variable {atype} should not be" +
                                                       " 'undefined'.");
            }//if

            try
            {
                string strNewAttribName = FieldName.ToLower();

                // The lookup uses the lowercased name, matching how AddNewField stores names.
                if (this.IfFieldExists(strNewAttribName) == true)
                {
                    if (this.GetFieldType(strNewAttribName) != FType)
                    {
                        throw new Exception("IQSDEv=> attribute " +
                            strNewAttribName + " exists but it has another type.");
                    }
                }else
                {
                    this.AddNewField(strNewAttribName, FType);
                }
            }//try
            catch (Exception exc)
            {
                // Messages from inner calls are nested, so one failure can carry several prefixes,
                // for example AddNewField inside this method inside AddFieldsIfNew.
                throw new Exception(
                                "CGqlwW=> AddFieldIfNew: " + exc.Message +
                                "\nThe field will not be added.");
            }//catch
        }//AddFieldIfNew


        /// <summary>
        /// добавляет множество новых атрибутов ТОЛЬКО если этих
        /// атрибутов нет в Header`е. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldsIfNew(string[] FieldNames, string[] FieldTypes)
        {
            // Uses the same argument checks and alias matching as AddNewFields, but each field
            // goes through AddFieldIfNew, so names already present with the matching type are
            // skipped. A failure at element j still leaves the earlier fields added.
            if (FieldNames == null || FieldNames.Count() == 0)
            {
                throw new Exception(
                              "UQQgGd=> variable {FieldNames} should not be empty"
                              + " or null.");
            }//if
            if (FieldTypes == null || FieldTypes.Count() == 0)
            {
                throw new Exception(
                              "UQQgGd=> variable {AttributeTypes}"
                              + " should not be empty or null.");
            }//if
            if (FieldNames.Count() != FieldTypes.Count())
            {
                throw new Exception(
                              "UQQgGd=> FieldNames and AttributeTypes"
                              + " should have equal dimensions.");
            }//if

            string strAttrName, strAttrType;
            string myRegularExpression = @"^([^ ]+)$";

            for (int j = 0; j < FieldNames.Count(); j++)
            {
                strAttrName = FieldNames[j].ToLower();
                strAttrType = FieldTypes[j].ToLower();

                Match matched = Regex.Match(strAttrName, myRegularExpression);
                if (!matched.Success)
                    throw new Exception(
                                  "UQQgGd=> names of the variables must be "
                                  + "one-word strings containing"
                                  + " letters, digits, the underscore characters."
                                  + " The string: " + strAttrName + " is not"
                                                      + " in right format.");
                matched = Regex.Match(strAttrType, myRegularExpression);
                if (!matched.Success)
                    throw new Exception(
                                  "UQQgGd=> variables' types must be "
                                  + "one-word strings containing"
                                  + " letters, digits, the underscore characters."
                                  + " The string: " + strAttrType + " is not "
                                                      + " in right format.");
                // Example: on a new instance, [owner, qty] with [textattrib, key] skips owner,
                // which already exists as TextAttribute, and adds qty as KeyFigure.
                if (Regex.IsMatch(strAttrType, @"^text\s?attrib(ute)?$"))
                {
                    try { this.AddFieldIfNew(strAttrName, FieldType.TextAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception(
                              "CGqlwW=> text attribute - "
                              + exc.Message + ".");
                    }
                } //if (text)

                else if (Regex.IsMatch(strAttrType, @"^int(eger)?\s?attrib(ute)?$"))
                {
                    try { this.AddFieldIfNew(strAttrName, FieldType.IntegerAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception(
                              "CGqlwW=> int attribute - "
                              + exc.Message + ".");
                    }
                }//if (int)

                else if (Regex.IsMatch(strAttrType, @"^date\s?attrib(ute)?$"))
                {
                    try { this.AddFieldIfNew(strAttrName, FieldType.DateAttribute); }
                    catch (Exception exc)
                    {
                        throw new Exception(
                              "CGqlwW=> date attribute - "
                              + exc.Message + ".");
                    }
                }//if (date)

                else if (Regex.IsMatch(strAttrType, @"^(key\s?)?(fig(ure)?)?$"))
                {
                    try { this.AddFieldIfNew(strAttrName, FieldType.KeyFigure); }
                    catch (Exception exc)
                    {
                        throw new Exception(
                              "CGqlwW=> key figure - "
                              + exc.Message + ".");
                    }
                }//if (keyfigure)

                else
                {
                    throw new Exception(
                                  "CGqlwW=> the var type: " + strAttrType
                                  + " is is not correctly defined.");
                }//else
            }//for j
        }//AddFieldsIfNew

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldsIfNew(TextVector FieldNames, TextVector FieldTypes)
        {
            // Checks for emptiness and equal length, then forwards the elements as arrays to the
            // string[] overload, with the same partial effect on failure.
            if (FieldNames == null || FieldNames.nLength == 0)
            {
                throw new Exception("NCVdgf=> FieldNames should not be empty."
                                       + " This function has no effect.");
            }//if
            if (FieldTypes == null || FieldTypes.nLength == 0)
            {
                throw new Exception("NCVdgf=> FieldTypes should not be empty."
                                   + " This function has no effect.");
            }//if
            if (FieldNames.nLength != FieldTypes.nLength)
            {
                throw new Exception("NCVdgf=> FieldNames and FieldTypes should"
                               + " have equal number of elements."
                               + " This function has no effect.");
            }//if

            try
            {
                this.AddFieldsIfNew(FieldNames.toArray, FieldTypes.toArray);
            }//try
            catch (Exception exc)
            {
                throw new Exception("NCVdgf=> New fields cannot be added to MetaData:\n"
                                           + exc.Message);
            }//catch
        }//AddFieldsIfNew

        /// <summary>
        /// добавляет новую иерархию полей
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewHierarchy(TextVector HFields, TextMatrix HMatrix)
        {
            // Validation order: both arguments present, at least two fields, one matrix column per
            // field, unique names after lowercasing, and every field already in FieldNames. Field
            // types are not checked here; ValidateAndNormalize, by contrast, allows only text
            // attributes in hierarchies. BuildHierarchyTable later converts columns of non-text
            // fields to integers. Nothing is stored until all checks pass.
            try
            {
                if (HFields == null || HFields.IsEmpty == true)
                {
                    throw new Exception("QWadfc=> variable HFields should "
                             + "not have zero length or be empty. Nothing was added.");
                }//if
                if (HMatrix == null || HMatrix.IsEmpty == true)
                {
                    throw new Exception("QWadfc=> variable HMatrix should not have"
                        + " zero length or be empty. Nothing was added.");
                }//if
                if (HFields.nLength < 2)
                {
                    throw new Exception("QWadfc=> variable HFields should "
                                                   + "contain at least two elements. "
                                                   + " Nothing was added.");
                }//if
                if (HFields.nLength != HMatrix.nCols)
                {
                    throw new Exception("QWadfc=> the number of HMatrix columns should be"
                          + " equal to the number of hierarchy variables. Nothing was added.");
                }//if

                // The checks below compare the lowercased names, the form in which fields are
                // stored, and the lowercased vector is the one that gets stored.
                TextVector lowerHFields = TextVector.ToLowerLetters(HFields);

                if (TextVector.IsUnique(lowerHFields) != true)
                {
                    throw new Exception("HkeyFields should have only unique stirngs."
                                     + " Nothing was added.");
                }//if

                {
                    bool allFound;
                    // allFound is false when any hierarchy field is missing from FieldNames. For
                    // example, [region, store] on an instance without a store field throws here.
                    TextVector.FindElementsInSet(lowerHFields,
                                                this.FieldNames, out allFound);
                    if (allFound != true)
                    {
                        throw new Exception("HkeyFields should have elements,"
                             + " which already belong to FieldNames of "
                                  + " MetaData; some elements were not found in"
                                          + " FieldNames.");
                    }//if
                }

                NumVector hierarchyInd;
                NumVector levelInd;
                string findMsg;

                // When hierarchies exist, each field except the last must be new to all of them,
                // at any level. The last field may already exist only where it is itself a last
                // field, which lets hierarchies share a leaf. Example: with [region, store]
                // stored, [chain, store] is accepted; [store, shelf] fails in the loop, and
                // [chain, region] fails in HasChildLevel because region has store below it.
                if (this.HierarchyCount > 0)
                {
                    for (int i = 0; i < lowerHFields.nLength - 1; i++)
                    {
                        if (FindInHierarchies(lowerHFields[i],
                               this.HierarchyFieldsI, out hierarchyInd, out levelInd,
                                  out findMsg) == true)
                        {
                            throw new Exception("QWadfc=> HFields' strings must not be"
                                                   + " already present in other hierarchies.");
                        }//if
                    }

                    int existingHierarchyInd;
                    int existingLevelInd;
                    if (HasChildLevel(lowerHFields[lowerHFields.nLength - 1],
                        this.HierarchyFieldsI, out existingHierarchyInd, out existingLevelInd) == true)
                    {
                        throw new Exception(
                            "QWadfc=> the last field already belongs to a certain"
                            + " hierarchy and it is not the last element of that"
                            + " hierarchy. New hierarchy can not be added.");
                    }
                }

                string Msg;

                // Cells are checked before consistency, because IsConsistentHierarchy uses cells
                // as dictionary keys and a null key would throw there. Unlike NormalizeMatrices,
                // nothing is trimmed here, so a cell with surrounding spaces fails.
                if (CheckCellsValid(HMatrix, out Msg) == false)
                {
                    {
                        throw new Exception(
                            "QWadfc=> HMatrix contains one or several cells " +
                                  "which contain incorrect words:\n" + Msg +
                                  "\nMatrix will not be added.");
                    }
                }
                // Each value in a column must map to one value in the column to its left. A
                // single-column matrix counts as inconsistent, but the two-field minimum above
                // already rules that case out.
                if (IsConsistentHierarchy(HMatrix) == false)
                {
                    {
                        throw new Exception(
                            "QWadfc=> HMatrix must not have any repeated rows" +
                                       " in other hierarchies.");
                    }
                }

                // HierarchyFieldsI and HMatricesI grow together, so entry k of each still
                // describes the same hierarchy.
                if (this.HierarchyCount == 0)
                {
                    this.HierarchyFieldsI = new TextVector[] { new TextVector(lowerHFields) };
                    this.HMatricesI = new TextMatrix[] { new TextMatrix(HMatrix) };
                }
                else
                {
                    List<TextVector> lstv = new List<TextVector>(
                        this.HierarchyFieldsI.ToArray());
                    lstv.Add(lowerHFields);
                    this.HierarchyFieldsI = lstv.ToArray();

                    List<TextMatrix> lstm = new List<TextMatrix>(
                        this.HMatricesI.ToArray());
                    lstm.Add(HMatrix);
                    this.HMatricesI = lstm.ToArray();
                }
            }//try
            catch (Exception exc)
            {
                throw new Exception("QWadfc=> AddNewHierarchy: " + exc.Message);
            }//catch
        }
        public static void AddNewHierarchy(MetaData md, TextVector HFields,
                                                    TextMatrix HMatrix)
        {
            md.AddNewHierarchy(HFields, HMatrix);
        }

        /// <summary>
        /// Accepts the values as a MatrixTable. ReorderHierarchyMatrix builds a TextMatrix from the
        /// table's text and numeric values, selecting columns by OrderedHierarchyFields, and the
        /// result then passes through every check of the TextMatrix overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewHierarchy(TextVector OrderedHierarchyFields,
                                               MatrixTable HierarchyTable)
        {
            try
            {
                if (OrderedHierarchyFields == null ||
                     OrderedHierarchyFields.IsEmpty == true)
                {
                    throw new Exception("QWadfc=> variable OrderedHierarchyFields"
                                           + " sholud not be null or empty.");
                }//if
                if (HierarchyTable == null ||
                     HierarchyTable.IsEmpty == true)
                {
                    throw new Exception("QWadfc=> variable HierarchyTable"
                                           + " sholud not be null or empty.");
                }//if

                TextMatrix myHMatrix = MetaData.ReorderHierarchyMatrix(HierarchyTable,
                                                    OrderedHierarchyFields);

                this.AddNewHierarchy(OrderedHierarchyFields, myHMatrix);
            }//try
            catch (Exception exc)
            {
                throw new Exception("QWadfc=> AddNewHierarchy: " + exc.Message);
            }//catch
        }
        /// <summary>
        /// Unlike the other static forwarders, this one refuses a null or empty md with its own
        /// message before calling the instance method.
        /// </summary>
        public static void AddNewHierarchy(MetaData md,
                               TextVector OrderedHierarchyFields,
                                               MatrixTable HierarchyTable)
        {
            if (md == null || md.IsEmpty == true)
                throw new Exception("QWadfc=> md must not be empty.");
            md.AddNewHierarchy(OrderedHierarchyFields, HierarchyTable);
        }

        /// <summary>
        /// Turns hierarchy HierarchyInd into a MatrixTable with the text attribute columns first,
        /// every other column after them as integers, and an empty KeyMatrix. Example: fields [a,
        /// b, c] with b an IntegerAttribute give names [a, c, b], a text matrix from columns 0 and
        /// 2, and an integer matrix from column 1. ToDataSet writes this table for each hierarchy.
        /// </summary>
        internal MatrixTable BuildHierarchyTable(int HierarchyInd)
        {
            try
            {
                if (this.IsEmpty)
                    throw new Exception("YLSebz=> this instance of MetaData"
                                                           + " is empty.");
                if (this.HierarchyCount == 0)
                    throw new Exception("YLSebz=> this instance of MetaData"
                                                           + " does not have any hierarchies.");
                if (HierarchyInd < 0 || HierarchyInd >= this.HierarchyCount)
                    throw new Exception("YLSebz=> variable HierarchyInd"
                        + " is not correctly defined.");

                TextMatrix myM = this.HierarchyMatrices[HierarchyInd];
                TextVector myMFields = this.HierarchyFields[HierarchyInd];

                    List<int> infocols = new List<int>();
                    List<int> quancols = new List<int>();
                    NumVector myInfo, myQuan;

                    // A field whose lookup gives Undefined, because it is missing from FieldNames,
                    // also lands in the numeric group, and its cells must then convert to
                    // integers.
                    for (int i = 0; i < myMFields.nLength; i++)
                    {
                        if (this.GetFieldType(myMFields[i])
                              == FieldType.TextAttribute)
                        {
                            infocols.Add(i);
                        }
                        else
                        {
                            quancols.Add(i);
                        }
                    } //for

                    if (infocols.Count > 0)
                    { myInfo = new NumVector(infocols.ToArray()); }
                    else
                    { myInfo = new NumVector(); }

                    if (quancols.Count > 0)
                    { myQuan = new NumVector(quancols.ToArray()); }
                    else
                    { myQuan = new NumVector(); }

                    TextVector VecAttribFields;

                    // Names are ordered text fields first, then numeric ones, the same order as
                    // the two value matrices, so each MatrixTable column lines up with its name.
                    VecAttribFields = TextVector.Append(
                         TextVector.SelectElements(myMFields, myInfo),
                            TextVector.SelectElements(myMFields, myQuan));
                    TextMatrix myMatInfo;
                    NumMatrix myMatQuan;

                    // SelectColumns reads an empty index vector as all columns, so a group with no
                    // columns gets an empty matrix instead.
                    myMatInfo = myInfo.IsEmpty ? new TextMatrix() : TextMatrix.SelectColumns(
                                     myM, myInfo);

                    // Cells of non-text columns must parse as integers; otherwise the conversion
                    // throws and the error comes back wrapped.
                    myMatQuan = myQuan.IsEmpty ? new NumMatrix() : TextMatrix.ToIntMatrix(
                                   TextMatrix.SelectColumns(myM, myQuan),
                                                  0);

                    return new MatrixTable(this, VecAttribFields,
                                          myMatInfo, myMatQuan, new KeyMatrix());
            }//try
            catch (Exception exc)
            {
                throw new Exception("YLSebz=> GetHierarchyAsMatrix: " + exc.Message);
            }//catch
        }

        /// <summary>
        /// Public name for BuildHierarchyTable, with the same emptiness and index-range checks.
        /// </summary>
        public MatrixTable GetHierarchyTable(int HierarchyInd)
        {
            return this.BuildHierarchyTable(HierarchyInd);
        }
        #endregion
        #region --- модифицировать метаданные

        /// <summary>
        /// Returns the FieldType: TextAttribute, IntegerAttribute or
        /// DateAttribute, KeyFigure, Undefined (if the field was not 
        /// found in metadata).
        /// </summary>
        public FieldType GetFieldType(string FieldName)
        {
            // The lookup lowercases FieldName, so Owner and owner give the same type. Undefined
            // covers null or empty names, an instance without fields and names that are not found,
            // so the result alone cannot tell these cases apart.
            if (FieldName == null || FieldName == "" ||
                 this.FieldCount == 0)
            {
                return FieldType.Undefined;
            }
            bool found;
            int index = TextVector.FindElementInSet(FieldName.ToLower(),
                         this.FieldNames, out found);
            if (found == true)
            {
                return this.FieldTypes[index];
            }
            return FieldType.Undefined;
        }
        public static FieldType GetFieldType(MetaData md, string FieldName)
        {
            return md.GetFieldType(FieldName);
        }

        /// <summary>
        /// Returns the FieldName of a field with a given FieldIndex.
        /// In contrast to GetFieldType, this function returns not
        /// null but an exception.
        /// </summary>
        public string GetFieldName(int FieldIndex)
        {
            // Valid indexes run from 0 to FieldCount - 1; with three fields, index 3 throws.
            if (this.IsEmpty == true)
            {
                throw new Exception("HJlKxi=> MetaData is empty;"
                          + " there is no field to return.");
            }//if
            if (FieldIndex < 0 || FieldIndex >= this.FieldCount)
                throw new Exception("HJlKxi=> GetFieldName error: variable FieldIndex"
                                + " is not correctly defined.");

            return this.FieldNames[FieldIndex];
        }
        public static string GetFieldName(MetaData md, int FieldIndex)
        {
            return md.GetFieldName(FieldIndex);
        }

        /// <summary>
        /// тестируем имя поля на совпадение с типом
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckFieldAndType(string FieldName, FieldType ftype, out string msg)
        {
            // FieldName is lowercased before GetFieldType is called, so a null name throws
            // NullReferenceException here instead of being reported as a missing field. msg tells
            // a missing field apart from a field of another type; both cases return false.
            FieldType locFT = this.GetFieldType(FieldName.ToLower());

            if (locFT == FieldType.Undefined)
            {
                msg = "field does not exist.";
                return false;
            }//if
            if (locFT == ftype)
            {
                msg = "field has the right type";
                return true;
            }//if
            else
            {
                msg = "attribute has another type than it should have.";
                return false;
            }//else
        }//CheckFieldAndType
        public static bool CheckFieldAndType(MetaData md, string FieldName,
                                                 FieldType ftype, out string msg)
        {
            return md.CheckFieldAndType(FieldName, ftype, out msg);
        }

        /// <summary>
        /// возвращает вектор полей по индексу иерархии HierarchyIndex.
        /// </summary>
        public TextVector GetHierarchyFields(int HierarchyIndex)
        {
            // Three checks run in order: empty instance, no hierarchies, then an index outside 0
            // to HierarchyCount - 1. The result is a new TextVector built from the stored one,
            // unlike the HierarchyFields property.
            if (this.IsEmpty == true)
            {
                throw new Exception("waahlU=> this instance of MetaData is empty.");
            }
            if (this.HierarchyCount == 0)
            {
                throw new Exception("waahlU=> this instance of MetaData"
                                         + " does not have any hierarchies.");
            }

            if (HierarchyIndex < 0 || HierarchyIndex >= this.HierarchyCount)
            {
                throw new Exception("waahlU=> HierarchyIndex is not "
                                        + "correctly defined.");
            }
            return new TextVector(this.HierarchyFieldsI[HierarchyIndex]);
        }
        public static TextVector GetHierarchyFields(MetaData md, int HierarchyIndex)
        {
            return md.GetHierarchyFields(HierarchyIndex);
        }

        /// <summary>
        /// returns the TextMatrix of  the hierarchy with a given
        /// hierarchy index.
        /// </summary>
        internal TextMatrix CopyHierarchyMatrix(int HierarchyIndex)
        {
            // Same three checks as GetHierarchyFields. GetHierarchyMatrix is the public static
            // form of this method.
            if (this.IsEmpty == true)
            {
                throw new Exception("NpCkia=> metadata is empty.");
            }
            if (this.HierarchyCount == 0)
            {
                throw new Exception("NpCkia=> metadata is empty - "
                                         + "it does not have any hierarchies.");
            }

            if (HierarchyIndex < 0 || HierarchyIndex >= this.HierarchyCount)
            {
                throw new Exception("NpCkia=> variable HierarchyIndex is not "
                                        + "correctly defined.");
            }
            return new TextMatrix(this.HierarchyMatrices[HierarchyIndex]);
        }

        public static TextMatrix GetHierarchyMatrix(MetaData md, int HierarchyIndex)
        {
            return md.CopyHierarchyMatrix(HierarchyIndex);
        }

        /// <summary>
        /// return true - if yes.
        /// </summary>
        public bool IfFieldExists(string FieldName)
        {
            // Uses the same lowercased lookup against FieldNames as GetFieldType but reports only
            // found or not found. It returns false for null or empty names and for an instance
            // without fields.
            if (FieldName == null || FieldName == "" ||
                 this.FieldCount == 0)
            {
                return false;
            }
            bool found;
             Vector<string>.FindElementInSet<string>(FieldName.ToLower(),
                         this.FieldNames, out found);
            if (found == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// return true - if yes.
        /// </summary>
        public static bool IfFieldExists(MetaData md, string FieldName)
        {
            return md.IfFieldExists(FieldName);
        }
        #endregion

        #endregion

        #region --- static методы ------------------------------

        /// <summary>
        /// определяет, является ли строка str имеющей правильный
        /// формат в качестве переменной в MetaData.
        /// </summary>
        public static bool CheckIfProperFieldName(string str)
        {
            // True for any non-empty string without the space character, such as Region_1 or a.b,
            // and false for my field. A null str makes Regex.IsMatch throw ArgumentNullException,
            // so callers check for null first, as AddNewField does.
            string myRegularExpression = @"^([^ ])+$";

            return Regex.IsMatch(str, myRegularExpression);
        }//CheckIfProperFieldName

        /// <summary>
        /// это служит проверкой на отсутствие во входной строке
        /// специальных символов
        /// </summary>
        internal static bool IsValidCell(string str)
        {
            // Allows only Unicode letters, Unicode number characters and underscores, at least one
            // of them. Example: North_2 passes, while North-2 and North 2 fail. Null or empty
            // returns false before the regex runs.
            string myRegularExpression = @"^[\p{L}\p{N}_]+$";

            if (str == null || str == "")
                return false;
            if (Regex.IsMatch(str, myRegularExpression))
                return true;
            return false;
        } //IsValidCell

        /// <summary>
        /// проверяем, прошла ли вся матрица проверку
        /// </summary>
        internal static bool CheckCellsValid(TextMatrix HMatrix, out string MessSt)
        {
            // Stops at the first bad cell in row-major order and names it in MessSt. A matrix with
            // no rows passes.
            for (int i = 0; i < HMatrix.nRows; i++)
            {
                for (int j = 0; j < HMatrix.nCols; j++)
                {
                    if (IsValidCell(HMatrix[i, j]) == false)
                    {
                        MessSt = "All names should be attributes" +
                                  " or key figures names: " + HMatrix[i, j];
                        return false;
                    }//if
                }//for j
            }//for i

            MessSt = "All checks were passed successfully.";
            return true;
        }//CheckCellsValid

        /// <summary>
        /// Lists each field as name : type, then each hierarchy numbered from 1 using its field
        /// vector's ToString. An instance with no fields gets a fixed sentence instead.
        /// </summary>
        internal string BuildDescription()
        {
            string res;
            if (this == null || this.FieldCount == 0)
            {
                return "Instance of MetaData class is null.";
            }
            res = "\nFieldNames and FieldTypes: \n";
            for (int i = 0; i < this.FieldCount; i++)
            {
                res = res +
                    this.FieldNames[i] + " : " + this.FieldTypes[i] + ";\n";
            } //for

            if (this.HierarchyCount > 0)
            {
                res = res + "\nHierchies:\n ";
                for (int i = 0; i < this.HierarchyCount; i++)
                {
                    res = res + "\nHierarchy #" + (i + 1) + ": " +
                            this.HierarchyFieldsI[i].ToString() + "\n";
                }
            }
            return res;
        }

        public override string ToString()
        {
            return this.BuildDescription();
        }

        /// <summary>
        /// scans the array TextVector[] and if value
        /// is found returns the index vectors fv, lv and value: true.
        /// </summary>
        internal static bool FindInHierarchies(
                                  string value, TextVector[] VectorSets,
                                          out NumVector fv, out NumVector lv,
                                                      out string msg)
        {
            // Reports every position of value: for each hit, fv gets the hierarchy index and lv
            // the level index, in scan order. The comparison is exact and case-sensitive, so a
            // name must be in its stored form to match. Example: sets [[region, store], [chain,
            // store]] with store give fv [0, 1] and lv [1, 1]. On a null or empty array fv and lv
            // stay null; when nothing is found they are empty vectors.
            fv = null;
            lv = null;
            msg = "";
            bool res = false;

            if (VectorSets == null || VectorSets.Length < 1)
            {
                msg = "vvSasV=> 'ScanTextVectorsIfValueFoundInSet' "
                                               + "in MetaData" +
                    " is used for an array which is incorrectly defined.";
                return false;
            }//if

            List<int> fvlist = new List<int>();
            List<int> lvlist = new List<int>();

            for (int ii = 0; ii < VectorSets.Length; ii++)
            {
                for (int jj = 0; jj < VectorSets[ii].nLength; jj++)
                {
                    if (value == VectorSets[ii][jj])
                    {
                        fvlist.Add(ii);
                        lvlist.Add(jj);
                        res = true;
                    }//if
                }//for jj
            }//for ii

            if (res == true)
            {
                fv = new NumVector(fvlist.ToArray());
                lv = new NumVector(lvlist.ToArray());
                msg = "vvSasV=> OK - element found.";
                return true;
            }
            fv = new NumVector();
            lv = new NumVector();
            msg = "vvSasV=> The value is not present "
                                        + "in the TextVector[][] set.";
            return false;
        }

        /// <summary>
        /// Returns field text values, possible for a given field.
        /// </summary>
        internal static TextVector GetFilteredChildren(string FieldName,
                        MetaData md, TextVector FieldValues, out int hierarchyInd)
        {
            try
            {
                // Returns the names in FieldValues that the field itself or its lower levels can
                // supply. Example: with hierarchy 2 = [country, region, store], FieldName country
                // and FieldValues [store, amount, region] give [region, store] in hierarchy order
                // and set hierarchyInd to 2. With country in FieldValues, the result is [country].
                // hierarchyInd stays 0 when the result is empty or is FieldName itself, so callers
                // cannot rely on it in those cases.
                hierarchyInd = 0;
                if (FieldName == null || FieldName == "")
                {
                    throw new Exception("RhqkmR=> Argument FieldName should not be null"
                        + " or empty");
                }//if
                if (md == null || md.IsEmpty == true)
                {
                    throw new Exception("RhqkmR=> metadata should not be null"
                        + " or empty");
                }//if
                if (FieldValues == null || FieldValues.IsEmpty == true)
                {
                    return new TextVector();
                }//if

                FieldType locFType = md.GetFieldType(FieldName);
                if (locFType != FieldType.TextAttribute &&
                    locFType != FieldType.DateAttribute &&
                    locFType != FieldType.IntegerAttribute)
                {
                    throw new Exception("RhqkmR=> Argument FieldName does not"
                        + " correspond to any text or integer attribute.");
                }//if

                // FieldValues must be unique, and every entry must already be a field name of md;
                // a single unknown entry throws.
                if (TextVector.IsUnique(FieldValues) == false)
                {
                    throw new Exception("RhqkmR=> FieldValues should not"
                        + " have repetitions.");
                }//if

                if (Vector<string>.IfV2containsV1(FieldValues,
                         md.FieldNames) != true)
                {
                    throw new Exception("RhqkmR=> FieldValues can not be used"
                        + " for metadata's header and hierarchies. At least one"
                        + " fieldvalue did not belong to header and hierarchies.");
                }//if

                //check the appearance in column
                if (TextVector.IfValueFoundInSet(
                         FieldName, FieldValues, "RhqkmR") == true)
                {
                    return new TextVector(FieldName);
                }//if

                NumVector hierarchyInds, levelInds;
                string MErrMsg;
                // FieldName is passed as given, without lowercasing, to an exact comparison with
                // the stored hierarchy names.
                if (MetaData.FindInHierarchies(FieldName,
                       md.HierarchyFields, out hierarchyInds, out levelInds,
                              out MErrMsg) == false)
                {
                    return new TextVector();
                }//if

                // A field that appears in more than one hierarchy gives an empty result.
                if (hierarchyInds.nLength > 1)
                {
                    return new TextVector();
                }//if

                int foundHierarchy = hierarchyInds[0];
                hierarchyInd = foundHierarchy;
                TextVector locvec = md.HierarchyFields[foundHierarchy];

                List<string> result = new List<string>();

                int locind;
                // Only levels below the field are scanned, starting at levelInds[0] + 1. For a
                // last-level field the loop does not run and the result is empty.
                for (locind = levelInds[0] + 1; locind < locvec.nLength; locind++)
                {
                    if (TextVector.IfValueFoundInSet(locvec[locind],
                       FieldValues, "RhqkmR") == true)
                    {
                        result.Add(locvec[locind]);
                    }
                }//for i

                if (result.Count > 0)
                {
                    return new TextVector(result.ToArray());
                }
                return new TextVector();
            }//try
            catch (Exception exc)
            {
                throw new Exception("RhqkmR=> ReturnPossibleValuesOfAttribute: "
                                                              + exc.Message);
            }//catch
        }//GetFilteredChildren

        /// <summary>
        /// check if FieldName will be the next element of 
        /// any hierarchy,if NO - return false.
        /// </summary>
        internal static bool HasChildLevel(string FieldName,
                           TextVector[] hf, out int hierarchyInd, out int levelInd)
        {
            // When the result is false, hierarchyInd and levelInd are 0, the same values as a real
            // hit at hierarchy 0 and level 0, so only the return value tells the cases apart.
            NumVector hierarchyInds, levelInds;
            string MErrMsg;

            if (MetaData.FindInHierarchies(
                                          FieldName, hf,
                                      out hierarchyInds, out levelInds, out MErrMsg) == true)
            {
                // True when the first hierarchy holding the name has levels after it, meaning the
                // name is not a leaf there. For example, with [region, store], "region" gives true
                // with levelInd 0, while "store" gives false.
                if (levelInds[0] < hf[hierarchyInds[0]].nLength - 1)
                {
                    hierarchyInd = hierarchyInds[0];
                    levelInd = levelInds[0];
                    return true;
                }
                hierarchyInd = 0;
                levelInd = 0;
                return false;
            }
            else
            {
                hierarchyInd = 0;
                levelInd = 0;
                return false;
            }
        }

        /// <summary>
        /// check if FieldName is the last element in any hierarchy,
        /// if NO - return false.
        /// </summary>
        internal static bool IsAtLastLevel(string FieldName, TextVector[] hf,
                                            out NumVector fv, out NumVector lv)
        {
            // Looks only at the first hierarchy that contains FieldName. Example: with [region,
            // store], store gives true and region gives false. fv and lv come straight from
            // FindInHierarchies: null when hf is null or empty, and empty when the name is absent.
            string MErrMsg;

            if (MetaData.FindInHierarchies(
                                          FieldName, hf,
                                      out fv, out lv,
                                                   out MErrMsg) == true)
            {
                return (lv[0] == hf[fv[0]].nLength - 1);
            }
            return false;
        }

        /// <summary>
        /// проверяет двумерный массив hm на соответствие иерархии.
        /// </summary>
        internal static bool IsConsistentHierarchy(TextMatrix hm)
        {
            // Walks column pairs from the right: for each j, a value in column j must always sit
            // beside the same value in column j - 1. Example: rows (East, S1), (East, S2), (West,
            // S3) pass; adding (West, S1) fails because S1 already pairs with East. The map is
            // cleared for each column pair, so one value may appear in several columns. One column
            // gives false, and a null or empty matrix throws.
            if (hm == null || hm.IsEmpty == true)
                throw new Exception("bkhwCG=> ManagingDependencies.CheckIfDepends"
                    + " cannot work with hierarchy which is empty.");

            if (hm.nCols == 1)
                return false;

            Dictionary<string, string> thedict = new Dictionary<string, string>();

            for (int j = hm.nCols - 1; j > 0; j--)
            {
                thedict.Clear();
                for (int i = 0; i < hm.nRows; i++)
                {
                    if (thedict.ContainsKey(hm[i, j]) == true)
                    {
                        if (thedict[hm[i, j]] != hm[i, j - 1])
                            return false;
                    }//if
                    else
                    {
                        thedict[hm[i, j]] = hm[i, j - 1];
                    }//else
                }//for i
            }//for j
            return true;
        }
        /// <summary>
        /// проверим, будет ли сформирована корректная иерархия
        /// после вставки
        /// </summary>
        public static bool CheckIfHieararchy(TextMatrix M,
                                                  out string Message)
        {
            // Runs the same column-pair test as IsConsistentHierarchy, but also fails on null or
            // empty cells and explains each failure in Message. Empty cells are detected only in
            // columns 1 and up, because column 0 is read only as the parent side.
            // NormalizeMatrices has already tested every cell before it calls this method.
            Message = "";
            if (M == null || M.IsEmpty == true)
                throw new Exception("bkhwCG=> ManagingDependencies.CheckIfDepends"
                    + " cannot work with hierarchy which is empty.");

            if (M.nCols == 1)
            {
                Message = "No corres. of hmatrix values if vertical.";
                return false;
            }//if
            Dictionary<string, string> thedict = new Dictionary<string, string>();

            for (int j = M.nCols - 1; j > 0; j--)
            {
                thedict.Clear();
                for (int i = 0; i < M.nRows; i++)
                {
                    if (M[i, j] == null ||
                        M[i, j] == "")
                    {
                        Message = "Some of matrix's cells are empty or null."
                                  + "Empty cells can not be allowed.";
                        return false;
                    }//if
                    if (thedict.ContainsKey(M[i, j]) == true)
                    {
                        if (thedict[M[i, j]] != M[i, j - 1])
                        {
                            Message = "There are some repetitions in some columns, but"
                                      + " corresponding i-th rows are not equal."
                                      + " All rows should have only equal groups"
                                      + " of values in matrix.";
                            return false;
                        }//if
                    }//if
                    else
                    {
                        thedict[M[i, j]] = M[i, j - 1];
                    }//else
                }//for i
            }//for j

            return true;
        }

        /// <summary>
        /// convert Metadata to Dataset
        /// </summary>
        internal DataSet ToDataSet()
        {
            try
            {
                // Tables are written in order: PropertiesTable with PropertyName and PropertyType
                // rows, then, for each hierarchy i, a values table Hierarchy{i} and a field list
                // HierarchyFields{i}. ImportFromXMLfile depends on this order, reading table 0 as
                // fields and the rest in pairs; for example, two hierarchies give five tables.
                if (this.FieldCount == 0)
                {
                    throw new Exception("JCbDqN=> metadata is empty.");
                }
                DataSet res = new DataSet();

                // --- создать структуру и сформировать заполненную таблицу

                DataTable DTable = new DataTable();

                DTable.TableName = "PropertiesTable";

                DTable.Columns.Add("PropertyName", typeof(System.String));
                DTable.Columns.Add("PropertyType", typeof(System.String));

                for (int i = 0; i < this.FieldCount; i++)
                {
                    DataRow LocRow = DTable.NewRow();
                    LocRow["PropertyName"] = this.FieldNames[i];
                    // Types are written as their full names, which ReadFieldsFromDataTable lowers
                    // and matches back to the same types. An Undefined entry throws, and no
                    // DataSet is returned.
                    switch (this.FieldTypes[i])
                    {
                        case FieldType.TextAttribute:
                            LocRow["PropertyType"] = "TextAttribute";
                            break;
                        case FieldType.IntegerAttribute:
                            LocRow["PropertyType"] = "IntegerAttribute";
                            break;
                        case FieldType.DateAttribute:
                            LocRow["PropertyType"] = "DateAttribute";
                            break;
                        case FieldType.KeyFigure:
                            LocRow["PropertyType"] = "KeyFigure";
                            break;
                        default:
                            throw new Exception("JCbDqN=> wrong FieldType");
                    }//switch
                    DTable.Rows.Add(LocRow);
                } //for

                res.Tables.Add(DTable);

                {
                    // The null test sits in the loop condition, so an instance without hierarchies
                    // yields only the field table.
                    for (int i = 0; this.HierarchyFieldsI != null
                                       && i < this.HierarchyFieldsI.Length; i++)
                    {
                        // The values table puts text columns first, following BuildHierarchyTable,
                        // while HierarchyFields{i} keeps the hierarchy's own level order. The
                        // import uses the field list to rebuild the matrix by selecting columns
                        // along it.
                        MatrixTable HybridTable = this.BuildHierarchyTable(i);

                        DataTable HierarchyTable = HybridTable.ToDataTable();
                        HierarchyTable.TableName = "Hierarchy" + i;

                        res.Tables.Add(HierarchyTable);

                        DataTable VecTable = new DataTable();

                        VecTable.TableName = "HierarchyFields" + i;
                        // ImportFromXMLfile reads this column as the text field "hierarchy".
                        VecTable.Columns.Add("hierarchy", typeof(System.String));

                        for (int j = 0; j < this.HierarchyFieldsI[i].nLength; j++)
                        {
                            DataRow LocRow = VecTable.NewRow();
                            LocRow["hierarchy"] = this.HierarchyFieldsI[i][j];
                            VecTable.Rows.Add(LocRow);
                        }

                        res.Tables.Add(VecTable);

                    }//for
                    return res;
                }
            }//try
            catch (Exception exc)
            {
                throw new Exception("JCbDqN=> Error in ConvertToDataSet: "
                                   + exc.Message);
            }//catch
        }

        public static DataSet ExportToDataSet(MetaData md)
        {
            return md.ToDataSet();
        }

        internal void WriteXmlFiles(string DBName,
                     string FileDir = "", bool IfAddTimeStamp = true)
        {
            try
            {
                // Writes FileDir + DBName + .schema.xml and .xml from ToDataSet; FileDir is joined
                // with no separator. The schema file is written before the data file, so a failure
                // while writing data can leave the schema file on disk by itself.
                if (this.FieldCount == 0)
                {
                    throw new Exception("OKCKBy=> metadata is empty.");
                }
                DataSet DSet = this.ToDataSet();

                DSet.DataSetName = "MetaDataSet";
                string fullname = FileDir + DBName;
                // The stamp is the local time's default ToString with every non-digit character,
                // such as separators and spaces, replaced by an underscore, so its layout follows
                // the current culture. ImportFromXMLfile must then be given the stamped name.
                if (IfAddTimeStamp == true)
                {
                    string myTStamp = (System.DateTime.Now).ToLocalTime().ToString();
                    myTStamp = Regex.Replace(myTStamp, @"\D", "_");
                    fullname = fullname + "_" + myTStamp;
                }

                DSet.WriteXmlSchema(fullname + ".schema.xml");
                DSet.WriteXml(fullname + ".xml");
            }//try
            catch (Exception exc)
            {
                throw new Exception("OKCKBy=> error while writing xml: " + exc.Message +
                                                    ". Metadata was not saved.");
            }//catch
        }
        public static void ExportToXMLfile(
             MetaData md, string Filename, string FileDir = "",
                            bool IfAddTimeStamp = true)
        {
            md.WriteXmlFiles(Filename, FileDir, IfAddTimeStamp);
        }

        /// <summary>
        /// sorts columns of hierarchy table (after a user entered table
        /// as a table without any constraints) into TextMatrix
        /// </summary>
        internal static TextMatrix ReorderHierarchyMatrix(MatrixTable HierarchyTable,
                                      TextVector OrderedHierarchyFields)
        {
            // Joins the table's text values and its numeric values, converted to text, side by
            // side, so column positions follow hfields: text fields first, then numeric ones. The
            // table's fields must pass IsEqual against OrderedHierarchyFields. MapToIndices then
            // relates the two name lists, and the columns it selects form the result; its allFound
            // flag is not examined here.
            try
            {
                if (HierarchyTable == null ||
                     HierarchyTable.IsEmpty == true)
                {
                    throw new Exception("jRSFkD=> HierarchyTable should"
                        + "not be null or empty.");
                }//if

                TextVector hfields = TextVector.Append(
                                    HierarchyTable.TextAttributeFields,
                                                 HierarchyTable.NumAttributeFields);

                if (Vector<string>.IsEqual<string>(hfields,
                                 OrderedHierarchyFields, true) == false)
                {
                    throw new Exception("jRSFkD=> sets of HMatrixTable fields and"
                                                             + " OrderedHierarchyFields should"
                                                             + " contain equal strings.");
                }//if

                TextMatrix resM = TextMatrix.AppendMatrix(
                                       HierarchyTable.TextAttribValues,
                                         NumMatrix.ToTextMatrix(
                       HierarchyTable.NumAttribValues, 0), MatrixAlignment.nHorizontal);

                NumVector indvec;
                bool allFound;

                Vector<string>.MapToIndices(OrderedHierarchyFields, hfields,
                                                           out indvec,
                                                           out allFound);
                return TextMatrix.SelectColumns(resM, indvec);
            }//try
            catch (Exception exc)
            {
                throw new Exception("jRSFkD=> ThisPartOfStringHasCorrectNames: "
                                        + exc.Message);
            }//catch
        }//ReorderHierarchyMatrix

        /// <summary>
        /// scanns row {rowind} of the hierarchy matrix in metadata
        /// and puts the value into the object o: a string for text
        /// attributes, otherwise an integer.
        /// </summary>
        internal static void GetHierarchyValue(MetaData md,
                                    int hierarchyind, string FieldName, int rowind, out object o)
        {
            // Reads the cell at row rowind in FieldName's column of hierarchy hierarchyind. Text
            // attributes come back as the string. Integer and date attributes go through
            // Convert.ToInt32, so a date cell must hold an integer string or a FormatException
            // comes back wrapped. rowind is not range-checked in this method.
            if (md == null || md.IsEmpty == true)
            {
                throw new Exception("GwjqfP=> variable hm is null or empty");
            }//if
            if (FieldName == null || FieldName == "")
            {
                throw new Exception("GwjqfP=> variable FieldName is null or empty");
            }//if
            if (md.GetFieldType(FieldName) != FieldType.TextAttribute &&
                md.GetFieldType(FieldName) != FieldType.IntegerAttribute &&
                  md.GetFieldType(FieldName) != FieldType.DateAttribute)
            {
                throw new Exception("GwjqfP=> variable FieldName: " + FieldName +
                    " should be text, integer  or date attribute.");
            }//if
            if (hierarchyind < 0 || hierarchyind >= md.HierarchyCount)
            {
                throw new Exception("GwjqfP=> variable hierarchyind"
                                                + " is incorrectly defined.");
            }//if

            try
            {
                TextVector locFields = md.HierarchyFields[hierarchyind];

                bool found;
                // The column search compares FieldName as given, while GetFieldType above
                // lowercases it, so the name must be in its stored form to be found.
                int ind = Vector<string>.FindElementInSet<string>(FieldName,
                                                  locFields, out found);
                if (found == false)
                {
                    throw new Exception("GwjqfP=> strings in FieldName should"
                                          + " belong to metadata hierarchy");
                }//if

                TextMatrix locMatrix = md.HierarchyMatrices[hierarchyind];
                string locstr = locMatrix[rowind, ind];

                if (md.GetFieldType(FieldName) == FieldType.TextAttribute)
                {
                    o = locstr;
                }
                else
                {
                    o = Convert.ToInt32(locstr);
                }
            }//try
            catch (Exception exc)
            {
                throw new Exception("GwjqfP=> put_value_from_hierarchy_corresponding"
                                                    + "_to_FieldName: " + exc.Message);
            }//catch
        }

        /// <summary>
        /// return any found value of a row. Return null if not found.
        /// </summary>
        internal static string FindMappedValue(
                    TextMatrix M, int nColInd,
                                int nColFind, string Txt_to_find)
        {
            // Returns the nColFind cell of the first row whose nColInd cell equals Txt_to_find, or
            // null when no row matches. When the two column indexes are equal, Txt_to_find is
            // returned at once, even if no row holds it. Example: rows (East, S1), (East, S2) with
            // nColInd 0, nColFind 1 and East give S1.
            if (M == null || M.IsEmpty == true)
            {
                throw new Exception("yiEfvT=> matrix is null or empty.");
            }
            if (nColInd < 0 || nColInd >= M.nCols ||
                 nColFind < 0 || nColFind >= M.nCols)
            {
                throw new Exception("yiEfvT=> variables nColInd/nCol"
                                            + "Found are not corre. defined.");
            }
            if (nColInd == nColFind)
                return Txt_to_find;

            for (int i = 0; i < M.nRows; i++)
            {
                if (M[i, nColInd] == Txt_to_find)
                    return M[i, nColFind];
            }//for
            return null;
        }
        internal static TextVector FindMappedVector(
                   TextMatrix M, int nColInd,
                                int nColFind, string Txt_to_find)
        {
            if (M == null || M.IsEmpty == true)
            {
                throw new Exception("yiEfvT=> matrix is null or empty.");
            }
            if (nColInd < 0 || nColInd >= M.nCols ||
                 nColFind < 0 || nColFind >= M.nCols)
            {
                throw new Exception("yiEfvT=> variables nColInd/nCol"
                                            + "Found are not corre. defined.");
            }
            // Works like FindMappedValue but collects every match: the same rows give [S1, S2]. X
            // and Y are whole columns, so ResInd indexes rows of both. No match gives an empty
            // vector, and equal column indexes are not handled separately.
            TextVector X = TextMatrix.ToVector(M,
                      MatrixAlignment.nVertical, nColInd);
            TextVector Y = TextMatrix.ToVector(M,
                      MatrixAlignment.nVertical, nColFind);

            bool found;
            NumVector ResInd;
            TextVector RestX;

            TextVector.FindElements(X, ComparisonOption.Equal,
                Txt_to_find, out ResInd, out RestX, out found);

            if (found == false)
                return new TextVector();

            return TextVector.SelectElements(Y, ResInd);
        }


        #endregion -----------------------------------------------------------------
        #region --- поиск строк по иерархиям

        /// <summary>
        /// раскладывает выбранные значения по иерархиям метаданных
        /// и для каждой строки InputTextMatrix возвращает индексы
        /// подходящих выбранных строк.
        /// </summary>
        internal static NumVector[] GetFilterIndices(TextVector InputFieldNames, TextMatrix InputTextMatrix,
                 TextVector SelectedFields, TextMatrix SelectedMatrix, MetaData md,
                                              MatchMode ContentType = MatchMode.Category, 
                                                 string string_to_find = "ALL")
        {
            // Works in two stages. BuildLevelVectors turns each SelectedMatrix row into key names
            // and allowed-value sets using md's hierarchies, then ComputeFilterIndices lists, for
            // each InputTextMatrix row, the selection rows it satisfies. Example: a selection
            // [East] for region under hierarchy [region, store] with rows (East, S1), (East, S2),
            // (West, S3) becomes key store with the set [S1, S2], and each input row is tested on
            // its store value against that set.
            if (InputTextMatrix == null || InputTextMatrix.IsEmpty == true)
            {
                throw new EmptyMatrixException();
            }
            if (InputFieldNames == null || InputFieldNames.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (SelectedFields == null || SelectedFields.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (InputFieldNames.nLength != InputTextMatrix.nCols)
            {
                throw new DimensionMismatchException();
            }//if
            if (SelectedMatrix.nCols != SelectedFields.nLength)
            {
                throw new DimensionMismatchException();
            }
            TextVector hvect;
            TextVector[][] RElems;
            MetaData.BuildLevelVectors(SelectedFields,
                           SelectedMatrix, md.HierarchyFieldsI,
                                          md.HMatricesI, out hvect, out RElems, string_to_find);
            return MetaData.ComputeFilterIndices(InputFieldNames, InputTextMatrix,
                                            hvect, RElems, string_to_find, ContentType);
        }

        /// <summary>
        /// это срез - один срез
        /// </summary>
        internal static NumVector[] ComputeFilterIndices(TextVector InputFieldNames,
           TextMatrix InputTextMatrix, TextVector KeyFields,
              TextVector[][] KeyElementList, string string_to_find = "ALL",
                                              MatchMode ContentType = MatchMode.Category)
        {
            // Each result entry lists, for one input row, the indexes j of KeyElementList whose
            // value sets accept that row's key values. KeyElementList[j] must hold one set per
            // KeyFields entry, in KeyFields order, and tv[k] picks the set for key k.
            if (InputTextMatrix == null || InputTextMatrix.IsEmpty == true)
            {
                throw new EmptyMatrixException();
            }
            if (InputFieldNames == null || InputFieldNames.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (InputTextMatrix.nCols != InputFieldNames.nLength)
            {
                throw new DimensionMismatchException();
            }//if
            if (KeyFields == null || KeyFields.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (KeyElementList == null || KeyElementList.Length < 1)
            {
                throw new NullArgumentException();
            }
            bool allKeysFound;
            NumVector inputInd;
            NumVector keyInd;
            // inputInd gives the input columns for the key fields, in KeyFields order. The result
            // is false when some key field is not an input column.
            allKeysFound = MetaData.MatchIndices(InputFieldNames,
                                             KeyFields, out inputInd,
                                                out keyInd);
            // In Category mode every key field must be an input column. In any other mode, missing
            // keys are skipped and only the keys that are present are tested.
            if (allKeysFound == false && ContentType == MatchMode.Category)
            {
                throw new MissingElementException();
            }//if
            // Built once from the number of selections. Each row's result is built from it when no
            // key field matches an input column.
            NumVector allSelections = new NumVector(0, 1, KeyElementList.Length);
            NumVector[] result = new NumVector[InputTextMatrix.nRows];
            List<int> lsind = new List<int>();
            for (int i = 0; i < InputTextMatrix.nRows; i++)
            {
                if (inputInd.IsEmpty == true)
                {
                    result[i] = new NumVector(allSelections);
                    continue;
                }//if

                TextVector rowValues = TextMatrix.ToVector(InputTextMatrix,
                                                MatrixAlignment.nHorizontal, i);
                // keyValues holds the row's values in key field order.
                TextVector keyValues = TextVector.SelectElements(rowValues, inputInd);

                lsind.Clear();

                for (int j = 0; j < KeyElementList.Length; j++)
                {
                    TextVector[] tv = KeyElementList[j];

                    // A null entry, or one whose length differs from KeyFields, throws; these
                    // checks repeat for every input row.
                    if (tv == null)
                    {
                        throw new NullArgumentException();
                    }

                    if (KeyFields.nLength != tv.Length)
                    {
                        throw new DimensionMismatchException();
                    }

                    // Array.ConvertAll picks the allowed set of each present key, in the same
                    // order as keyValues, and AllValuesFound compares the two with string_to_find
                    // passed along.
                    if (TextVector.AllValuesFound(keyValues, Array.ConvertAll(keyInd.toArray, k => tv[k]),
                                   string_to_find) == true)
                    {
                        lsind.Add(j);
                    }//if
                }
                result[i] = new NumVector(lsind.ToArray());
            }
            return result;
        }

        /// <summary>
        /// это только одна строка, которая проверяется! - один срез
        /// </summary>
        internal static NumVector GetRowIndices(TextVector InputFieldNames,
                                          TextVector InputTextVector, TextVector KeyFields,
                                              TextVector[][] KeyElementList, string string_to_find = "ALL",
                                              MatchMode ContentType = MatchMode.Category)
        {
            // Single-row form of ComputeFilterIndices, with the same key matching and mode rule.
            // An empty KeyElementList gives an empty result. When no key field is an input column,
            // the result is built from KeyElementList.Length, as in ComputeFilterIndices.
            if (InputFieldNames == null || InputFieldNames.IsEmpty == true ||
                 InputTextVector == null || InputTextVector.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (InputFieldNames.nLength != InputTextVector.nLength)
            {
                throw new DimensionMismatchException();
            }//if

            if (KeyFields == null || KeyFields.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (KeyElementList == null)
            {
                throw new NullArgumentException();
            }

            bool allKeysFound;
            NumVector inputInd;
            NumVector keyInd;

            allKeysFound = MetaData.MatchIndices(InputFieldNames,
                                                     KeyFields, out inputInd, out keyInd);
            if (allKeysFound == false && ContentType == MatchMode.Category)
            {
                throw new MissingElementException();
            }//if

            if (inputInd.IsEmpty == true)
            {
                return new NumVector(0, 1, KeyElementList.Length);
            }//if

            TextVector keyValues = TextVector.SelectElements(InputTextVector, inputInd);

            List<int> lsind = new List<int>();

            for (int i = 0; i < KeyElementList.Length; i++)
            {
                TextVector[] LocDetV = KeyElementList[i];

                if (LocDetV == null)
                {
                    throw new NullArgumentException();
                }

                if (KeyFields.nLength != LocDetV.Length)
                {
                    throw new DimensionMismatchException();
                }

                if (TextVector.AllValuesFound(keyValues, Array.ConvertAll(keyInd.toArray, k => LocDetV[k]),
                                    string_to_find) == true)
                {
                    lsind.Add(i);
                }//if
            }

            return new NumVector(lsind.ToArray());
        }

        /// <summary>
        /// detset is the list of names pecific to the current slice
        /// detvec - detail values we should look for - do we have
        /// property names as detail variables and names of detail
        /// variables themselves..
        /// </summary>
        internal static bool MatchIndices(TextVector what_to_search_for,
           TextVector what_to_search_in, out NumVector indres1, out NumVector indres2)
        {
            // Builds a map from name to position for what_to_search_for, then walks
            // what_to_search_in. For each name found, indres1 gets its position in
            // what_to_search_for and indres2 its own position. Returns false if any name in
            // what_to_search_in is missing. Example: for [date, store, qty] and in [store,
            // product] give indres1 [1], indres2 [0] and false. Duplicates in either vector throw,
            // because each name must map to one position.
            if (what_to_search_for == null || what_to_search_in == null ||
              what_to_search_for.IsEmpty == true || what_to_search_in.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }//if
            if (TextVector.IsUnique(what_to_search_for) == false ||
                 TextVector.IsUnique(what_to_search_in) == false)
            {
                throw new DuplicateElementException();
            }//if

            Dictionary<string, int> dict = new Dictionary<string, int>();

            for (int i = 0; i < what_to_search_for.nLength; i++)
            {
                dict.Add(what_to_search_for[i], i);
            }

            List<int> indexes1 = new List<int>();
            List<int> indexes2 = new List<int>();
            bool res = true;

            for (int i = 0; i < what_to_search_in.nLength; i++)
            {
                if (dict.ContainsKey(what_to_search_in[i]) == true)
                {
                    indexes1.Add(dict[what_to_search_in[i]]);
                    indexes2.Add(i);
                }
                else
                {
                    res = false;
                }
            }//for

            if (indexes1.Count > 0)
            {
                indres1 = new NumVector(indexes1.ToArray());
                indres2 = new NumVector(indexes2.ToArray());
            }
            else
            {
                indres1 = new NumVector();
                indres2 = new NumVector();
            }
            return res;
        }


        /// <summary>
        /// detvalmat - all detail values of the keyfigure matrix
        /// detdecvec - detail values decomposed into vector...
        /// creates detail names - Will be filled in here.
        /// </summary>
        internal static void BuildLevelVectors(TextVector InputTextVector,
                TextMatrix InputTextMatrix, TextVector[] KeyFields,
                                   TextMatrix[] KeyMatrixes, out TextVector VSetNames,
                                               out TextVector[][] DecomposedSet,
                                                          string string_to_find = "ALL")
        {
            // Runs GroupByKey on every row of InputTextMatrix with the same field names, storing
            // row i's value sets in DecomposedSet[i].
            if (InputTextMatrix == null || InputTextMatrix.IsEmpty == true)
            {
                throw new EmptyMatrixException();
            }
            if (InputTextVector == null || InputTextVector.IsEmpty == true)
            {
                throw new EmptyVectorException();
            }
            if (InputTextMatrix.nCols != InputTextVector.nLength)
            {
                throw new DimensionMismatchException();
            }

            int count = InputTextMatrix.nRows;

            VSetNames = new TextVector();
            DecomposedSet = new TextVector[count][];

            for (int i = 0; i < count; i++)
            {
                TextVector locvec = TextMatrix.ToVector(InputTextMatrix,
                                                    MatrixAlignment.nHorizontal, i);
                
                // VSetNames is overwritten for each row, so the last row's names remain. Those
                // names depend only on InputTextVector and KeyFields, not on cell values, so every
                // row yields the same list.
                MetaData.GroupByKey(InputTextVector,
                          locvec, KeyFields, KeyMatrixes,
                        out VSetNames, out DecomposedSet[i], string_to_find);
            }//for
        }

        /// <summary>
        /// detvalvec - vector of detail values which are under observation..
        /// detdecvec - jagged array; in detnames - only names of detvars.
        /// a_detnames - output variable to hold names of detail variables .. in the
        /// end one column of detail names are generated - 
        /// it results from detailvariables matrix.
        /// carefully check if the number of columns here is the same as number of
        /// detail variables.
        /// </summary>
        internal static void GroupByKey(TextVector KeyVectorIn,
             TextVector InputTextVector, TextVector[] KeyFields,
                TextMatrix[] KeyMatrixes, out TextVector VSetNames,
                                        out TextVector[] DecomposedSet,
                                                string string_to_find = "ALL")
        {
            // For each field, ResolveLevelValue gives a group name and the values allowed for it.
            // Fields that resolve to the same name have their sets intersected, and names keep
            // first-seen order. Example: hierarchy [region, store] with rows (East, S1), (East,
            // S2), (West, S3), fields [region, store, product] and values [East, S2, P1] give
            // names [store, product]; store's set is narrowed to S2 and product's set is [P1].
            if (InputTextVector == null || KeyVectorIn == null ||
                 InputTextVector.nLength < 1 || KeyVectorIn.nLength < 1)
            {
                throw new EmptyVectorException();
            }//if
            if (InputTextVector.nLength != KeyVectorIn.nLength)
            {
                throw new DimensionMismatchException();
            }//if

            Dictionary<string, TextVector> dict = new Dictionary<string, TextVector>();
            List<string> setNames = new List<string>();

            for (int i = 0; i < KeyVectorIn.nLength; i++)
            {
                string justDetName;
                TextVector actualcomp;
                MetaData.ResolveLevelValue(KeyVectorIn[i],
                             InputTextVector[i], KeyFields, KeyMatrixes,
                              out justDetName, out actualcomp, string_to_find);

                if (dict.ContainsKey(justDetName) == true)
                {
                    // If region is ALL, its set is [ALL], and IntersectVectors returns the other
                    // set with only its duplicates removed.
                    dict[justDetName] = MetaData.IntersectVectors(dict[justDetName],
                                                    actualcomp, string_to_find);
                }
                else
                {
                    dict.Add(justDetName, actualcomp);
                    setNames.Add(justDetName);
                }
            }//for

            VSetNames = new TextVector(setNames.ToArray());
            DecomposedSet = new TextVector[setNames.Count];

            for (int i = 0; i < setNames.Count; i++)
            {
                DecomposedSet[i] = dict[setNames[i]];
            }
        }

        /// <summary>
        /// dets - it is the set of values of the ONE detail variables.
        /// all detail variables flow to this function .. and in the detcomp
        /// vector the decomposed sub-set of that detail variable is put in.
        /// </summary>
        internal static void ResolveLevelValue(string InputFieldName, string InputFieldValue,
                TextVector[] KeyFields, TextMatrix[] KeyHierarchies,
                      out string TakeThisName, out TextVector ReThisVector,
                                                string string_to_find = "ALL")
        {
            // Maps one field and its value to a group name and a set of allowed values. A field
            // outside all hierarchies, or at the last level of its first hierarchy, keeps its own
            // name and the single value. A higher-level field takes the name of that hierarchy's
            // last field and the leaf values found under its value by GetChildValues. A value
            // equal to string_to_find gives [string_to_find] instead. Example: region East under
            // [region, store] gives store with [S1, S2].
            if (KeyFields == null ||  KeyFields.Length < 1)
            {
                TakeThisName = InputFieldName;
                ReThisVector = new TextVector(new string[]{ InputFieldValue });
                return;
            }//if
            
               NumVector fv, lv;
               string MErrMsg;
               bool found = MetaData.FindInHierarchies(InputFieldName,
                              KeyFields, out fv, out lv, out MErrMsg);
               if (found == false)
               {
                    TakeThisName = InputFieldName;
                    ReThisVector = new TextVector(new string[]{ InputFieldValue });
                    return;
               }

             // Only the first hierarchy that holds the name is used, through fv[0] and lv[0].
             if (KeyFields[fv[0]].nLength == lv[0] + 1)
             {
                 TakeThisName = InputFieldName;
                 ReThisVector = new TextVector(new string[] { InputFieldValue });
                 return;
             }
             else
             {
                 int locatrlength = KeyFields[fv[0]].nLength;
                 TakeThisName = KeyFields[fv[0]][
                                         locatrlength - 1];

                 if (InputFieldValue == string_to_find)
                 {
                     ReThisVector = new TextVector(new string[] { string_to_find });
                     return;
                 }
                TextMatrix locmatrix = KeyHierarchies[fv[0]];
                ReThisVector = MetaData.GetChildValues(locmatrix,
                                          lv[0], InputFieldValue);
            }//else
        }

        /// <summary>
        /// property/attribute names +
        ///  attribute/ property values
        /// </summary>
        internal static TextVector GetChildValues(
                    TextMatrix M, int nColInd, string matchval)
        {
            // Returns the distinct last-column values of the rows whose column nColInd equals
            // matchval. A column that is already the last returns matchval alone, without checking
            // that it exists. No matching row gives an empty vector. Example: rows (East, S1),
            // (East, S2), (West, S3) with nColInd 0 and East give [S1, S2].
            if (M.toArray == null)
                throw new EmptyMatrixException();
            if (nColInd < 0 || nColInd >= M.nCols)
                throw new IndexRangeException();

            if (nColInd == M.nCols - 1)
            {
                return new TextVector(new string[] { matchval });
            }

            TextVector TheTextVec = TextMatrix.ToVector(M,
                            MatrixAlignment.nVertical, nColInd);

            NumVector rowInd;
            TextVector resvec;
            bool found;

            TextVector.FindElements(TheTextVec, ComparisonOption.Equal,
                              matchval, out rowInd, out resvec, out found);

            if (found == false)
            {
                return new TextVector();
            }

            TextVector TheResTextVec = TextMatrix.ToVector(
                                M, MatrixAlignment.nVertical, M.nCols - 1);

            return TextVector.Unique(TextVector.SelectElements(
                                    TheResTextVec, rowInd));
        }

        /// <summary>
        /// Цель - проверить: действительно ли все параметры полей
        /// и иерархий таковы, чтобы можно было инициализировать
        /// MetaData. Имена и типы полей приводятся к нормальному виду.
        /// </summary>
        internal static bool ValidateAndNormalize(
              ref TextVector FieldNames, ref TextVector FieldTypes,
                   ref TextVector[] HFields, out string Msg,
                                      out FieldType[] types)
        {
            // Field names are trimmed and must not contain spaces. Type words are trimmed,
            // lowercased and parsed, and text is accepted for textattribute. Normalized values are
            // written back into the passed vectors, and types gets the parsed enum for each field.
            // Any failure returns false with Msg set, and types may then be only partly filled.
            Msg = "";
            types = new FieldType[0];

            if (FieldNames.IsEmpty ||
                 FieldTypes.IsEmpty)
            {
                Msg = "iaZMlP=> Both field names and field types should"
                                         + " not be null.";
                return false;
            }//if

            if (FieldNames.nLength != FieldTypes.nLength)
            {
                Msg = "iaZMlP=> number of FieldNames should be equal to"
                                        + " number of FieldTypes.";
                return false;
            }//if

            if (TextVector.IsUnique(FieldNames) == false)
            {
                Msg = "iaZMlP=> FieldNames should not have"
                                     + " repetitions.";
                return false;
            }//if

            Dictionary<string, string> thedict = new Dictionary<string, string>();
            types = new FieldType[FieldNames.nLength];

            {
                for (int i = 0; i < FieldNames.nLength; i++)
                {
                    string locFieldName;
                    string locFielTypeStr;
                    FieldType locFieldType;

                    if (MetaData.TryNormalizeName(FieldNames[i], out locFieldName) == false)
                    {
                        Msg = "iaZMlP=> FieldNames could not have forbidden"
                                           + " characters.";
                        return false;
                    }//if

                    if (MetaData.TryParseTypeName(FieldTypes[i],
                                       out locFielTypeStr, out locFieldType) == false)
                    {
                        Msg = "iaZMlP=> " +
                                        "FieldTypes have wrong types. ";
                        return false;
                    }//if

                    // thedict maps each normalized name to its normalized type word, so the
                    // hierarchy checks below can require textattribute.
                    thedict.Add(locFieldName, locFielTypeStr);
                    FieldNames[i] = locFieldName;
                    FieldTypes[i] = locFielTypeStr;
                    types[i] = locFieldType;
                }//for i
            }

            // nonLeafDict holds names used above the last level of some hierarchy, and leafDict
            // holds names used as a last level. A name may be the leaf of several hierarchies, but
            // a non-leaf name may not appear in any other position anywhere. Example: [region,
            // store] with [chain, store] passes, while [region, store] with [store, shelf] fails
            // at store.
            Dictionary<string, int> leafDict = new Dictionary<string, int>();
            Dictionary<string, int> nonLeafDict = new Dictionary<string, int>();

            if (HFields != null &&
                 HFields.Length > 0)
            {
                for (int i = 0; i < HFields.Length; i++)
                {
                    if (TextVector.IsUnique(HFields[i]) == false)
                    {
                        Msg = "ZqsRfr=> HFields could not have"
                                                + " repeating FieldNames.";
                        return false;
                    }//if
                    // Each hierarchy needs at least two levels, and every hierarchy field must be
                    // a known field typed textattribute.
                    if (HFields[i].nLength < 2)
                    {
                        Msg = "iaZMlP=> number of FieldNames in hierarchy"
                                                + " should not be less than 2.";
                        return false;
                    }//if

                    for (int j = 0; j < HFields[i].nLength; j++)
                    {
                        string locFieldName;
                        if (MetaData.TryNormalizeName(HFields[i][j], out locFieldName) == false)
                        {
                            Msg = "iaZMlP=> FieldNames could not have forbidden"
                                                       + " characters.";
                            return false;
                        }//if

                        if (thedict.ContainsKey(locFieldName) != true)
                        {
                            Msg = "iaZMlP=> all Field names in Hierarchy"
                                                    + " should already exist"
                                                    + " in FieldNames.";
                            return false;
                        }//if
                        if (thedict[locFieldName] != "textattribute")
                        {
                            Msg = "iaZMlP=> FieldNames are of the wrong"
                                                     + " type.";
                            return false;
                        }//if

                        if (j < HFields[i].nLength - 1)
                        {
                            if (leafDict.ContainsKey(locFieldName) ||
                                 nonLeafDict.ContainsKey(locFieldName))
                            {
                                Msg = "iaZMlP=> Some FieldNames should not appear"
                                               + " in other parts of other hierarchies.";
                                return false;
                            }//if

                            nonLeafDict.Add(locFieldName, i);
                        }//if

                        if (j == HFields[i].nLength - 1)
                        {
                            if (nonLeafDict.ContainsKey(locFieldName))
                            {
                                Msg = "iaZMlP=> Some FieldNames should not appear"
                                               + " in other parts of other hierarchies.";
                                return false;
                            }//if

                            if (leafDict.ContainsKey(locFieldName) == false)
                                leafDict.Add(locFieldName, i);
                        }//if

                        HFields[i][j] = locFieldName;
                    }//for j
                }//for i
            }//if

            return true;
        }

        /// <summary>
        /// приводит ячейки матриц иерархий к нормальному виду
        /// и проверяет каждую матрицу на соответствие иерархии.
        /// </summary>
        internal static bool NormalizeMatrices(ref TextMatrix[] HMatrices, out string Msg)
        {
            // Having no matrices is valid and returns true, with Msg only noting it. Otherwise
            // every cell is trimmed and must consist of letters, digits or underscores, and then
            // each matrix must pass CheckIfHieararchy. The first failure returns false.
            Msg = "";
            if (HMatrices == null || HMatrices.Length == 0)
            {
                Msg = "There are no hierarchy matrices.";
                return true;
            }

            for (int k = 0; k < HMatrices.Length; k++)
            {
                for (int i = 0; i < HMatrices[k].nRows; i++)
                {
                    for (int j = 0; j < HMatrices[k].nCols; j++)
                    {
                        string locCell;
                        if (MetaData.TryNormalizeCell(HMatrices[k][i, j], out locCell) == false)
                        {
                            Msg = "Hierarchy matrix contains an incorrect cell.";
                            return false;
                        }//if
                        // Trimmed cells are written back into the matrices before the hierarchy
                        // test, so that test compares trimmed values.
                        HMatrices[k][i, j] = locCell;
                    }//for j
                }//for i
            }//for k

            for (int k = 0; k < HMatrices.Length; k++)
            {
                if (CheckIfHieararchy(HMatrices[k], out Msg) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// выбирает индексы уникальных имен: имена вне иерархий и
        /// для каждой иерархии - имя ее самого нижнего уровня.
        /// </summary>
        internal static NumVector SelectLeafIndices(TextVector Names, TextVector[] HFields)
        {
            // Keeps one position for each name outside the hierarchies and, for each hierarchy,
            // the position of its deepest name present; names at shallower levels are dropped.
            // Positions refer to the unique names and are mapped back through uniqueInd. Example:
            // Names [region, store, amount] with hierarchy [region, store] keep store and amount.
            if (Names.IsEmpty)
            {
                throw new EmptyVectorException();
            }
            NumVector uniqueInd;
            TextVector uniqueNames = TextVector.UniqueWithIndices(Names, out uniqueInd);
            if (HFields == null || HFields.Length < 1)
            {
                return uniqueInd;
            }

            Dictionary<int, int> deepestLevel = new Dictionary<int, int>();
            Dictionary<int, int> deepestPos = new Dictionary<int, int>();
            List<int> result = new List<int>();

            for (int k = 0; k < uniqueNames.nLength; k++)
            {
                NumVector hierarchyInd, levelInd;
                string MErrMsg;
                bool found = FindInHierarchies(uniqueNames[k], HFields,
                                         out hierarchyInd, out levelInd, out MErrMsg);
                if (found == false)
                {
                    result.Add(k);
                }
                else if (hierarchyInd.nLength > 1)
                {
                    // A name found in several hierarchies must be the last level of each, or
                    // HierarchyStructureException is thrown. It then takes the deepest slot of all
                    // of them, and Distinct removes its repeated position.
                    for (int m = 0; m < hierarchyInd.nLength; m++)
                    {
                        if (levelInd[m] != HFields[hierarchyInd[m]].nLength - 1)
                        {
                            throw new HierarchyStructureException();
                        }
                        deepestLevel[hierarchyInd[m]] = levelInd[m];
                        deepestPos[hierarchyInd[m]] = k;
                    }
                }
                else if (deepestLevel.ContainsKey(hierarchyInd[0]))
                {
                    // Within one hierarchy, a deeper level replaces the stored position; an equal
                    // or shallower one is ignored.
                    if (levelInd[0] > deepestLevel[hierarchyInd[0]])
                    {
                        deepestLevel[hierarchyInd[0]] = levelInd[0];
                        deepestPos[hierarchyInd[0]] = k;
                    }
                }
                else
                {
                    deepestLevel[hierarchyInd[0]] = levelInd[0];
                    deepestPos[hierarchyInd[0]] = k;
                }
            }//for k

            foreach (int pos in deepestPos.Values)
            {
                result.Add(pos);
            }
            result.Sort();
            return NumVector.SelectElements(uniqueInd,
                               new NumVector(result.Distinct().ToArray()));
        }

        #endregion

        #region --- static tools ------------------------------------

        /// <summary>
        /// Trims leading and trailing whitespace, then requires a non-empty result without the
        /// space character; case is kept. Result holds the trimmed text even when false is
        /// returned, and holds the input itself when it is null or empty. Example: "  Region "
        /// gives Region and true, while "my field" and whitespace-only input give false.
        /// </summary>
        internal static bool TryNormalizeText(string Text, out string Result)
        {
            if (Text == null || Text == "")
            {
                Result = Text;
                return false;
            }
            Result = Text.TrimStart().TrimEnd();
            string myRegularExpression = @"^([^ ])+$";
            if (!Regex.IsMatch(Result, myRegularExpression))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as TryNormalizeText. ValidateAndNormalize and ContainsNormalizedName use it
        /// for field names.
        /// </summary>
        internal static bool TryNormalizeName(string Name, out string Result)
        {
            if (Name == null || Name == "")
            {
                Result = Name;
                return false;
            }
            Result = Name.TrimStart().TrimEnd();
            string myRegularExpression = @"^([^ ])+$";
            if (!Regex.IsMatch(Result, myRegularExpression))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Trims, then allows only letters, digits and underscores, as IsValidCell does. Example: "
        /// S_1 " gives S_1 and true, while "S-1" gives false.
        /// </summary>
        internal static bool TryNormalizeCell(string Cell, out string Result)
        {
            if (Cell == null || Cell == "")
            {
                Result = Cell;
                return false;
            }
            Result = Cell.TrimStart().TrimEnd();
            string myRegularExpression = @"^[\p{L}\p{N}_]+$";
            if (!Regex.IsMatch(Result, myRegularExpression))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Trims and lowercases, maps text to textattribute, then accepts only the four full type
        /// words. strlower returns the normalized word even on failure. Example: " KeyFigure "
        /// gives keyfigure and KeyFigure, while intattrib gives false and Undefined.
        /// </summary>
        internal static bool TryParseTypeName(string strTypeName, out string strlower,
                                                         out FieldType fieldtype)
        {
            if (strTypeName == null ||
                 strTypeName == "")
            {
                strlower = strTypeName;
                fieldtype = FieldType.Undefined;
                return false;
            }

            strlower = strTypeName.Trim().TrimStart().TrimEnd().ToLower();
            if (strlower == "text")
                strlower = "textattribute";
            if (strlower == "textattribute")
            {
                fieldtype = FieldType.TextAttribute;
                return true;
            }

            if (strlower == "integerattribute")
            {
                fieldtype = FieldType.IntegerAttribute;
                return true;
            }
            if (strlower == "dateattribute")
            {
                fieldtype = FieldType.DateAttribute;
                return true;
            }
            if (strlower == "keyfigure")
            {
                fieldtype = FieldType.KeyFigure;
                return true;
            }
            fieldtype = FieldType.Undefined;
            return false;
        }

        /// <summary>
        /// Trims Name but keeps its case, then tests for an exact match in Names. A name that fails
        /// normalization counts as absent, and null arguments throw NullArgumentException.
        /// </summary>
        internal static bool ContainsNormalizedName(string Name, TextVector Names)
        {
            if (Name == null || Names == null)
            {
                throw new NullArgumentException();
            }
            string locName;
            if (TryNormalizeName(Name, out locName) == false)
            {
                return false;
            }
            if (Vector<string>.IfVectorContainsValue<string>(Names, locName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Folds IntersectVectors over the list, starting from the first vector. A single element
        /// is returned as is, and an empty list makes First throw InvalidOperationException.
        /// Example: [[ALL], [S1, S2], [S2, S3]] first gives [S1, S2], then the intersection with
        /// [S2, S3], which is S2.
        /// </summary>
        internal static TextVector IntersectAll(List<TextVector> VectorList, string string_to_find = "ALL")
        {
            if (VectorList == null)
            {
                throw new NullArgumentException();
            }
            if (VectorList.Count == 1)
            {
                return VectorList.First();
            }
            TextVector result = VectorList.First();
            for (int i = 1; i < VectorList.Count; i++)
            {
                result = IntersectVectors(VectorList[i], result, string_to_find);
            }
            return result;
        }

        /// <summary>
        /// The wildcard counts only when it is a vector's first element; the other vector is then
        /// returned with duplicates removed. If either vector is empty, the result is empty even
        /// when the other is the wildcard. Example: [ALL] and [S1, S1, S2] give [S1, S2], while
        /// [S1, S2] and [S2, S3] give their plain intersection.
        /// </summary>
        internal static TextVector IntersectVectors(TextVector a, TextVector b, string string_to_find = "ALL")
        {
            if (a == null || b == null)
            {
                throw new EmptyVectorException();
            }
            if (a.IsEmpty || b.IsEmpty)
            {
                return new TextVector();
            }
            if (a[0] == string_to_find)
            {
                return TextVector.Unique(b);
            }
            if (b[0] == string_to_find)
            {
                return TextVector.Unique(a);
            }
            return TextVector.Intersection(a, b);
        }

        #endregion
    }
}
