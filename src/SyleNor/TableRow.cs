using System;

namespace SyleNor
{
	/// <summary>
	/// Table row with text attributes, numeric attributes and key figures.
	/// </summary>
	public sealed partial class TableRow
	{
		// One table row is a vector of column names, and a vector of row
		// data units

		// row of table is split into three sections:
		//  1. Text Variables
		//  2. Numeric Variables
		//	3. Key Figures

		private TextVector pvtTextAttributes;
		private TextVector pvtNumericAttributes;
		private TextVector pvtKeyFigures;

		private TextVector pvtTextAttribValues;
		private NumVector pvtNumAttribValues;
		private KeyVector pvtKeyFigValues;
		private MetaData pvtMetaData;

		/// <summary>
		/// Starts with empty name and value vectors and no MetaData assigned.
		/// </summary>
		internal TableRow()
		{
			this.pvtTextAttributes = new TextVector();
			this.pvtNumericAttributes = new TextVector();
			this.pvtKeyFigures = new TextVector();
			this.pvtTextAttribValues = new TextVector();
			this.pvtNumAttribValues = new NumVector();
			this.pvtKeyFigValues = new KeyVector();
			ProtosHelp.TrackUsage(true, false);
		}
		/// <summary>
		/// A row with the fields of tfields and default values: "" for text, 0 for numbers and key
		/// figures. The row keeps copies of the field names and the MetaData of tfields.
		/// </summary>
		internal TableRow(TableFields tfields)
		{
			if (tfields==null) throw new Exception("TableRow: table fields cannot be null");
			this.pvtTextAttributes = new TextVector(tfields.TextAttributes);
			this.pvtNumericAttributes = new TextVector(tfields.NumAttributes);
			this.pvtKeyFigures = new TextVector(tfields.KeyFigures);
			this.pvtTextAttribValues = TextVector.CreateConstantVector(tfields.TextAttributes.nLength);
			this.pvtNumAttribValues = new NumVector(tfields.NumAttributes.nLength);
			this.pvtKeyFigValues = new KeyVector(tfields.KeyFigures.nLength);
			this.pvtMetaData = tfields.metaData;
			ProtosHelp.TrackUsage(true, false);
		}

		/// <summary>
		/// Copies the names and values of trow; only the MetaData object is shared.
		/// </summary>
		internal TableRow(TableRow trow)
		{
			if (trow==null) throw new Exception("TableRow: the row to copy cannot be null");
			this.pvtTextAttributes = new TextVector(trow.pvtTextAttributes);
			this.pvtNumericAttributes = new TextVector(trow.pvtNumericAttributes);
			this.pvtKeyFigures = new TextVector(trow.pvtKeyFigures);
			this.pvtTextAttribValues = new TextVector(trow.pvtTextAttribValues);
			this.pvtNumAttribValues = new NumVector(trow.pvtNumAttribValues);
			this.pvtKeyFigValues = new KeyVector(trow.pvtKeyFigValues);
			this.pvtMetaData = trow.pvtMetaData;
			ProtosHelp.TrackUsage(true, false);
		}

		/// <summary>
		/// A row without fields that belongs to md.
		/// </summary>
		internal TableRow(MetaData md) : this()
		{
			if (md==null) throw new Exception("TableRow: MetaData cannot be null");
			this.pvtMetaData = md;
		}

		/// <summary>
		/// Each value vector must have one value per field of its section in tfields; the row keeps
		/// copies of them.
		/// </summary>
		internal TableRow(TableFields tfields, TextVector TextAttribValues, NumVector NumAttribValues, KeyVector KeyFigValues) : this(tfields)
		{
			TextVector tvals = new TextVector(TextAttribValues);
			NumVector nvals = new NumVector(NumAttribValues);
			KeyVector kvals = new KeyVector(KeyFigValues);
			if (tvals.nLength!=this.pvtTextAttributes.nLength || nvals.nLength!=this.pvtNumericAttributes.nLength || kvals.nLength!=this.pvtKeyFigures.nLength)
				throw new Exception("Data inconsistency - the number of values does not match the number of fields");
			this.pvtTextAttribValues = tvals;
			this.pvtNumAttribValues = nvals;
			this.pvtKeyFigValues = kvals;
		}

