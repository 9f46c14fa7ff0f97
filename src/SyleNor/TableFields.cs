/*
 * Holds a table's field names in three lowercase groups: text attributes, numeric attributes
 * (integer and date) and key figures. A MetaData object supplies each name's type and the groups
 * are checked against it. Constructors and factories either take the groups ready-made and verify
 * them, or take a flat list of names and sort each one into its group through AddNewField.
 * ColumnNames joins the groups in that fixed order, and both the verifying constructor and
 * IfFieldExists rely on it. The typed AddNewField overloads register a new field in the metadata
 * before adding it.
 */
using System;
using System.Linq;

namespace SyleNor
{
    public sealed partial class TableFields
    {
        /// <summary>
        /// Each group keeps its names in lowercase and in the order they were added. Along the
        /// checking paths a name lands in at most one group.
        /// </summary>
        TextVector TextAtts = new TextVector();
        TextVector NumAtts = new TextVector();
        TextVector KeyFigs = new TextVector();
        /// <summary>
        /// Source of field types. It stays null for the parameterless constructor, and it may be
        /// null for an empty verified set.
        /// </summary>
        MetaData MetaData;


        /// <summary>
        /// Creates empty groups with no metadata. AddNewField needs metadata, so fields cannot be
        /// added to this instance.
        /// </summary>
        internal TableFields()
        {
            TextAtts = new TextVector();
            NumAtts = new TextVector();
            KeyFigs = new TextVector();
        }

        /// <summary>
        /// Takes lowercase copies of the three groups. Every name must be unique and known in the
        /// metadata with the type of its group; integer and date attributes both go to the
        /// numeric group. Empty groups need no metadata.
        /// </summary>
        internal TableFields(TextVector TextAttributes, TextVector NumAttributes, TextVector KeyFigures, MetaData md)
        {
            MetaData = md;
            TextAtts = TextVector.ToLowerLetters(TextAttributes);
            NumAtts = TextVector.ToLowerLetters(NumAttributes);
            KeyFigs = TextVector.ToLowerLetters(KeyFigures);
            // When all three groups are empty the checks are skipped, which is why md may be null
            // here.
            if (this.IsEmpty) return;

            if (md == null) throw new Exception("Table Fields cannot be created since the meta data does not exist");
            TextVector names = this.ColumnNames;
            if (!TextVector.IsUnique(names)) throw new Exception("Table Fields cannot be created since field names are not unique");
            // Walks ColumnNames, which lists text, then numeric, then key figures, so the index
            // shows the group. With 2 text, 1 numeric and 1 key figure, indices 0–1 must be text
            // attributes, index 2 integer or date, and index 3 a key figure.
            for (int i = 0; i < names.nLength; i++)
            {
                FieldType ft = md.GetFieldType(names[i]);
                bool TypeFits;
                if (i < TextAtts.nLength) TypeFits = (ft == FieldType.TextAttribute);
                else if (i < TextAtts.nLength + NumAtts.nLength) TypeFits = (ft == FieldType.IntegerAttribute || ft == FieldType.DateAttribute);
                else TypeFits = (ft == FieldType.KeyFigure);
                if (!TypeFits) throw new Exception("Field \"" + names[i] + "\" does not exist in the Meta Data with the type of its group");
            }
        }

        public static TableFields CreateTableFields(MetaData mdata, TextVector TextAttributes, TextVector NumAttributes, TextVector KeyFigures)
        {
            return new TableFields(TextAttributes, NumAttributes, KeyFigures, mdata);
        }

        /// <summary>
        /// Needs metadata with at least one field. All groups start empty so that fields can be
        /// added later.
        /// </summary>
        public TableFields(MetaData md)
        {
            if (md == null || md.FieldCount == 0) throw new Exception("Table Fields cannot be created since the meta data does not exist");
            MetaData = md;
            TextAtts = new TextVector();
            NumAtts = new TextVector();
            KeyFigs = new TextVector();
        }

        public static TableFields CreateEmptyTableFields(MetaData md)
        {
            return new TableFields(md);
        }

        /// <summary>
        /// Strict path: every name must exist in md and be unique, or AddNewField throws. The
        /// groups are copied from a temporary instance built by the sorting constructor.
        /// </summary>
        internal TableFields(MetaData md, params string[] ColumnNames)
        {
            TextVector tv = new TextVector(ColumnNames);
            TableFields sortedFields = new TableFields(tv, md, true);

            TextAtts = sortedFields.TextAtts;
            NumAtts = sortedFields.NumAtts;
            KeyFigs = sortedFields.KeyFigs;
            MetaData = sortedFields.MetaData;
        }

        
        /// <summary>
        /// Sorts the names into the three groups by their type in the metadata, keeping their
        /// order within each group. With IfErrorOnUnknownField, a name missing from the metadata
        /// throws; otherwise it is left out.
        /// </summary>
        internal TableFields(TextVector ColumnNames, MetaData md, bool IfErrorOnUnknownField)
        {
            if (md == null) throw new Exception("Table Fields cannot be created since the meta data does not exist");
            MetaData = md;
            TextAtts = new TextVector();
            NumAtts = new TextVector();
            KeyFigs = new TextVector();
            // A null list gives an empty instance rather than an error.
            if (ColumnNames == null) return;

            for (int i = 0; i < ColumnNames.nLength; i++)
            {
                // In lenient mode unknown names are dropped without notice. In strict mode
                // AddNewField throws on them. Duplicates throw in either mode.
                if (!IfErrorOnUnknownField && !md.IfFieldExists(ColumnNames[i])) continue;
                this.AddNewField(ColumnNames[i]);
            }
        }

