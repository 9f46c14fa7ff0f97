/*
 * Adds columns to a MatrixTable, fills them from hierarchies, date values, supplied vectors or
 * random numbers, and appends rows; each operation returns a MatrixTable as its result. The public
 * static Insert, Assign and AddRowToTable wrappers check the table and then delegate to internal
 * instance methods. The typed adders build a filled vector and pass it to AppendFieldColumn, whose
 * vector type picks the text, numeric or key store. The hierarchy and date methods first add a
 * column this way and then write each row, while the random assigners replace an existing column
 * through SetFieldValues. Field types and hierarchies come from the shared metaData, which
 * AddDateRelatedAttribute can extend, and most methods rewrap any failure as a plain
 * System.Exception.
 */
using System;
using System.Runtime.CompilerServices;

namespace SyleNor
{
	public  sealed   partial   class   MatrixTable
	{
		/// <summary>
		/// Fills a new text column named fieldName from hierarchy data. The name must be a text
		/// attribute in the metadata, sit in exactly one hierarchy but not at its last level, and
		/// not yet be a column. The first later level that is a text column here becomes the
		/// source. Each row's source value is looked up in that hierarchy's matrix and the mapped
		/// value is written; rows with no mapping keep valueNotFound.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable BuildTextFromHierarchy(string fieldName, string valueNotFound = "NOT FOUND")
		{
			try
			{
				// This empty table is only a placeholder; it is replaced by the AddTextColumn
				// result before any row is written.
				MatrixTable result = new MatrixTable ();
				if (fieldName == null || fieldName == "")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(159938));
				}
				FieldType fieldType = metaData.GetFieldType (fieldName);
				if (fieldType != FieldType.TextAttribute)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(160102) + fieldName + MessageCatalog.MessageLookup.GetString(160216));
				}
				TextVector textFields;
				TextVector numFields;
				TextVector keyFields;
				// Only the text field list is used, to reject a table with no text columns, since
				// the source column must be a text attribute.
				GetFieldNames (out textFields, out numFields, out keyFields);
				if (textFields.IsEmpty)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(160280));
				}
				// Uses the table's own field lookup, unlike the metadata lookup above: any type
				// other than Undefined means the name is already a column here, which throws.
				if (this.GetFieldType(fieldName) != FieldType.Undefined)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(160458));
				}
				NumVector hierarchyIndices;
				NumVector levelIndices;
				string hierarchyInfo;
				// hierarchyIndices lists the hierarchies that contain the name and levelIndices
				// gives its position in each, in matching order; only element 0 of each is read
				// below.
				bool found=MetaData.FindInHierarchies(fieldName, metaData.HierarchyFields, out hierarchyIndices, out levelIndices, out hierarchyInfo);
				if (found==false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(160656) + fieldName + MessageCatalog.MessageLookup.GetString(160772));
				}
				// A name found in two or more hierarchies would leave the source ambiguous, so
				// only a single match is accepted.
				if (hierarchyIndices.nLength > 1)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(160896) + fieldName + MessageCatalog.MessageLookup.GetString(161120));
				}
				// At the last level there is no later level to search for a source, so the call
				// stops here.
				if (levelIndices[0] == metaData.HierarchyFields[hierarchyIndices[0]].nLength - 1)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(161212) + fieldName + MessageCatalog.MessageLookup.GetString(161288));
				}
				TextVector hierarchy=metaData.HierarchyFields[hierarchyIndices[0]];
				int level=levelIndices[0];
				bool sourceFound=false;
				string sourceField="";
				int sourceLevel=0;
				// Searches only the levels after the target, in order, and stops at the first hit.
				// For a hierarchy of three names with the target at level 0, level 1 is tried
				// first; if it is not a text column in this table, level 2 is tried and
				// sourceLevel becomes 2.
				for (int k=level+1; k < hierarchy.nLength; ++k)
				{
					if (GetFieldType(hierarchy[k])==FieldType.TextAttribute)
					{
						sourceField=hierarchy[k];
						sourceLevel=k;
						sourceFound=true;
						break;
					}
				}
				if (sourceFound==false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(161360) + fieldName + MessageCatalog.MessageLookup.GetString(161478));
				}
				// The new column starts with valueNotFound in every row, so rows whose lookup
				// fails below keep that text.
				result=AddTextColumn(fieldName, valueNotFound);
				TextMatrix hierarchyMatrix=metaData.HierarchyMatrices[hierarchyIndices[0]];
				string sourceValue;
				string relatedValue;
				// Reads from result rather than this, because result is the table being returned
				// with the new column; its source column holds the same row values.
				for (int row=0; row < result.RowCount; ++row)
				{
					sourceValue=result.GetTextAttribValue(sourceField, row);
					// Maps a value at sourceLevel to its counterpart at level in the hierarchy
					// matrix; null means no mapping and leaves the fill value in place.
					relatedValue=MetaData.FindMappedValue(hierarchyMatrix, sourceLevel, level, sourceValue);
					if (relatedValue!=null)
					{
						result.WriteTextAttrib(fieldName, row, relatedValue);
					}
				}
				return result;
			}
			catch (System.Exception ex)
			{
				// Every failure, including the validation throws above, is rewrapped as a plain
				// System.Exception whose text embeds the inner message; the inner exception object
				// and its type are not kept.
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(161528) + ex.Message + MessageCatalog.MessageLookup.GetString(161604));
			}
		}
		/// <summary>
		/// Does the same hierarchy lookup as BuildTextFromHierarchy, extended to integer and date
		/// attributes. A text target gets a text column filled with valueNotFoundText, and any
		/// other target gets a numeric column filled with valueNotFoundNum. The source may be any
		/// column present in the table, not only a text one. The target must exist in the metadata
		/// but not yet in the table.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddHierarchicalAttribute(string fieldName, string valueNotFoundText = "NOT FOUND", int valueNotFoundNum = 0)
		{
			try
			{
				MatrixTable result=new MatrixTable ();
				if (fieldName == null || fieldName == "")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(161610));
				}
				if (HasField(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(161804));
				}
				MetaData meta=metaData;
				if (!meta.IfFieldExists(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(162006) + fieldName + MessageCatalog.MessageLookup.GetString(162144));
				}
				FieldType fieldType=meta.GetFieldType(fieldName);
				if (fieldType != FieldType.TextAttribute && fieldType != FieldType.IntegerAttribute && fieldType !=FieldType.DateAttribute)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(162202) + fieldName + MessageCatalog.MessageLookup.GetString(162340));
				}
				// Rejects a table that has neither text nor numeric attribute columns.
				if (textAttributeFields.IsEmpty && NumAttributeFields.IsEmpty)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(162420));
				}
				NumVector hierarchyIndices;
				NumVector levelIndices;
				string hierarchyInfo;
				TextVector[] hierarchies=metaData.HierarchyFields;
				bool found=MetaData.FindInHierarchies(fieldName, hierarchies, out hierarchyIndices, out levelIndices, out hierarchyInfo);
				if (found == false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(162648) + fieldName + MessageCatalog.MessageLookup.GetString(162788));
				}
				if (hierarchyIndices.nLength > 1)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(162912) + fieldName + MessageCatalog.MessageLookup.GetString(163144));
				}
				if (levelIndices[0] == hierarchies[hierarchyIndices[0]].nLength - 1)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(163236) + fieldName + MessageCatalog.MessageLookup.GetString(163340));
				}
				TextVector hierarchy=hierarchies[hierarchyIndices[0]];
				int level=levelIndices[0];
				bool sourceFound=false;
				string sourceField="";
				int sourceLevel=0;
				// Unlike the text-only version, any existing column qualifies as the source,
				// whatever its type.
				for (int k=level + 1; k < hierarchy.nLength; ++k)
				{
					if (HasField(hierarchy[k]))
					{
						sourceField=hierarchy[k];
						sourceLevel=k;
						sourceFound=true;
						break;
					}
				}
				if (sourceFound == false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(163412) + fieldName + MessageCatalog.MessageLookup.GetString(163558));
				}
				// Integer and date targets both go into the numeric store, so one else branch
				// serves them.
				if (fieldType==FieldType.TextAttribute)
				{
					result=AddTextColumn(fieldName, valueNotFoundText);
				}
				else
				{
					result=AddNumColumn(fieldName, valueNotFoundNum);
				}
				TextMatrix hierarchyMatrix=metaData.HierarchyMatrices[hierarchyIndices[0]];
				for (int row=0; row < result.RowCount; ++row)
				{
					string sourceValue;
					string relatedValue;
					// The hierarchy matrix holds text, so a numeric source value is turned into
					// its string form before lookup; for example, 42 is looked up as "42".
					if (meta.GetFieldType(sourceField)==FieldType.TextAttribute)
					{
						sourceValue=result.GetTextAttribValue(sourceField, row);
					}
					else
					{
						sourceValue=result.GetNumAttribValue(sourceField, row).ToString();
					}
					relatedValue=MetaData.FindMappedValue(hierarchyMatrix, sourceLevel, level, sourceValue);
					if (relatedValue != null)
					{
						if (fieldType == FieldType.TextAttribute)
						{
							result.WriteTextAttrib(fieldName, row, relatedValue);
						}
						else
						{
							// A mapped text such as "7" is written as 7. Text that is not a valid
							// integer makes Convert.ToInt32 throw, and the catch below rewraps it.
							result.WriteNumAttrib(fieldName, row, System.Convert.ToInt32(relatedValue));
						}
					}
				}
				return result;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(163608) + ex.Message);
			}
		}
		/// <summary>
		/// Public entry point: rejects a null or empty table, then delegates with the same
		/// arguments.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertHierarchicallyRelatedAttribute(MatrixTable Tbl, string RelatedAttribute, string ValueNotFoundText = "NOT FOUND", int ValueNotFoundNum = 0)
		{
			if (Tbl == null || Tbl.IsEmpty)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(163714));
			}
			return Tbl.AddHierarchicalAttribute(RelatedAttribute, ValueNotFoundText, ValueNotFoundNum);
		}
		/// <summary>
		/// Writes one integer per row into relatedField, derived from the date column by the
		/// DateFunctions helper that matches relation. The date field must be a column of type
		/// DateAttribute. relatedField is registered in the shared metadata as an integer attribute
		/// if needed, and an existing column of that name is overwritten rather than rejected.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddDateRelatedAttribute(string dateField, string relatedField, DateRelation relation)
		{
			try
			{
				if (dateField==null || dateField=="")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(163872));
				}
				if (relatedField == null || relatedField == "")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(164032));
				}
				if (HasField(dateField) == false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(164212) + dateField + MessageCatalog.MessageLookup.GetString(164316));
				}
				MetaData meta=metaData;
				if (meta.GetFieldType(dateField) != FieldType.DateAttribute)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(164368) + dateField + MessageCatalog.MessageLookup.GetString(164472));
				}
				// Changes the shared metadata before any table data is touched. If the name still
				// has a type other than integer after this call, the check below throws.
				meta.AddFieldIfNew(relatedField, FieldType.IntegerAttribute);
				if (meta.GetFieldType(relatedField) != FieldType.IntegerAttribute)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(164570) + relatedField + MessageCatalog.MessageLookup.GetString(164694));
				}
				// Rows are written into a clone, so the loop below writes to the clone's data
				// rather than to this table's.
				MatrixTable table=CloneTable(this);
				// HasField checks this table, which the clone matches column for column; when the
				// column is already present it is reused as it is.
				if (HasField(relatedField)==false)
				{
					table=table.AddNumColumn(relatedField, 0);
				}
				int value=0;
				for (int row=0; row < table.RowCount; ++row)
				{
					// The date column is read as its stored number and passed unchanged to the
					// DateFunctions helper for the chosen relation.
					switch (relation)
					{
					case DateRelation.DayOfWeek:
						value=DateFunctions.WeekDay(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.DayOfMonth:
						value=DateFunctions.DayOfMonth(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.DayOfQuarter:
						value=DateFunctions.DayOfQuarter(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.DayOfYear:
						value=DateFunctions.DayOfYear(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.Month:
						value=DateFunctions.Month(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.Quarter:
						value=DateFunctions.Quarter(table.GetNumAttribValue(dateField, row));
						break;
					case DateRelation.Year:
						value=DateFunctions.Year(table.GetNumAttribValue(dateField, row));
						break;
					}
					// Written on every row, so an existing related column is fully replaced.
					table.WriteNumAttrib(relatedField, row, value);
				}
				return table;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(164794) + ex.Message);
			}
		}
		/// <summary>
		/// Public entry point for date relations; a null or empty table throws before delegating.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertDateRelatedAttribute(MatrixTable Tbl, string DateField, string RelatedNumAttribute, DateRelation DateRelOption)
		{
			if (Tbl == null || Tbl.IsEmpty)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(164880));
			}
			return Tbl.AddDateRelatedAttribute(DateField, RelatedNumAttribute, DateRelOption);
		}
		/// <summary>
		/// Returns a copy of this table with every row of an existing column replaced by
		/// FieldValues. The concrete vector type decides which store is written: a TextVector goes
		/// to textData, a NumVector to numData and a KeyVector to keyData. The field name is looked
		/// up only in that group's name list.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable SetFieldValues<T>(string fieldName, Vector<T> FieldValues)
		{
			try
			{
				if (fieldName == null || fieldName == "")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165018));
				}
				if (FieldValues == null || FieldValues.IsEmpty)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165162));
				}
				// The length check runs before the empty check, but an empty table is rejected
				// either way. It throws EmptyTableException, which the catch turns into a plain
				// exception.
				if (IsEmpty == false && FieldValues.nLength != RowCount)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165310));
				}
				if (IsEmpty == true)
				{
					throw new EmptyErrors.EmptyTableException();
				}
				if (HasField(fieldName) == false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165530) + fieldName + MessageCatalog.MessageLookup.GetString(165622));
				}
				TextVector textFields;
				TextVector numFields;
				TextVector keyFields;
				GetFieldNames (out textFields, out numFields, out keyFields);
				// Writes go into the copy made by the copy constructor, so the returned table
				// carries the new values.
				MatrixTable table=new MatrixTable (this);
				bool found;
				if ((FieldValues as TextVector) != null)
				{
					// The name's position in the text field list is used as the column index into
					// textData.
					int textCol=Vector<string>.FindElementInSet<string>(fieldName, textFields, out found);
					for (int row = 0; row < table.RowCount; row++)
					{
						table.textData[row , textCol] = (FieldValues as TextVector)[row];
					}
				}
				if ((FieldValues as NumVector) != null)
				{
					int numCol=Vector<string>.FindElementInSet<string>(fieldName, numFields, out found);
					for (int row = 0; row < table.RowCount; row++)
					{
						table.numData[row , numCol] = (FieldValues as NumVector)[row];
					}
				}
				if ((FieldValues as KeyVector) != null)
				{
					int keyCol=Vector<string>.FindElementInSet<string>(fieldName, keyFields, out found);
					for (int row = 0; row < table.RowCount; row++)
					{
						table.keyData[row , keyCol] = (FieldValues as KeyVector)[row];
					}
				}
				return table;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(165672) + ex.Message);
			}
		}
		/// <summary>
		/// Adds a new column holding FieldValues, and the vector type decides whether it becomes a
		/// text, numeric or key column. The field must exist in the metadata. On a non-empty table
		/// the field must not already be a column, and it must have one value per row.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AppendFieldColumn<T>(string fieldName, Vector<T> FieldValues)
		{
			try
			{
				if (fieldName==null || fieldName=="")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165742));
				}
				if (FieldValues==null || FieldValues.IsEmpty)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(165880));
				}
				if (IsEmpty==false && FieldValues.nLength != RowCount)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166022));
				}
				if (!metaData.IfFieldExists(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166236) + fieldName + MessageCatalog.MessageLookup.GetString(166310));
				}
				TableFields textOnlyFields;
				TableFields numOnlyFields;
				TableFields keyOnlyFields;
				// An empty table has no rows to match, so a one-column table is built straight
				// from the values, with any number of rows; the duplicate-name check below is not
				// reached on this path.
				if (IsEmpty==true)
				{
					if ((FieldValues as TextVector) != null)
					{
						// TableFields takes the text, numeric and key name lists in that order;
						// here only the text list holds the name.
						textOnlyFields=new TableFields(new TextVector(fieldName, new string[0]), new TextVector(), new TextVector(), metaData);
						// ColByCol here, like RowByRow in AppendRow, sets the orientation of the
						// one-dimensional matrix built from the vector.
						return new MatrixTable(textOnlyFields , TextVector.VectorToOneDimMatrix((FieldValues as TextVector), RowColDirection.ColByCol) , new NumMatrix() , new KeyMatrix() );
					}
					else if ((FieldValues as NumVector) != null)
					{
						numOnlyFields=new TableFields(new TextVector(), new TextVector(fieldName, new string[0]), new TextVector(), metaData);
						return new MatrixTable(numOnlyFields , new TextMatrix() , NumVector.VectorToOneDimMatrix((FieldValues as NumVector), RowColDirection.ColByCol) , new KeyMatrix() );
					}
					else if ((FieldValues as KeyVector) != null)
					{
						keyOnlyFields=new TableFields(new TextVector(), new TextVector(), new TextVector(fieldName, new string[0]), metaData);
						return new MatrixTable(keyOnlyFields , new TextMatrix() , new NumMatrix() , KeyVector.VectorToOneDimMatrix((FieldValues as KeyVector), RowColDirection.ColByCol) );
					}
				}
				if (HasField(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166376) + fieldName + MessageCatalog.MessageLookup.GetString(166438));
				}
				TextVector textFields;
				TextVector numFields;
				TextVector keyFields;
				GetFieldNames (out textFields, out numFields, out keyFields);
				MatrixTable result=new MatrixTable ();
				TableFields textColumnFields;
				// The new column is wrapped in its own MatrixTable, with empty matrices for the
				// other two stores, and joined to this table by AppendColumns, whose result is
				// returned.
				if ((FieldValues as TextVector) != null)
				{
					textColumnFields=new TableFields(new TextVector(fieldName, new string[0]), new TextVector(), new TextVector(), metaData);
					result=AppendColumns(new MatrixTable(textColumnFields, TextVector.VectorToOneDimMatrix((FieldValues as TextVector), RowColDirection.ColByCol), new NumMatrix(), new KeyMatrix()));
				}
				TableFields numColumnFields;
				if ((FieldValues as NumVector) != null)
				{
					numColumnFields=new TableFields(new TextVector(), new TextVector(fieldName, new string[0]), new TextVector(), metaData);
					result=AppendColumns(new MatrixTable(numColumnFields, new TextMatrix(), NumVector.VectorToOneDimMatrix((FieldValues as NumVector), RowColDirection.ColByCol), new KeyMatrix()));
				}
				TableFields keyColumnFields;
				if ((FieldValues as KeyVector) != null)
				{
					keyColumnFields=new TableFields(new TextVector(), new TextVector(), new TextVector(fieldName, new string[0]), metaData);
					result=AppendColumns(new MatrixTable(keyColumnFields, new TextMatrix(), new NumMatrix(), KeyVector.VectorToOneDimMatrix((FieldValues as KeyVector), RowColDirection.ColByCol)));
				}
				return result;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(166530) + ex.Message);
			}
		}
		/// <summary>
		/// Builds a text vector of RowCount elements, sets each element to fillValue unless it is
		/// null, and appends the vector through AppendFieldColumn, so the same metadata and
		/// duplicate checks apply. With a null fill the vector is passed on as constructed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddTextColumn(string fieldName, string fillValue = null)
		{
			TextVector values=new TextVector(RowCount);
			if (fillValue != null)
			{
				for (int row=0; row < RowCount; ++row)
				{
					values[row]=fillValue;
				}
			}
			return this.AppendFieldColumn(fieldName, values);
		}
		/// <summary>
		/// Three-argument overload for a text fill. A call with a string third argument binds here
		/// rather than to the five-argument overload, because C# prefers the candidate that needs
		/// no default parameters. No null check is made on Tbl.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertNewColumn(MatrixTable Tbl, string FieldName, string FillAllValue)
		{
			return Tbl.AddTextColumn(FieldName, FillAllValue);
		}
		/// <summary>
		/// Numeric counterpart of AddTextColumn. A zero fill skips the loop, so the vector is
		/// appended as the NumVector constructor left it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddNumColumn(string fieldName, int fillValue = 0)
		{
			NumVector values=new NumVector(RowCount);
			if (fillValue != 0)
			{
				for (int row=0; row < RowCount; ++row)
				{
					values[row]=fillValue;
				}
			}
			return this.AppendFieldColumn(fieldName, values);
		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertNewColumn(MatrixTable Tbl, string FieldName, int FillAllValue)
		{
			return Tbl.AddNumColumn(FieldName, FillAllValue);
		}
		/// <summary>
		/// Key counterpart of AddTextColumn, with a double fill; a zero fill again skips the loop.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddKeyColumn(string fieldName, double fillValue = 0)
		{
			KeyVector values=new KeyVector(RowCount);
			if (fillValue != 0)
			{
				for (int row=0; row < RowCount; ++row)
				{
					values[row]=fillValue;
				}
			}
			return this.AppendFieldColumn(fieldName, values);
		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertNewColumn(MatrixTable Tbl, string FieldName, double FillAllValue)
		{
			return Tbl.AddKeyColumn(FieldName, FillAllValue);
		}
		/// <summary>
		/// Picks the column kind from the name's metadata type: text attributes get fillText,
		/// integer and date attributes get fillNum, and key figures get fillKey. The name is
		/// lower-cased first, so both checks and the new column use that form; for example,
		/// "Region" is added as "region". A type not listed in the switch returns the empty table
		/// created before it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AddColumnOfFieldType(string fieldName, string fillText = "", int fillNum = 0, double fillKey = 0)
		{
			try
			{
				if (fieldName == null || fieldName == "")
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166594));
				}
				fieldName=fieldName.ToLower();
				// Checks the table's own fields through tableFields first; a name already present
				// in the table is rejected before the metadata is consulted.
				if (tableFields.IfFieldExists(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166732) + fieldName + MessageCatalog.MessageLookup.GetString(166806));
				}
				if (!metaData.IfFieldExists(fieldName))
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(166862) + fieldName + MessageCatalog.MessageLookup.GetString(166936));
				}
				MetaData meta=metaData;
				FieldType fieldType=meta.GetFieldType(fieldName);
				MatrixTable result=new MatrixTable();
				switch (fieldType)
				{
				case FieldType.TextAttribute:
					result=this.AddTextColumn(fieldName, fillText);
					break;
				case FieldType.IntegerAttribute:
				case FieldType.DateAttribute:
					result=this.AddNumColumn(fieldName, fillNum);
					break;
				case FieldType.KeyFigure:
					result=this.AddKeyColumn(fieldName, fillKey);
					break;
				}
				return result;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(167002) + ex.Message + MessageCatalog.MessageLookup.GetString(167064));
			}
		}
		/// <summary>
		/// Type-driven overload. Unlike the three typed overloads, it rejects a null, empty or
		/// zero-row table before delegating.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable InsertNewColumn(MatrixTable Tbl, string FieldName, string FillAllValueText = "", int FillAllValueNum = 0, double FillAllValueKey = 0)
		{
			if (Tbl == null || Tbl.IsEmpty || Tbl.RowCount == 0)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(167070));
			}
			return Tbl.AddColumnOfFieldType(FieldName, FillAllValueText, FillAllValueNum, FillAllValueKey);
		}
		/// <summary>
		/// Replaces a key-figure column with random values between lowerLimit and upperLimit,
		/// generated by KeyVector.CreateRandomVector_B from randomSeed, and returns the result of
		/// SetFieldValues. Equal limits are allowed, but reversed limits throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AssignRandomKeyValues(string fieldName, double lowerLimit, double upperLimit, int randomSeed = 100)
		{
			try
			{
				if (metaData.GetFieldType(fieldName) != FieldType.KeyFigure)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(167186) + fieldName + MessageCatalog.MessageLookup.GetString(167292));
				}
				if (HasField(fieldName)==false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(167350) + fieldName + MessageCatalog.MessageLookup.GetString(167456));
				}
				if (lowerLimit > upperLimit)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(167520));
				}
				// A zero-row table yields a copy without generating values, because SetFieldValues
				// rejects empty tables and empty value vectors.
				if (RowCount==0)
				{
					return new MatrixTable(this);
				}
				// The seed is passed straight through, so calls that omit it all pass the default
				// of 100.
				KeyVector randomValues=KeyVector.CreateRandomVector_B(RowCount, randomSeed , lowerLimit, upperLimit);
				return this.SetFieldValues(fieldName, randomValues);
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(167678) + ex.Message);
			}
		}
		/// <summary>
		/// Public wrapper for key figures; double limits select this overload over the integer one.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable AssignRandomValues(MatrixTable Tbl, string KeyFigure, double LowerLimit, double UpperLimit, int nRandomSeed = 100)
		{
			if (Tbl == null || Tbl.IsEmpty)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(167748));
			}
			return Tbl.AssignRandomKeyValues(KeyFigure, LowerLimit, UpperLimit, nRandomSeed);
		}
		/// <summary>
		/// Integer and date counterpart: the range is built by NumValueRange.CreateRange and passed
		/// to NumVector.CreateRandomVector, and the same limit and zero-row rules apply.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AssignRandomNumValues(string fieldName, int lowerLimit, int upperLimit, int randomSeed = 100)
		{
			try
			{
				if (metaData.GetFieldType(fieldName) != FieldType.IntegerAttribute && metaData.GetFieldType(fieldName) != FieldType.DateAttribute)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(167870) + fieldName + MessageCatalog.MessageLookup.GetString(167990));
				}
				if (HasField(fieldName) == false)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(168048) + fieldName + MessageCatalog.MessageLookup.GetString(168168));
				}
				if (lowerLimit > upperLimit)
				{
					throw new System.Exception(MessageCatalog.MessageLookup.GetString(168232));
				}
				if (RowCount==0)
				{
					return new MatrixTable(this);
				}
				NumVector randomValues=NumVector.CreateRandomVector(RowCount, randomSeed , NumValueRange.CreateRange(lowerLimit, upperLimit));
				return this.SetFieldValues(fieldName, randomValues);
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(168390) + ex.Message);
			}
		}
		/// <summary>
		/// Public wrapper for integer and date attributes; int limits select this overload, while
		/// double limits select the key-figure version.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable AssignRandomValues(MatrixTable Tbl, string NumAttribute, int LowerLimit, int UpperLimit, int nRandomSeed = 100)
		{
			if (Tbl == null || Tbl.IsEmpty)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(168460));
			}
			return Tbl.AssignRandomNumValues(NumAttribute, LowerLimit, UpperLimit, nRandomSeed);
		}
		/// <summary>
		/// Returns a table with one more row, built from row. The row's fields must equal this
		/// table's fields under IsEqual, with its second argument true. The row is then projected
		/// onto tableFields, and each of its three value vectors becomes a one-row matrix stacked
		/// beneath the matching data matrix.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal MatrixTable AppendRow(TableRow row)
		{
			if (tableFields.IsEqual(row.GetTableFields, true) == false)
			{
				throw new System.Exception(MessageCatalog.MessageLookup.GetString(168582));
			}
			TableRow projectedRow=row.ProjectToFields(tableFields);
			TextMatrix newTextData=TextMatrix.AppendMatrix(textData , TextVector.VectorToOneDimMatrix(projectedRow.TextAttribValues, RowColDirection.RowByRow), MatrixAlignment.nVertical);
			NumMatrix newNumData=NumMatrix.AppendMatrix(numData , NumVector.VectorToOneDimMatrix(projectedRow.NumAttribValues, RowColDirection.RowByRow), MatrixAlignment.nVertical);
			KeyMatrix newKeyData=KeyMatrix.AppendMatrix(keyData , KeyVector.VectorToOneDimMatrix(projectedRow.KeyFigValues, RowColDirection.RowByRow), MatrixAlignment.nVertical);
			// The new table reuses this table's tableFields object together with the three
			// extended matrices.
			return new MatrixTable(tableFields, newTextData, newNumData, newKeyData);
		}
		/// <summary>
		/// Public wrapper with no null check, so Tbl must not be null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static MatrixTable AddRowToTable(MatrixTable Tbl, TableRow trow)
		{
			return Tbl.AppendRow(trow);
		}
	}
}