		/// <summary>
		/// RowElements hold one value per field in the order of tfields.ColumnNames: a string for a
		/// text attribute, an int for an integer or date attribute, a double for a key figure.
		/// </summary>
		internal TableRow(TableFields tfields, params object[] RowElements) : this(tfields)
		{
			int nElements = (RowElements==null) ? 0 : RowElements.Length;
			if (nElements!=this.FieldCount) throw new Exception("TableRow: the number of elements does not match the number of fields");
			TextVector names = this.ColumnNames;
			for (int i=0; i<nElements; i++)
			{
				this.WriteFieldValue(names[i],RowElements[i]);
			}
		}

		/// <summary>
		/// Create a TableRow with give table fields and values
		/// </summary>
		/// <param name="tfields">Table Field Names of the Table Row</param>
		/// <param name="TextAttribValues">Row Data</param>
		/// <param name="NumAttribValues">Row Data</param>
		/// <param name="KeyFigValues">Row Data</param>

		public static TableRow CreateTableRow(TableFields tfields,TextVector TextAttribValues,NumVector NumAttribValues,KeyVector KeyFigValues) 
		{

			return new TableRow(tfields,TextAttribValues,NumAttribValues,KeyFigValues);

		}

		public static TableRow CreateDefaultTableRow(TableFields tfields)
		{
			return new TableRow(tfields);
		}
		public static TableRow CloneTableRow( TableRow trow)
		{
			return new TableRow(trow);
		}

		/// <summary>
		///  create a table row and sets the value of elements.
		///  We cannot add two different sets of arrays because params has to be last
		///  parameter
		/// </summary>
		/// <param name="tfields"></param>
		/// <param name="RowElements"></param>

		public static TableRow CreateTableRowWithElements(TableFields tfields, params object[] RowElements) 
		{
			return new TableRow(tfields,RowElements);
		}

		// Create an empty TableRow
		public static TableRow CreateEmptyTableRow(MetaData md) 
		{
			try
			{
				return new TableRow(md);
			}
			catch(Exception e)
			{
				// Callers receive a plain Exception whose message carries the inner message with a
				// prefix.
				throw new Exception("Error in CreateEmptyTableRow():"+e.Message);
			}
		}


		/// <summary>
		/// Counts names across all three sections. A row without columns reports 0.
		/// </summary>
		public int FieldCount 
		{
			get 
			{
				if (this==null || this.ColumnNames==null || this.ColumnNames.IsEmpty) return 0; 
				else return this.ColumnNames.nLength; 
			}

		}

		public bool IsEmpty 
		{
			get
			{
				if (this==null || this.ColumnNames==null || this.ColumnNames.IsEmpty) return true;
				else return false;
			}

		}

		
		/// <summary>
		/// Rebuilt from the three name vectors on every access, so each field read or write repeats
		/// this concatenation.
		/// </summary>
		public TextVector ColumnNames
		{
			get 
			{
				return TextVector.AppendVectors(new TextVector[3] {this.TextAttributes, this.NumericAttributes, this.KeyFigures});
			}
		}

		public TextVector TextAttributes
		{
			get 
			{
				return this.pvtTextAttributes;
			}
		}


		public TextVector NumericAttributes
		{
			get 
			{
				return this.pvtNumericAttributes;
			}
		}

		public TextVector KeyFigures
		{
			get 
			{
				return this.pvtKeyFigures;
			}
		}

		public TextVector TextAttribValues
		{
			get 
			{

				return this.pvtTextAttribValues;
			}
		}

		public NumVector NumAttribValues
		{
			get 
			{
				return this.pvtNumAttribValues;
			}
		}

		public KeyVector KeyFigValues
		{
			get 
			{
				return this.pvtKeyFigValues;
			}
		}

		/// <summary>
		/// Compared by reference in the equality checks and in CombineColumns.
		/// </summary>
		public MetaData metaData
		{
			get
			{
				return this.pvtMetaData;
			}
		}




		public TableFields GetTableFields
		{
			get
			{	
				TextVector ta, na, kf;
				this.GetColumnGroups(out ta, out na, out kf);
				return new TableFields(ta,na,kf,metaData);
			}
		}
		
	
		public override string ToString() 
		{
			// An empty row prints as the text "null" rather than an empty string.
			if (this.IsEmpty) return "null";
			string result = "";

			string[] field_names = this.ColumnNames.toArray;
			foreach (string fname in field_names)
			{
				result = result + fname+":"+ this.GetFieldValue(fname).ToString()+" ; ";
			}
			return result;
		}