        public static TableFields CreateTableFields(MetaData mdata, params string[] ColumnNames)
        {
            return new TableFields(mdata, ColumnNames);
        }

        /// <summary>
        /// Unlike the params overload, this one skips unknown names instead of raising an error.
        /// </summary>
        public static TableFields CreateTableFields(TextVector ColumnNames, MetaData md)
        {
            return new TableFields(ColumnNames, md, false);
        }

        /// <summary>
        /// Returns the stored group itself. The Str variants give arrays through toArray.
        /// </summary>
        public TextVector TextAttributes
        {
            get 
            {
                return TextAtts;
            }
        }

        public string[] TextAttributesStr
        {
            get 
            {
                return TextAttributes.toArray;
            }
        }

        public TextVector NumAttributes
        {
            get
            {
                return NumAtts;
            }
        }

        public string[] NumAttributesStr
        {
            get
            {
                return NumAttributes.toArray;
            }
        }

        public TextVector KeyFigures
        {
            get
            {
                return KeyFigs;
            }
        }

        public string[] KeyFiguresStr
        {
            get
            {
                return KeyFigures.toArray;
            }
        }

        /// <summary>
        /// Rebuilt on every call as text attributes, then numeric, then key figures. ColumnCount
        /// and IsEmpty join the groups the same way.
        /// </summary>
        public TextVector ColumnNames
        {
            get
            {
                return new TextVector (TextVector.AppendVectors(TextAtts, NumAtts, KeyFigs).toArray);
            }
        }

        public string[] ColumnNamesStr
        {
            get
            {
                return ColumnNames.toArray;
            }
        }

        public int ColumnCount
        {
            get
            {
                return TextVector.AppendVectors(TextAtts, NumAtts, KeyFigs).nLength;
            }
        }

        public Boolean IsEmpty
        {
            get
            {
                return TextVector.AppendVectors(TextAtts, NumAtts, KeyFigs).nLength==0;
            }
        }

        public MetaData metaData
        {
            get
            {
                return MetaData;
            }
        }

        public override string ToString()
        {
            return "{ TextAttributes : "  + this.TextAtts.ToString() + "; NumAttributes : " + this.NumAtts.ToString() + "; KeyFigures : " + this.KeyFigs.ToString() + "}";

        }

        /// <summary>
        /// Two sets match only when their metadata compare equal and each group matches its
        /// counterpart. With IgnoreOrderOfFields a reordered group still matches, but a name in a
        /// different group never does.
        /// </summary>
        public Boolean IsEqual(TableFields tf2, bool IgnoreOrderOfFields=true)
        {
            if (tf2 == null) return false;
            
            if (this == tf2) return true;
            if (this.metaData != tf2.metaData) return false;

            // Two empty sets on the same metadata are equal without any group comparison.
            if (this.IsEmpty && tf2.IsEmpty) return true;
            if (Vector<string>.IsEqual(this.TextAtts, tf2.TextAtts,IgnoreOrderOfFields) && Vector<string>.IsEqual(this.NumAtts, tf2.NumAtts, IgnoreOrderOfFields) && Vector<string>.IsEqual(this.KeyFigs, tf2.KeyFigs, IgnoreOrderOfFields))
            {
                return true;
            }

            else return false;
        }


        /// <summary>
        /// Two nulls are equal. One null against a non-null is not.
        /// </summary>
        public static Boolean IsEqual(TableFields tf1, TableFields tf2,bool IgnoreOrderOfFields=true)
        {
            if (tf1 == null && tf2 == null) return true;
            if (tf1 == null || tf2 == null) return false;
            return tf1.IsEqual(tf2, IgnoreOrderOfFields);
        }

        /// <summary>
        /// Rebuilds from the flat name list, so the groups are re-sorted by the current metadata
        /// types and the copy uses the same MetaData reference. Any failure, such as a name no
        /// longer in the metadata, is rethrown with a prefix.
        /// </summary>
        public TableFields Clone()
        {
            try
            {
                TableFields CloneFields = new TableFields(this.metaData, this.ColumnNames.toArray);
                return CloneFields;
            }
            catch (Exception e)
            {
                throw new Exception("Cloning of TableFields is not possible because : " + e.Message);
            }
        }


