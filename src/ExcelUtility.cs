/*
 * Converts between .xls workbooks built with NPOI's HSSF model and in-memory data. DataTables,
 * JSON row sets and typed lists are exported into MemoryStreams or a file, and .xls files or
 * streams are read back into DataTables of strings. The JSON-driven exporters share one column
 * description: an array of objects with title, field and formatter keys. Each non-empty value goes
 * through ClearTag for the "tag" formatter, or through GetFormatterValue for any other formatter.
 * Every exporter writes its workbook into a new MemoryStream and rewinds it before returning it.
 * The importers read one sheet, take column names from a header row and copy each cell's text by
 * column index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Net;
using System.Text.RegularExpressions;
using MelvoZa.Form.Core.Api.Model;

namespace MelvoZa.Form.Core
{
    public class ExcelUtility
    {
        /// <summary>
    /// 导出数据表的时候按照数据管理的格式显示字段的数据格式
    /// </summary>
    /// <param name="fieldJson"></param>
    /// <param name="sourceTable"></param>
    /// <returns></returns>
        public static MemoryStream ExportDataTableToExcel(string fieldJson, DataTable sourceTable)
        {
            // Every element must be an object with "title", "field" and "formatter" keys, because
            // a missing key gives null and the ToString calls below then throw.
            JArray fieldArray = JArray.Parse(fieldJson);
            HSSFWorkbook workbook = new HSSFWorkbook();
            MemoryStream ms = new MemoryStream();
            int totalCount = sourceTable.Rows.Count;
            int sheetCount = 1;
            #region 表头及样式
            // This is the sheet row the next data row is written to. Row 0 of every sheet holds
            // the header, so data starts at 1.
            int mysheetRowIndex = 1;
            ISheet sheet = workbook.CreateSheet("sheet" + sheetCount);
            // With no rows the loop below never runs and would never write a header, so this
            // branch emits a header-only sheet and returns early.
            if (totalCount == 0)
            {
                IRow headerRow = sheet.CreateRow(0);
                int colIndex = 0;
                foreach (JToken item in fieldArray)
                {
                    JObject field = (JObject)item;
                    headerRow.CreateCell(colIndex++).SetCellValue(field["title"].ToString());
                }
                workbook.Write(ms);
                ms.Flush();
                ms.Position = 0;
                sheet = null;
                workbook = null;
                return ms;
            }
            #endregion
            for (int i = 0; i < totalCount; i++)
            {
                // mysheetRowIndex is 1 only for the first data row of each sheet, so every sheet
                // gets its own header row before its data.
                if (i == 0 || mysheetRowIndex == 1)
                {
                    IRow firstRow = sheet.CreateRow(0);
                    int colIndex = 0;
                    foreach (JToken item in fieldArray)
                    {
                        JObject field = (JObject)item;
                        firstRow.CreateCell(colIndex++).SetCellValue(field["title"].ToString());
                    }
                }
                HSSFRow dataRow = (HSSFRow)sheet.CreateRow(mysheetRowIndex);

                DataRow source = sourceTable.Rows[i];

                // Cells are placed by the position of the field in fieldArray, matching the header
                // columns written above.
                int headColIndex = 0;
                foreach (JToken item in fieldArray)
                {
                    JObject field = (JObject)item;
                    string formatter = field["formatter"].ToString();
                    // The DataRow indexer throws for a field name that is not a column of
                    // sourceTable. A DBNull value becomes an empty string through ToString.
                    string value = source[field["field"].ToString()] == null ? string.Empty : source[field["field"].ToString()].ToString();
                    // Empty values, and fields whose formatter is empty, are written as their raw
                    // text.
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(formatter))
                    {
                        if (formatter == "tag")
                        {
                            value = ClearTag(value);
                        }
                        else
                        {
                            value = GetFormatterValue(formatter, value);
                        }
                    }
                    // Every value is trimmed before it is written, including values that were not
                    // formatted.
                    dataRow.CreateCell(headColIndex++).SetCellValue(value.Trim());
                }
                //一个sheet最大能放的行数
                if (mysheetRowIndex == 65535)
                {
                    // Row index 65535 is the last one an .xls sheet allows. After it is filled, a
                    // new sheet "sheetN" is created and the index is reset to 0, so the increment
                    // below makes it 1 and the header is written on the next pass. Example: 70000
                    // source rows give sheet1 with 65535 data rows (i from 0 to 65534) and sheet2
                    // with the remaining 4465. A table of exactly 65535 rows also creates sheet2,
                    // but leaves it empty.
                    sheetCount++;
                    sheet = workbook.CreateSheet("sheet" + sheetCount);
                    mysheetRowIndex = 0;
                }
                mysheetRowIndex++;
            }

            // Rewinding to position 0 lets the caller read the workbook from its first byte. The
            // stream is returned open and belongs to the caller.
            workbook.Write(ms);
            ms.Flush();
            ms.Position = 0;
            sheet = null;
            workbook = null;
            return ms;
        }

        /// <summary>
        /// 将DataTable数据导出到Excel文件2
        /// DataTable 再Excel里超过65535行 导出，没有进行分页，添加一个页签继续添加数据
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <returns></returns>
        public static MemoryStream ExportDataTableToExcel1(DataTable sourceTable)
        {
            // Uses the same paging across sheets as ExportDataTableToExcel, but the headers are
            // the DataTable column names and each cell holds the value's ToString text with no
            // formatter. An empty table yields one sheet with no header row, because the header is
            // only written inside the loop.
            HSSFWorkbook workbook = new HSSFWorkbook();
            MemoryStream ms = new MemoryStream();
            int totalCount = sourceTable.Rows.Count;
            int mysheetRowIndex = 1;
            int sheetCount = 1;
            ISheet sheet = workbook.CreateSheet("sheet" + sheetCount);
            for (int i = 0; i < totalCount; i++)
            {
                if (i == 0 || mysheetRowIndex == 1)
                {
                    IRow headerRow = sheet.CreateRow(0);
                    foreach (DataColumn column in sourceTable.Columns)
                    {
                        // Header and data cells are both placed by column ordinal, so they line up
                        // column for column.
                        headerRow.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
                    }
                }
                HSSFRow dataRow = (HSSFRow)sheet.CreateRow(mysheetRowIndex);
                foreach (DataColumn column in sourceTable.Columns)
                {
                    dataRow.CreateCell(column.Ordinal).SetCellValue(sourceTable.Rows[i][column].ToString());
                }
                //一个sheet最大能放的行数
                if (mysheetRowIndex == 65535)
                {
                    // Same 65535-row limit and index reset as in ExportDataTableToExcel.
                    sheetCount++;
                    sheet = workbook.CreateSheet("sheet" + sheetCount);
                    mysheetRowIndex = 0;
                }
                mysheetRowIndex++;
            }

            workbook.Write(ms);
            ms.Flush();
            ms.Position = 0;
            sheet = null;
            workbook = null;
            return ms;

        }
        /// <summary>
        /// Writes every row to a single default-named sheet, with no paging across sheets. The
        /// header row is written even when the table has no rows.
        /// </summary>
        public static Stream RenderDataTableToExcel(DataTable SourceTable)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            MemoryStream ms = new MemoryStream();


            ISheet sheet = workbook.CreateSheet();
            IRow headerRow = sheet.CreateRow(0);

            // handling header.
            foreach (DataColumn column in SourceTable.Columns)
            {
                headerRow.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
            }

            // handling value.
            int rowIndex = 1;

            foreach (DataRow row in SourceTable.Rows)
            {
                IRow dataRow = sheet.CreateRow(rowIndex);

                foreach (DataColumn column in SourceTable.Columns)
                {
                    object cellValue = row[column];
                    // DateTime and MySqlDateTime values are converted to their string form, parsed
                    // back, and reduced to yyyy-MM-dd, which drops any time part. Every other
                    // value, including DBNull, is written as its ToString text.
                    if (cellValue.GetType() == typeof(DateTime))
                    {
                        cellValue = DateTime.Parse(cellValue.ToString()).ToString("yyyy-MM-dd");
                    }
                    else if (cellValue.GetType() == typeof(MySql.Data.Types.MySqlDateTime))
                    {
                        cellValue = DateTime.Parse(cellValue.ToString()).ToString("yyyy-MM-dd");
                    }
                    dataRow.CreateCell(column.Ordinal).SetCellValue(cellValue.ToString());
                }

                rowIndex++;
            }

            workbook.Write(ms);
            ms.Flush();
            ms.Position = 0;
            sheet = null;
            headerRow = null;
            workbook = null;
            return ms;
        }
        /// <summary>
        /// 将json格式的数据表导出为excel
        /// </summary>
        /// <param name="fieldJson"></param>
        /// <param name="dataTableJson"></param>
        /// <returns></returns>
        public static MemoryStream RenderDataTableJsonToExcel(string fieldJson, string dataTableJson)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            MemoryStream ms = new MemoryStream();


            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow headerRow = sheet.CreateRow(0);

            int headColIndex = 0;
            // The header follows the order of fieldArray. The same order is used for every data
            // row, so each cell sits under its title.
            JArray fieldArray = JArray.Parse(fieldJson);
            // handling header.
            foreach (JToken item in fieldArray)
            {
                JObject field = (JObject)item;
                headerRow.CreateCell(headColIndex++).SetCellValue(field["title"].ToString());
            }

            // handling value.
            int rowIndex = 1;
            // dataTableJson must be an object whose "rows" property is an array of row objects.
            // That array is serialised to text and parsed again into a JArray.
            JArray dataArray = JArray.Parse(JObject.Parse(dataTableJson)["rows"].ToString());//true三方的JSON字符串解析成JObject
            foreach (JToken item in dataArray)
            {
                JObject data = (JObject)item;
                IRow dataRow = sheet.CreateRow(rowIndex);

                // The column counter restarts for each row, so cells are placed by field position,
                // not by key order inside the row object.
                headColIndex = 0;
                foreach (JToken fieldItem in fieldArray)
                {
                    JObject field = (JObject)fieldItem;
                    string formatter = field["formatter"].ToString();
                    // A row without the field's key gets null from the JObject indexer and is
                    // written as an empty cell.
                    string value = data[field["field"].ToString()] == null ? string.Empty : data[field["field"].ToString()].ToString();
                    // Same formatter rule as ExportDataTableToExcel: only non-empty values with a
                    // non-empty formatter are converted, and "tag" is handled separately from the
                    // other formatter names.
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(formatter))
                    {
                        if (formatter == "tag")
                        {
                            value = ClearTag(value);
                        }
                        else
                        {
                            value = GetFormatterValue(formatter, value);
                        }

                    }

                    dataRow.CreateCell(headColIndex++).SetCellValue(value.Trim());
                }

                rowIndex++;
            }

            workbook.Write(ms);
            ms.Flush();
            ms.Position = 0;
            sheet = null;
            headerRow = null;
            workbook = null;
            return ms;
        }
        /// <summary>
        /// 将集合List<T>导出为Excel格式
        /// </summary>
        /// <typeparam name="T">T：类名</typeparam>
        /// <param name="source">list数据集合</param>
        /// <returns></returns>
        public static Stream RenderObjectListToExcel<T>(List<T> source)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            MemoryStream ms = new MemoryStream();


            ISheet sheet = workbook.CreateSheet();
            IRow headerRow = sheet.CreateRow(0);


            // handling header.
            System.Reflection.PropertyInfo[] properties = typeof(T).GetProperties();

            //初始化表头
            int headerIndex = 0;
            // Only properties that carry ExcelExportAttribute become columns, and the first
            // attribute found supplies the header text.
            foreach (var item in properties)
            {
                object[] attributes = item.GetCustomAttributes(typeof(ExcelExportAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    ExcelExportAttribute export = (ExcelExportAttribute)attributes[0];
                    headerRow.CreateCell(headerIndex).SetCellValue(export.HeaderName);
                    headerIndex++;
                }
            }


            // handling value.
            int rowIndex = 1;

            // Each list item becomes one row, starting at row 1 under the header, with no paging
            // across sheets. The value loop walks the same properties array and skips the same
            // unmarked properties, so headerIndex matches the header column.
            foreach (var item in source)
            {
                object rowObj = item;
                headerIndex = 0;

                IRow dataRow = sheet.CreateRow(rowIndex);
                rowIndex++;
                foreach (var property in properties)
                {
                    object[] attributes = property.GetCustomAttributes(typeof(ExcelExportAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        var value = property.GetValue(rowObj, null);
                        // DateTime and MySqlDateTime values are shortened to yyyy-MM-dd. A null
                        // value still gets a cell, holding an empty string, so later columns do
                        // not shift.
                        if (value != null && value.GetType() == typeof(DateTime))
                        {
                            value = DateTime.Parse(value.ToString()).ToString("yyyy-MM-dd");
                        }
                        else if (value != null && value.GetType() == typeof(MySql.Data.Types.MySqlDateTime))
                        {
                            value = DateTime.Parse(value.ToString()).ToString("yyyy-MM-dd");
                        }
                        if (value != null)
                        {
                            dataRow.CreateCell(headerIndex).SetCellValue(value.ToString());
                        }
                        else
                        {
                            dataRow.CreateCell(headerIndex).SetCellValue("");
                        }
                        headerIndex++;
                    }
                }
            }

            workbook.Write(ms);
            ms.Flush();
            ms.Position = 0;
            sheet = null;
            headerRow = null;
            workbook = null;
            return ms;

        }
        public static void RenderDataTableToExcel(DataTable SourceTable, string FileName)
        {
            // Builds the workbook with the single-sheet RenderDataTableToExcel and copies its
            // bytes to FileName. FileMode.Create replaces any existing file.
            MemoryStream ms = RenderDataTableToExcel(SourceTable) as MemoryStream;
            FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write);
            byte[] data = ms.ToArray();
            fs.Write(data, 0, data.Length);
            fs.Flush();
            fs.Close();
            data = null;
            ms = null;
        }
        /// <summary>
        /// Excel表转换为DataTable
        /// </summary>
        /// <param name="ExcelFileStream"></param>
        /// <param name="SheetName">Excel表</param>
        /// <param name="HeaderRowIndex">表头行索引</param>
        /// <returns></returns>
        public static DataTable RenderDataTableFromExcel(Stream ExcelFileStream, string SheetName, int HeaderRowIndex)
        {
            // Loads the whole workbook from the caller's stream. This method closes that stream
            // before it returns.
            HSSFWorkbook workbook = new HSSFWorkbook(ExcelFileStream);
            ISheet sheet = workbook.GetSheet(SheetName);
            DataTable table = new DataTable();
            IRow headerRow = sheet.GetRow(HeaderRowIndex);
            // LastCellNum is one past the last cell index, so it is the exclusive upper bound both
            // for the header and for every data row. Cells to the right of the header's width are
            // ignored.
            int cellCount = headerRow.LastCellNum;
            //表头行
            for (int j = headerRow.FirstCellNum; j < cellCount; j++)
            {
                // Header cells are read through StringCellValue, so each one from FirstCellNum to
                // LastCellNum must exist and hold text.
                DataColumn column = new DataColumn(headerRow.GetCell(j).StringCellValue);
                table.Columns.Add(column);
            }
            // 除去开头表头行 接下来应该是值了
            for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null) continue;
                DataRow dataRow = table.NewRow();

                // Values are stored by cell index j. Cells that are absent leave that column as
                // DBNull in the DataRow.
                for (int j = row.FirstCellNum; j < cellCount; j++)
                {
                    ICell cell = row.GetCell(j);
                    if (cell == null) continue;
                    string cellValue = cell.ToString();
                    if (cell.GetType() == typeof(DateTime))
                    {
                        cellValue = DateTime.Parse(cell.ToString()).ToString("yyyy-MM-dd");
                    }
                    else if (cellValue.GetType() == typeof(MySql.Data.Types.MySqlDateTime))
                    {
                        cellValue = DateTime.Parse(cell.ToString()).ToString("yyyy-MM-dd");
                    }
                    dataRow[j] = cellValue.ToString();
                }
                table.Rows.Add(dataRow);
            }
            ExcelFileStream.Close();
            sheet = null;
            workbook = null;
            return table;

        }
        /// <summary>
        /// Excel表转换为DataTable
        /// </summary>
        /// <param name="ExcelFileStream"></param>
        /// <param name="SheetIndex">Excel表</param>
        /// <param name="HeaderRowIndex">表头行索引</param>
        /// <returns></returns>
        public static DataTable RenderDataTableFromExcel(Stream ExcelFileStream, int SheetIndex, int HeaderRowIndex)
        {
            // Works like the name-based overload but picks the sheet by zero-based index, and it
            // stores each cell's ToString text without any date handling.
            HSSFWorkbook workbook = new HSSFWorkbook(ExcelFileStream);
            ISheet sheet = workbook.GetSheetAt(SheetIndex);
            DataTable table = new DataTable();
            IRow headerRow = sheet.GetRow(HeaderRowIndex);
            int cellCount = headerRow.LastCellNum;
            //表头行
            for (int j = headerRow.FirstCellNum; j < cellCount; j++)
            {
                DataColumn column = new DataColumn(headerRow.GetCell(j).StringCellValue);
                table.Columns.Add(column);
            }
            // 除去开头表头行 接下来应该是值了
            for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null) continue;
                DataRow dataRow = table.NewRow();

                for (int j = row.FirstCellNum; j < cellCount; j++)
                {
                    if(row.GetCell(j) !=null){
                         dataRow[j] = row.GetCell(j).ToString();
                    }                   
                }
                table.Rows.Add(dataRow);
            }
            ExcelFileStream.Close();
            sheet = null;
            workbook = null;
            return table;

        }
        /// <summary>
        /// Reads the first sheet of an .xls file. Row 0 supplies the column names, and every later
        /// row that is not blank becomes a DataRow of strings.
        /// </summary>
        public static DataTable RenderDataTableFromExcel(string path)
        {
            DataTable table = new DataTable();
            try
            {

                //获取excel2003文件流
                HSSFWorkbook hssfworkbook;
                // The HSSFWorkbook constructor reads the whole file into memory, so the file can
                // be closed as soon as the using block ends.
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    hssfworkbook = new HSSFWorkbook(file);
                }

                //获取sheet
                ISheet sheet = hssfworkbook.GetSheetAt(0);
                //获取第一行
                IRow headerRow = sheet.GetRow(0);//headerRow.LastCellNum 获取表头的列数


                // Every header cell from 0 up to LastCellNum must exist, because a null cell makes
                // ToString throw. The header text becomes the column name, and Columns.Add throws
                // on a duplicate name.
                int cellCount = headerRow.LastCellNum;
                for (int j = 0; j < cellCount; j++)
                {
                    //获得表头的每一列
                    ICell cell = headerRow.GetCell(j);
                    table.Columns.Add(cell.ToString());
                }
                for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                {
                    //获取数据的行
                    IRow row = sheet.GetRow(i);
                    if (row == null) continue;
                    //新建每一行
                    DataRow dataRow = table.NewRow();

                    // Each cell goes into column j by position, so data beyond the header's width
                    // is dropped.
                    for (int j = row.FirstCellNum; j < cellCount; j++)
                    {
                        //获取每一行中的列
                        ICell cell = row.GetCell(j);
                        if (cell != null)
                        {
                            string cellValue = "";

                            // Numeric cells with a date format are written as dates. A value at
                            // exactly 00:00:00 keeps only yyyy-MM-dd, and any other time, such as
                            // 14:30:00, adds HH:mm:ss. All other cells use NPOI's ToString text
                            // for the cell.
                            if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell) == true)//处理数字型时间
                            {

                                if (cell.DateCellValue.Hour == 0 && cell.DateCellValue.Minute == 0 && cell.DateCellValue.Second == 0)
                                {
                                    cellValue = cell.DateCellValue.ToString("yyyy-MM-dd");
                                }
                                else
                                {
                                    cellValue = cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss");
                                }

                            }
                            else
                            {
                                cellValue = cell.ToString();
                            }
                            dataRow[j] = cellValue.ToString();


                        }
                    }
                    // Rows that exist but hold no cells still add an all-DBNull DataRow.
                    table.Rows.Add(dataRow);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return table;
        }

		/// <summary>
		/// Reads the first sheet the same way as RenderDataTableFromExcel(string). The difference
		/// is that each column is named after the FiledName of the control whose Name matches the
		/// header text, ignoring case.
		/// </summary>
		public static DataTable RenderDataTableFromFormExcel(List<ControlModel> controlModelList,string path)
		{
			DataTable table = new DataTable();
			try
			{

				//获取excel2003文件流
				HSSFWorkbook hssfworkbook;
				using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					hssfworkbook = new HSSFWorkbook(file);
				}

				//获取sheet
				ISheet sheet = hssfworkbook.GetSheetAt(0);
				//获取第一行
				IRow headerRow = sheet.GetRow(0);//headerRow.LastCellNum 获取表头的列数


				int cellCount = headerRow.LastCellNum;
				for (int j = 0; j < cellCount; j++)
				{
					//获得表头的每一列
					ICell cell = headerRow.GetCell(j);
					string fieldName = "";
					string columnValue = cell.ToString();
					// If several controls match, the last one wins. With no match fieldName stays
					// "", and DataTable.Add("") assigns a default name such as "Column1". Two
					// headers that map to the same fieldName make Add throw.
					controlModelList.ForEach(item=> {
						if(item.Name.ToLower()== columnValue.ToLower())
						{
							fieldName = item.FiledName;
						}
                    });
					table.Columns.Add(fieldName);
				}
				for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
				{
					//获取数据的行
					IRow row = sheet.GetRow(i);
					if (row == null) continue;
					//新建每一行
					DataRow dataRow = table.NewRow();

					// Cell conversion matches RenderDataTableFromExcel(string), including
					// date-formatted numbers. Values are placed by position, so column j holds the
					// data found under header j, whatever name the column received.
					for (int j = row.FirstCellNum; j < cellCount; j++)
					{
						//获取每一行中的列
						ICell cell = row.GetCell(j);
						if (cell != null)
						{
							string cellValue = "";

							if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell) == true)//处理数字型时间
							{

								if (cell.DateCellValue.Hour == 0 && cell.DateCellValue.Minute == 0 && cell.DateCellValue.Second == 0)
								{
									cellValue = cell.DateCellValue.ToString("yyyy-MM-dd");
								}
								else
								{
									cellValue = cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss");
								}

							}
							else
							{
								cellValue = cell.ToString();
							}
							dataRow[j] = cellValue.ToString();


						}
					}
					table.Rows.Add(dataRow);
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
			return table;
		}
		/// <summary>
		/// Converts a stored field value into display text for a named formatter. Member, folder
		/// and file values are JSON lists that are reduced to one property each. Names that contain
		/// "date" select a date pattern. Any other formatter returns the value unchanged. An
		/// exception outside the inner JSON try returns an empty string.
		/// </summary>
		private static string GetFormatterValue(string formatter, string srcValue)
        {
            try
            {
                string returnValue = string.Empty;

                // 格式化JSON字符
                if (string.IsNullOrEmpty(srcValue) || srcValue == "[]")
                {
                    return returnValue;
                }

                // 人员树 
                if (formatter == "member" || formatter == "folder" || formatter == "file")
                {
                    string jsonValue = srcValue;
                    string valueKey = string.Empty;

                    // Selects the property to display for each array element: text for members,
                    // folderName for folders and fileName for files.
                    switch (formatter)
                    {
                        case "member":
                            valueKey = "text";
                            break;
                        case "folder":
                            valueKey = "folderName";
                            break;
                        case "file":
                            valueKey = "fileName";
                            break;
                        default:
                            break;
                    }

                    // A lone object such as {"text":"A"} is wrapped as [{"text":"A"}] so the array
                    // loop handles it. Wrapping happens only when the text neither starts with "["
                    // nor ends with "]".
                    if (!jsonValue.StartsWith("[") && !jsonValue.EndsWith("]"))
                    {
                        jsonValue = "[" + jsonValue + "]";
                    }

                    try
                    {
                        JArray valueArray = JArray.Parse(jsonValue);
                        foreach (JToken item in valueArray)
                        {
                            JObject member = (JObject)item;
                            // Each entry is prefixed with a comma, and the leading comma is cut
                            // off afterwards. For example, [{"text":"A"},{"text":"B"}] builds
                            // ",A,B" and returns "A,B". A single element without the key builds
                            // only ",", whose length is 1, so the raw srcValue is returned
                            // instead.
                            returnValue += "," + member[valueKey]?.ToString();
                        }

                        if (returnValue.Length > 1)
                        {
                            returnValue = returnValue.Substring(1);
                        }
                        else
                        {
                            returnValue = srcValue;
                        }

                    }
                    catch (Exception)
                    {
                        // Invalid JSON, or an array element that is not an object, falls back to
                        // returning the raw value.
                        returnValue = srcValue;
                    }

                }
                // 日期格式
                else if (formatter.Contains("date"))
                {
                    // Dashes are turned into slashes before Convert.ToDateTime parses the text
                    // with the current culture. Text that cannot be parsed throws into the outer
                    // catch, which returns an empty string.
                    srcValue = srcValue.Replace("-", "/");
                    // date1 to date3 use year-month-day with dashes, date4 to date6 use slashes,
                    // and date7 to date12 put the day first. Within each group of three, the
                    // patterns add minutes and then seconds. A formatter that contains "date" but
                    // is none of these twelve names leaves the result empty.
                    if (formatter == "date1")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy-MM-dd");
                    }
                    else if (formatter == "date2")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy-MM-dd HH:mm");
                    }
                    else if (formatter == "date3")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (formatter == "date4")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy/MM/dd");
                    }
                    else if (formatter == "date5")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy/MM/dd HH:mm");
                    }
                    else if (formatter == "date6")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    else if (formatter == "date7")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd-MM-yyyy");
                    }
                    else if (formatter == "date8")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd-MM-yyyy HH:mm");
                    }
                    else if (formatter == "date9")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd-MM-yyyy HH:mm:ss");
                    }
                    else if (formatter == "date10")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd/MM/yyyy");
                    }
                    else if (formatter == "date11")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd/MM/yyyy HH:mm");
                    }
                    else if (formatter == "date12")
                    {
                        returnValue = Convert.ToDateTime(srcValue).ToString("dd/MM/yyyy HH:mm:ss");
                    }
                }
                else
                {
                    // Any formatter name that is not handled above passes the value through
                    // unchanged.
                    returnValue = srcValue;
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Reduces HTML-like text to plain text for a cell and then HTML-encodes the result. The
        /// order of the steps matters. Entities are decoded before tags are stripped, so
        /// "&amp;lt;b&amp;gt;x" becomes "&lt;b&gt;x" and then "x". The final HtmlEncode re-escapes
        /// characters that survive, so "a &amp;amp; b" is decoded to "a &amp; b" and comes back as
        /// "a &amp;amp; b".
        /// </summary>
        private static string ClearTag(string cellValue)
        {
            // A script block is removed only when its opening and closing tags are on one line,
            // because "." does not match a newline without RegexOptions.Singleline.
            cellValue = Regex.Replace(cellValue, @"<script[^>]*?>.*?</script>", "", RegexOptions.IgnoreCase);
            // A stray "-->" is removed first. Then "<!--" and everything after it on the same line
            // are removed.
            cellValue = Regex.Replace(cellValue, @"-->", "", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"<!--.*", "", RegexOptions.IgnoreCase);
            // A few named or numeric entities are replaced by their characters.
            cellValue = Regex.Replace(cellValue, @"&(quot|#34);", "\"", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(amp|#38);", "&", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(lt|#60);", "<", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(gt|#62);", ">", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(nbsp|#160);", " ", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(iexcl|#161);", "\xa1", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(cent|#162);", "\xa2", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(pound|#163);", "\xa3", RegexOptions.IgnoreCase);
            cellValue = Regex.Replace(cellValue, @"&(copy|#169);", "\xa9", RegexOptions.IgnoreCase);
            // Any numeric entity not decoded above is deleted outright.
            cellValue = Regex.Replace(cellValue, @"&#(\d+);", "", RegexOptions.IgnoreCase);
            // Everything from "<" up to the next ">" is treated as a tag and removed.
            cellValue = Regex.Replace(cellValue, @"<(.[^>]*)>", "", RegexOptions.IgnoreCase);
            cellValue = cellValue.Replace("\t", "");
            // Runs of newlines collapse into a single newline. Tabs were removed on the line
            // before.
            cellValue = Regex.Replace(cellValue, @"\n{1,}", "\n", RegexOptions.IgnoreCase);
            cellValue = WebUtility.HtmlEncode(cellValue);
            return cellValue.Trim();
        }
    }
    /// <summary>
    /// Marks a property for RenderObjectListToExcel, with HeaderName as its column header.
    /// Properties without this attribute are not exported.
    /// </summary>
    public class ExcelExportAttribute : Attribute
    {
        public string HeaderName { get; set; }
    }
}