		/// <summary>
		/// Text and numeric values must match exactly. Key figures may differ by up to
		/// KeyFigTolerance, so 1.0000005 and 1.0 compare equal with the default 0.000001. Values
		/// are looked up by name, so field order only matters through IfIdenticalFields.
		/// </summary>
		public bool IsEqual(TableRow trow2, double KeyFigTolerance=0.000001, bool IgnoreFieldOrder=true)
		{
			TableRow trow1 = this;

			// check if the two rows are the same
			// this is more complicated test for equality unlike ==
			// it tests if the vaulues are the same irrespective of reference 
			// to their memory objects
			if (trow1 == trow2) return true;
			if (trow2 == null) return false;
			// MetaData is compared by reference, so rows built on two separate MetaData instances
			// are never equal even with identical content.
			if (trow1.metaData != trow2.metaData) return false; // different meta data object
			if (trow1.IsEmpty && trow2.IsEmpty) return true;
			if (trow1.IsEmpty || trow2.IsEmpty) return false;
			if (!trow1.IfIdenticalFields(trow2,IgnoreFieldOrder)) return false;
		
		
			// now these are two rows with same column headings
			// now check if the readings for key figs are identically equal and for 
			// text and num they are EXACTLY equal
			TextVector Textfields = trow1.TextAttributes;
			for (int i=0; i<Textfields.nLength; i++)
			{
				// match text attributes
				if (trow1.ReadTextValue(Textfields[i])!=trow2.ReadTextValue(Textfields[i])) return false;
			}

			TextVector Numfields = trow1.NumericAttributes;
			for (int i=0; i<Numfields.nLength; i++)
			{
				// match Numeric attributes
				if(trow1.ReadNumValue(Numfields[i])!=trow2.ReadNumValue(Numfields[i])) return false;
			}

			TextVector Keyfields = trow1.KeyFigures;
			for(int i=0; i<Keyfields.nLength; i++)
			{
				// match key figures within a tolerance
				if (System.Math.Abs(trow1.ReadKeyFigure(Keyfields[i]) - trow2.ReadKeyFigure(Keyfields[i]))>KeyFigTolerance) return false;
			}
			return true;

		}

		/// <summary>
		/// Copies the values of trow into this row. Both rows must share the MetaData object and have
		/// the same fields; with IgnoreFieldOrder the values are matched by name, otherwise the fields
		/// must also come in the same order. Returns false, leaving this row unchanged, if they do
		/// not fit.
		/// </summary>
		internal bool AssignValues(TableRow trow, bool IgnoreFieldOrder)
		{
			if (trow==null || trow.metaData!=this.metaData) return false;
			if (!this.IfIdenticalFields(trow,IgnoreFieldOrder)) return false;
			if (trow==this) return true;

			TableRow source = IgnoreFieldOrder ? trow.ProjectToFields(this.GetTableFields) : trow;
			this.pvtTextAttribValues = new TextVector(source.TextAttribValues);
			this.pvtNumAttribValues = new NumVector(source.NumAttribValues);
			this.pvtKeyFigValues = new KeyVector(source.KeyFigValues);
			return true;
		}

		public TableRow Clone()
		{
			try
			{
				return new TableRow(this);
			}
			catch(Exception ex)
			{
				throw new Exception("Error in Clone():"+ex.Message);
			}
		}



		internal void GetColumnGroups(out TextVector TextAttribFields, out TextVector NumAttribFields, out TextVector KeyFigFields) 
		{
			TextAttribFields = this.TextAttributes;
			NumAttribFields  = this.NumericAttributes;
			KeyFigFields = this.KeyFigures;
		}

		public static void GetFieldNames(TableRow trow, out TextVector TextAttribFields, out TextVector NumAttribFields, out TextVector KeyFigFields) 
		{
			trow.GetColumnGroups(out TextAttribFields,out NumAttribFields,out KeyFigFields);
		}