        /// <summary>
        /// Lowercases the query because stored names are lowercase, which makes lookups
        /// case-insensitive. A null name throws from ToLower.
        /// </summary>
        public Boolean IfFieldExists(string FieldName)
        {
            return TextVector.IfValueFoundInSet(FieldName.ToLower(), this.ColumnNames);
        }

        public static Boolean IfFieldExists(TableFields tf1, string FieldName)
        {
            return tf1.IfFieldExists(FieldName);
        }

        /// <summary>
        /// The null, duplicate and metadata checks all run before any group changes, so a failed
        /// call leaves the groups untouched. Integer and date fields share the numeric group.
        /// </summary>
        public void AddNewField (string FieldName)
        {
            try
            {
                if (FieldName == null) throw new Exception("Nothing to add");
                if (this.IfFieldExists(FieldName)) throw new Exception("Field \"" + FieldName + "\" already exists");
                FieldType ft = this.MetaData.GetFieldType(FieldName);
                if (!this.MetaData.IfFieldExists(FieldName)) throw new Exception("Field \"" + FieldName + "\" does not exist in the Meta Data");
                // A type not listed in these cases matches none of them, so the method returns
                // without adding anything.
                switch (ft)
                {
                    case FieldType.TextAttribute: this.TextAtts = TextVector.Append(this.TextAtts, new TextVector(FieldName.ToLower())); break;
                    case FieldType.IntegerAttribute: this.NumAtts = TextVector.Append(this.NumAtts, new TextVector(FieldName.ToLower())); break;
                    case FieldType.DateAttribute: this.NumAtts = TextVector.Append(this.NumAtts, new TextVector(FieldName.ToLower())); break;
                    case FieldType.KeyFigure: this.KeyFigs = TextVector.Append(this.KeyFigs, new TextVector(FieldName.ToLower())); break;

                }


            }
            catch (Exception e)
            {
                // Every error, including those from the checks above, is rethrown with this
                // prefix, so nested calls stack their prefixes.
                throw new Exception("Field cannot be added since : " + e.Message);
            }



        }

        /// <summary>
        /// The static forms check tf1 for null and then delegate to the instance methods.
        /// </summary>
        public static void AddNewField(TableFields tf1,string FieldName)
        {
            if (tf1 == null) throw new Exception("tf1 in input is not defined");
            tf1.AddNewField(FieldName);
        }

        /// <summary>
        /// Registers the lowercase name in the metadata with ftype through AddFieldIfNew, then adds
        /// it to the group the metadata reports. If the second step fails, the metadata keeps the
        /// new entry, as the error text warns.
        /// </summary>
        public void AddNewField(string FieldName, FieldType ftype)
        {
            if (FieldName == null || FieldName == "") throw new Exception("Field Name is not defined");
            if (this.IfFieldExists(FieldName)) throw new Exception("Field \"" + FieldName + "\" already exists");
            if (ftype == FieldType.Undefined) throw new Exception("Defined field types are Text Attribute, Integer Attribute, Date Attribute and Key Figure");
            try
            {

            string f_name = FieldName.ToLower();

            this.metaData.AddFieldIfNew(f_name, ftype);
            this.AddNewField(f_name);
            }

            catch ( Exception e)
            {
                throw new Exception("Field cannot be added since : " + e.Message + " ; MetaData may not be updated. MetaData is always updated before adding the field.");
            }

        }



        /// <summary>
        /// Takes the type as text, lowercases it and parses it with MetaData.ParseFieldType. A type
        /// that cannot be parsed gives Undefined and an error. Errors from the typed overload gain
        /// a second prefix here.
        /// </summary>
        public void AddNewField(string fieldname, string fieldtype)
        {
            if (fieldname == null || fieldname == "") throw new Exception("Field name to add in the table is not specified");
            if (fieldtype == null || fieldtype == "") throw new Exception("Field type to add in the table is not specified");

            try
            {
                string fieldtype_lw = fieldtype.ToLower();
                FieldType ftype = SyleNor.MetaData.ParseFieldType(fieldtype_lw);

                
                if (ftype == FieldType.Undefined) throw new Exception("Field type (\"" + fieldtype + "\") is undefined");
                this.AddNewField(fieldname, ftype);
            }
            catch (Exception e)
            {
                throw new Exception("Field cannot be added since : " + e.Message);
            }
 


        }




        public static void AddNewField(TableFields tf1, string FieldName, FieldType ftype)
        {
            if (tf1 == null) throw new Exception("tf1 in input is not defined");
            tf1.AddNewField(FieldName, ftype);
        }

        public static void AddNewField(TableFields tf1, string fieldname, string fieldtype)
        {
            if (tf1 == null) throw new Exception("tf1 in input is not defined");
            tf1.AddNewField(fieldname, fieldtype);
        }
        
    }

}
