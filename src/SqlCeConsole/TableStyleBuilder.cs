/*
 * Builds DataGrid table styles whose column styles are chosen by data type, either from a table's
 * SQL type names or from a rowset's OLE DB type codes. Numbers are right-aligned, money gets
 * currency format, dates general format, bits check boxes, and anything else a left-aligned text
 * box; the helpers set mapping name and header to the column name.
 */
using System;
using System.Windows.Forms;


using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	public class TableStyleBuilder
	{
		/// <summary>
		/// Maps by SQL type name; names not listed, e.g. nvarchar, fall to a text column. The
		/// mapping name is the table name, so the style only applies to a DataTable of that name.
		/// </summary>
		public static DataGridTableStyle Build(SqlCeTable table)
		{
			DataGridTableStyle	tableStyle;
			
			tableStyle = new DataGridTableStyle();
			tableStyle.MappingName = table.Name;
			
			foreach (SqlCeColumn col in table.Columns)
			{
				DataGridColumnStyle gridCol = null;
				string sqlType = col.Type.SqlTypeName;
				switch( sqlType )
				{
					case "bit":
						gridCol = BoolColumn(col.Name);
						break;

					case "real":
					case "float":
					case "int":
					case "tinyint":
					case "smallint":
					case "bigint":
					case "numeric":
						gridCol = NumericColumn(col.Name);
						break;

					case "image":
					case "binary":
					case "varbinary":
						gridCol = TextColumn(col.Name);
						// Binary data is shown as text but cannot be edited in the grid.
						gridCol.ReadOnly = true;
						break;

					case "money":
						gridCol = CurrencyColumn(col.Name);
						break;

					case "datetime":
						gridCol = DateTimeColumn(col.Name);
						break;

					default:
						gridCol = TextColumn(col.Name);
						break;
				}
				tableStyle.GridColumnStyles.Add(gridCol);
			}
			return tableStyle;
		}
		
		/// <summary>
		/// Maps by OLE DB type code; types not listed, such as UI1, DECIMAL or WSTR, become text
		/// columns, and binary ones stay editable here.
		/// </summary>
		public static DataGridTableStyle Build(SqlCeRowset rowset, string strMapName)
		{
			DataGridTableStyle	tableStyle;
			int			rstRow;
			int			rstCol = 0;
			int			rstColCount;

			tableStyle = new DataGridTableStyle();
	
			rstColCount= rowset.Columns.Count;
			tableStyle.MappingName = strMapName;

			if (rowset.HasBookmark)
			{
				rstCol = 1;
			}
			else
			{
				rstCol = 0;
			}
			// The loop index is shifted by the bookmark offset and shifted back when indexing, so
			// columns 0 to Count-1 are read either way; with a bookmark and 3 columns, rstRow runs
			// 1 to 3 and reads indexes 0 to 2.
			for(rstRow=rstCol;rstRow<rstColCount+rstCol;rstRow++)
			{
				SqlCeColumn column = rowset.Columns[rstRow-rstCol];
				switch(column.Type.OleDbType)
				{
					case OleDbType.I2:
					case OleDbType.I4:
					case OleDbType.R4:
					case OleDbType.R8:
					case OleDbType.I1:
					case OleDbType.I8:
					case OleDbType.NUMERIC:
						tableStyle.GridColumnStyles.Add(NumericColumn(column.Name));
						break;
					case OleDbType.BOOL:
						tableStyle.GridColumnStyles.Add(BoolColumn(column.Name));
						break;
					case OleDbType.DBTIMESTAMP:
						tableStyle.GridColumnStyles.Add(DateTimeColumn(column.Name));
						break;
					case OleDbType.CY:
						tableStyle.GridColumnStyles.Add(CurrencyColumn(column.Name));
						break;
					default:	
						tableStyle.GridColumnStyles.Add(TextColumn(column.Name));
						break;
				}
			}
			return tableStyle;
		}
			
		private static DataGridTextBoxColumn TextColumn(string strName)
		{
			DataGridTextBoxColumn result;
			
			result = new DataGridTextBoxColumn();
			result.MappingName = strName;
			result.HeaderText = strName;
			result.Alignment = HorizontalAlignment.Left;
			return result;
		}
			
		private static DataGridTextBoxColumn NumericColumn(string strName)
		{
			DataGridTextBoxColumn	result;
			
			result = new DataGridTextBoxColumn();
			result.MappingName = strName;
			result.HeaderText = strName;
			result.Alignment = HorizontalAlignment.Right;
			return result;
		}

		private static DataGridTextBoxColumn CurrencyColumn(string strName)
		{
			DataGridTextBoxColumn	result;
			
			result = NumericColumn(strName);
			// Format C shows the value as currency in the current culture.
			result.Format = "C";
			return result;
		}
			
		private static DataGridTextBoxColumn DateTimeColumn(string strName)
		{
			DataGridTextBoxColumn	result;
			
			result = new DataGridTextBoxColumn();
			result.MappingName = strName;
			result.HeaderText = strName;
			result.Alignment = HorizontalAlignment.Left;
			result.Format = "g";
			return result;
		}
			
		private static DataGridBoolColumn BoolColumn(string strName)
		{
			DataGridBoolColumn		result;
			
			result = new DataGridBoolColumn();
			result.MappingName = strName;
			result.HeaderText = strName;
			result.Alignment = HorizontalAlignment.Center;
			return result;
		}
	}
}