		/// <summary>
		/// MetaData is not compared here. Each section is compared on its own, so a name that moves
		/// from the text to the numeric section makes the fields differ even when ColumnNames
		/// match.
		/// </summary>
		internal bool IfIdenticalFields(TableRow trow2, bool IgnoreFieldOrder = true)
		{
			try
			{

				// metaData objects are not tested since we are testing for compatibility of two tablerows
				// which are the same by default
				if (this.IsEmpty && trow2.IsEmpty) return true; // two empty row are always same
				// Differing total column counts cannot be equal, which saves the three section
				// comparisons.
				if (this.ColumnNames.nLength!=trow2.ColumnNames.nLength) return false;
		
				TextVector TextFields1,NumFields1,KeyFields1;
				TextVector TextFields2,NumFields2,KeyFields2;

				this.GetColumnGroups(out TextFields1, out NumFields1, out KeyFields1);
				trow2.GetColumnGroups(out TextFields2,out NumFields2, out KeyFields2);
		
				if (TextVector.IsEqual(TextFields1,TextFields2,IgnoreFieldOrder) && 
					TextVector.IsEqual(NumFields1,NumFields2,IgnoreFieldOrder)  &&
					TextVector.IsEqual(KeyFields1,KeyFields2,IgnoreFieldOrder) ) return true;
				else return false;
			}
			catch(Exception ex)
			{
				throw new Exception("Errorf in IfIdenticalFields():"+ex.Message);
			}
		}


		public static bool IfIdenticalFields(TableRow trow1, TableRow trow2, bool IgnoreFieldOrder = true)
		{
			return trow1.IfIdenticalFields(trow2,IgnoreFieldOrder);
		}




		/// <summary>
		/// Unlike IsEqual, key figures here must match exactly with no tolerance.
		/// </summary>
		internal bool HasIdenticalContent(TableRow trow2, bool IgnoreFieldOrder = true)
		{
			try
			{
				if (this == trow2) return true;
				if (trow2 == null) return false;
				if (this.metaData != trow2.metaData) return false; // different meta data object
				if (this.IsEmpty && trow2.IsEmpty) return true;
				if (this.IsEmpty || trow2.IsEmpty) return false;
				if (this.ColumnNames.nLength!=trow2.ColumnNames.nLength) return false;
		
		
				if (!this.IfIdenticalFields(trow2,IgnoreFieldOrder)) return false;

				// With field order significant, identical fields mean identical positions, so the
				// value vectors are compared position by position.
				if (!IgnoreFieldOrder)
				{
					if (TextVector.IsEqual(this.TextAttribValues, trow2.TextAttribValues,false) && 
						NumVector.IsEqual(this.NumAttribValues, trow2.NumAttribValues,false) &&
						KeyVector.IsEqual(this.KeyFigValues, trow2.KeyFigValues,false) ) return true;
					else return false;
				}

					
				TextVector TextFields1,NumFields1,KeyFields1;
				TextVector TextFields2,NumFields2,KeyFields2;
				
				this.GetColumnGroups(out TextFields1, out NumFields1, out KeyFields1);
				trow2.GetColumnGroups(out TextFields2,out NumFields2, out KeyFields2);

				NumVector MappedIndex;
				bool IfPerfectMatch;

				TextVector NewTVals2;
				// Reorders trow2's values into this row's field order so the final comparison can
				// be positional. For fields [a,b] against [b,a], trow2's values are taken as
				// [1],[0]. An empty section has no values to reorder.
				if (!TextFields1.IsEmpty)
				{	

					Vector<string>.MapToIndices(TextFields1,TextFields2, out MappedIndex, out IfPerfectMatch);
					NewTVals2 = TextVector.SelectElements(trow2.TextAttribValues,MappedIndex);
					
				}
				else NewTVals2 = trow2.TextAttribValues;
				
				NumVector NewNVals2;
				if (!NumFields1.IsEmpty)
				{
					Vector<string>.MapToIndices(NumFields1,NumFields2,out MappedIndex, out IfPerfectMatch);
					NewNVals2 = NumVector.SelectElements(trow2.NumAttribValues,MappedIndex);
				}
				else NewNVals2 = trow2.NumAttribValues;

				KeyVector NewKVals2;
				if (!KeyFields1.IsEmpty)
				{
					Vector<string>.MapToIndices(KeyFields1,KeyFields2,out MappedIndex,out  IfPerfectMatch);
					NewKVals2 = KeyVector.SelectElements(trow2.KeyFigValues,MappedIndex);
				}
				else NewKVals2 = trow2.KeyFigValues;

			
				
				// the column names are identical so we need to just check exact match in the values
				if (TextVector.IsEqual(this.TextAttribValues, NewTVals2,false) && 
					NumVector.IsEqual(this.NumAttribValues, NewNVals2,false) &&
					KeyVector.IsEqual(this.KeyFigValues, NewKVals2,false) ) return true;
				
				return false;
		
			}
			catch (Exception ex)
			{
				throw new Exception("Error in ChekcIfEqualExact():"+ex.Message);
			}

		}


		/// <summary>
		/// Two null rows count as equal. A single null is unequal.
		/// </summary>
		public static bool IsEqualExact(TableRow trow1, TableRow trow2, bool IgnoreFieldOrder=true)
		{
			if (trow1==null && trow2==null) return true;
			if (trow1==null || trow2==null) return false;

			return trow1.HasIdenticalContent(trow2,IgnoreFieldOrder);
		}


		public object GetFieldValue(string FieldName)
		{
			if (FieldName==null || FieldName=="") throw new Exception("TableRow.GetFieldValue. FieldName cannot be null or empty string");
			if (this.IsEmpty) throw new Exception("Cannot get value of field in an empty row");
			// Names are lowercased before lookup, so stored field names are expected in lower
			// case.
			FieldName = FieldName.ToLower();
			if (!this.GetTableFields.IfFieldExists(FieldName)) throw new Exception("Trying to get a value from fieldname: '" + FieldName + "' which does not exists");
			object fval = null;

			FieldType ftype = this.metaData.GetFieldType(FieldName);
			switch(ftype)
			{
				case FieldType.TextAttribute:

					fval = TableRow.GetTextAttributeValue(this,FieldName);
					break;
				// Integer and date attributes share the int-valued numeric section, so both read
				// through the same accessor.
				case FieldType.IntegerAttribute:
					fval =TableRow.GetNumAttributeValue(this,FieldName);
					break;
				case FieldType.DateAttribute:
					fval =TableRow.GetNumAttributeValue(this,FieldName);
					break;
				case FieldType.KeyFigure:
					fval = TableRow.GetKeyFigureValue(this,FieldName);
					break;
			}
			return fval;
		}

		public static object GetFieldValue(TableRow trow, string FieldName)
		{
			// Null or empty rows are rejected before the instance lookup runs.
			if (trow==null || trow.IsEmpty) throw new Exception("Cannot get value from empty row");
			return trow.GetFieldValue(FieldName);
		}
		

		// Gets the field type and then calls the appropriate
		// write methods with type casted values to avoid ambiguity in the compiler's selection
		// of overloaded method.
		internal void WriteFieldValue(string FieldName, object FieldValue)
		{
			if (FieldName==null || FieldName=="")
				throw new Exception("Fieldname cannot be empty or NULL");
			if (this.IsEmpty) throw new Exception("Cannot set value of a field in an empty row");
			FieldName = FieldName.ToLower();
			if (!this.GetTableFields.IfFieldExists(FieldName)) throw new Exception("TableRow::SetFieldValue trying to set fieldname: '"+FieldName+"' which does not exists");
			FieldType ftype = this.metaData.GetFieldType(FieldName);
			switch(ftype)
			{
				case FieldType.TextAttribute:
					// The runtime type must match exactly. A boxed long, short or float is
					// rejected for an int or double column rather than converted.
					if (FieldValue.GetType() == typeof(string))
						this.WriteTextValue(FieldName,(string)FieldValue);
					else throw new Exception("TableRow::SetFieldValue - the type of values does not match with the column to be set:"+FieldName);

					break;
				case FieldType.IntegerAttribute:
				case FieldType.DateAttribute:
					if (FieldValue.GetType() == typeof(int))
						this.WriteNumValue(FieldName,(int)FieldValue);
					else throw new Exception("TableRow::SetFieldValue - The type of values does not match with the column to be set:"+FieldName);
					break;
				case FieldType.KeyFigure:
					if (FieldValue.GetType() == typeof(double))
						this.WriteKeyFigure(FieldName,(double)FieldValue);
					else throw new Exception("TableRow::SetFieldValue - The type of values does not match with the column to be set:"+FieldName);
					break;
				// Field types not listed here are ignored without writing or throwing.
				default:
					return;
			}
		}

		public static void SetFieldValue(TableRow trow, string FieldName, object FieldValue)
		{
			if (trow==null || trow.IsEmpty) throw new Exception("Cannot set field value on empty table");
			trow.WriteFieldValue(FieldName,FieldValue);
		}
	

		internal string ReadTextValue(string TextAttribName)
		{
			// indicates if the fieldname is actually found in the table row
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(TextAttribName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();
			// Text values come first in ColumnNames, so the name position is used directly as the
			// value index. Any position at or past the text value count belongs to another section
			// and throws.
			if (Index>this.pvtTextAttribValues.nLength-1) throw new Exception("Data inconsistency - More Columns than data");
			return this.pvtTextAttribValues[Index];
		}

		public static string GetTextAttributeValue(TableRow trow, string TextAttribName)
		{
			return trow.ReadTextValue(TextAttribName);
		}
	
		internal void WriteTextValue(string TextAttribName, string Val)
		{
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(TextAttribName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();

			// check and make sure that the column is actually a text attribute column 
			if (Index>this.pvtTextAttribValues.nLength-1) throw new Exception("Data inconsitency - More Columns than data");

			this.pvtTextAttribValues[Index] = Val;
		}


		public static void SetTextAttributeValue(TableRow trow, string TextAttribName, string Val)
		{
			trow.WriteTextValue(TextAttribName,Val);
		}


		internal int ReadNumValue(string NumAtribName)
		{
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(NumAtribName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();
			// ColumnNames lists text, then numeric, then key figure names, so a numeric column's
			// value index is its position minus the text value count. With 2 text and 3 numeric
			// values, name position 4 maps to NumAttribValues[2]. Positions outside 2..4 belong to
			// another section and throw.
			if (Index<this.pvtTextAttribValues.nLength || Index>this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength-1) throw new Exception("Data inconsitency - More Columns than data");
			return this.pvtNumAttribValues[Index-this.pvtTextAttribValues.nLength];
		}

		public static int GetNumAttributeValue(TableRow trow, string NumAtribName)
		{
			return trow.ReadNumValue(NumAtribName);
		}


		internal void WriteNumValue(string NumAtribName, int Val)
		{
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(NumAtribName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();

			// check and make sure that the column is actually a numeric attribute column 
			if (Index<this.pvtTextAttribValues.nLength || Index>this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength-1) throw new Exception("Data inconsitency - More Columns than data");

			this.pvtNumAttribValues[Index-this.pvtTextAttribValues.nLength] = Val;
		}


		public static void SetNumAttributeValue(TableRow trow, string NumAtribName, int Val)
		{
			trow.WriteNumValue(NumAtribName,Val);
		}
	
		internal double ReadKeyFigure(string KeyFigName)
		{
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(KeyFigName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();

			// Key figures follow text and numeric values. With 2 text, 3 numeric and 2 key values,
			// name position 6 maps to KeyFigValues[1], and only positions 5..6 are accepted.
			if (Index<this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength || Index>this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength+this.pvtKeyFigValues.nLength-1) throw new Exception("Data inconsitency - More Columns than data");
			return this.pvtKeyFigValues[Index-(this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength)];
		}

		public static double GetKeyFigureValue(TableRow trow, string KeyFigName)
		{
			return trow.ReadKeyFigure(KeyFigName);
		}

		internal void WriteKeyFigure(string KeyFigName, double Val)
		{
			bool FieldNameMatch;
			int Index = Vector<string>.FindElementInSet(KeyFigName,this.ColumnNames,out FieldNameMatch);

			if (!FieldNameMatch) throw new Collections2.ColumnNotFoundException();

			// check and make sure that the column is actually a key figure column 
			if (Index<this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength || Index>this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength+this.pvtKeyFigValues.nLength-1) throw new Exception("Data inconsitency - More Columns than data");

			this.pvtKeyFigValues[Index-(this.pvtTextAttribValues.nLength+this.pvtNumAttribValues.nLength)] = Val;
		}


		public static void SetKeyFigureValue(TableRow trow, string KeyFigName, double Val)
		{
			trow.WriteKeyFigure(KeyFigName,Val);
		}

		/// <summary>
		/// The result takes its column order from tfields, because values are selected in the order
		/// MapToIndices returns for tfields.
		/// </summary>
		internal TableRow ProjectToFields(TableFields tfields)
		{
			// returns a subset of the current row's columns, the columns
			// which are not listed are deleted and resulting row is returned
			try
			{	
				if (tfields.metaData!=this.metaData || !Vector<string>.IfV2containsV1(tfields.ColumnNames,this.ColumnNames)) throw new Exception("Subset fields are not subsets of current table row");

				// When the fields already match, a full copy is returned without remapping.
				if (this.GetTableFields.IsEqual(tfields,false))
					return new TableRow(this);

				NumVector TIndices=null;
				NumVector NIndices=null;
				NumVector KIndices=null;
				bool IfPerfectMatch;
				TextVector newTvals = new TextVector();
				NumVector newNvals = new NumVector();
				KeyVector newKvals = new KeyVector();
				// A section absent from tfields stays an empty vector in the result.
				if (!tfields.TextAttributes.IsEmpty)
				{	
					Vector<string>.MapToIndices(tfields.TextAttributes,this.GetTableFields.TextAttributes,out TIndices,out IfPerfectMatch);
					newTvals = TextVector.SelectElements(this.pvtTextAttribValues,TIndices);
				}
				if (!tfields.NumAttributes.IsEmpty)
				{
					Vector<string>.MapToIndices(tfields.NumAttributes,this.GetTableFields.NumAttributes,out NIndices,out IfPerfectMatch);
					newNvals = NumVector.SelectElements(this.pvtNumAttribValues,NIndices);
				}
				if (!tfields.KeyFigures.IsEmpty)
				{
					Vector<string>.MapToIndices(tfields.KeyFigures,this.GetTableFields.KeyFigures,out KIndices,out IfPerfectMatch);
					newKvals = KeyVector.SelectElements(this.pvtKeyFigValues,KIndices);
				}

				return new TableRow(tfields,newTvals,newNvals,newKvals);

				
			}
			catch(Exception ex)
			{
				throw new Exception("Error in DeleteColumns()"+ex.Message);
			}
		}


		/// <summary>
		/// Both rows must share the same MetaData object and no column name. Each section keeps
		/// trow1's names and values before trow2's: text [a] with [b] gives [a,b].
		/// </summary>
		internal static TableRow CombineColumns(TableRow trow1, TableRow trow2)
		{
			try
			{
				if (trow1==null || trow2==null) throw new Exception("trow1 or trow2 cannot be null");
				if (trow1.metaData != trow2.metaData) throw new Exception("Cannot concat two tables which do not have same metaData object");
				// When one side has no columns the other row itself is returned, not a copy, so
				// later writes to the result change that input row.
				if (trow1.ColumnNames.IsEmpty) return trow2;
				if (trow2.ColumnNames.IsEmpty) return trow1;
				if (!TextVector.Intersection(trow1.ColumnNames,trow2.ColumnNames).IsEmpty) throw new Exception("The two tables have some columns in common, cannot Concat");


				TextVector newTvec = TextVector.Append(trow1.TextAttributes, trow2.TextAttributes);
				TextVector newNvec = TextVector.Append(trow1.NumericAttributes, trow2.NumericAttributes);
				TextVector newKvec = TextVector.Append(trow1.KeyFigures,trow2.KeyFigures);

				TableFields newtf = new TableFields(newTvec,newNvec,newKvec,trow1.metaData);
				
				return new TableRow(newtf, 
					TextVector.Append(trow1.TextAttribValues,trow2.TextAttribValues), 
					NumVector.Append(trow1.NumAttribValues,trow2.NumAttribValues), 
					KeyVector.Append(trow1.KeyFigValues,trow2.KeyFigValues));

			}
			catch(Exception e)
			{
				throw new Exception("Error in ConcatTableRows():"+e.Message);
			}

		}

		public static TableRow AppendRowsHorizontally(TableRow row1, TableRow row2)
		{
			return TableRow.CombineColumns(row1,row2);
		}

	}
}
