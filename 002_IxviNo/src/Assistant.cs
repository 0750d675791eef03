/*
 * Static helpers for the forms, with no state kept between calls. They load device and tag type
 * lists from JSON files under the application's config folder and convert between bytes and
 * hexadecimal text. They also clone a TabPage's controls by reflection, write grid data to an .xls
 * workbook, and count whole months between two dates.
 */
using NPOI.HSSF.UserModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace IxviNo
{
	class Assistant
	{
		/// <summary>
		/// Each array element must be a JSON object, or the cast throws. Missing tagTypes or types
		/// arrays become empty arrays, so callers need no null check. A missing file makes
		/// File.ReadAllText throw.
		/// </summary>
		internal static List<DeviceType> LoadDeviceType()
		{
			JArray config = JArray.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "config/deviceType.json"));
			List<DeviceType> types = new List<DeviceType>();
			for (int i = 0; i < config.Count; i++)
			{
				var obj = (JObject)config[i];
				string id = obj.Value<string>("id");
				string name = obj.Value<string>("name");
				string prefix = obj.Value<string>("prefix");
				int mode = obj.Value<int>("mode");
				int[] tagTypes = obj.Value<JArray>("tagTypes")?.ToObject<int[]>() ?? new int[] { };
				string[] typeNames = obj.Value<JArray>("types")?.ToObject<string[]>() ?? new string[] { };
				types.Add(new DeviceType()
				{
					Id = id,
					Name = name,
					Prefix = prefix,
					Mode = mode,
					TagTypes = tagTypes,
					Types = typeNames
				});
			}
			return types;
		}

		/// <summary>
		/// Reads the file the same way as LoadDeviceType, keeping only id and name from each
		/// object.
		/// </summary>
		internal static List<TagType> LoadTagType()
		{
			JArray config = JArray.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "config/tagType.json"));
			List<TagType> tagTypes = new List<TagType>();
			for (int i = 0; i < config.Count; i++)
			{
				var obj = (JObject)config[i];
				int id = obj.Value<int>("id");
				string name = obj.Value<string>("name");
				tagTypes.Add(new TagType()
				{
					Id = id,
					Name = name
				});
			}
			return tagTypes;
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte from arrByte[index] onward, high nibble first:
		/// 31 gives 31/16 = 1 and 31%16 = 15, so 1F. A non-zero split goes after every byte, the
		/// last one included, so {31, 160} with '-' gives 1F-A0-. Reading past the array end
		/// throws.
		/// </summary>
		public static string ToHexString(byte[] arrByte, int index, int iCount, char split = '\0')
		{
			StringBuilder stringBuilder = new StringBuilder(iCount * 2);
			for (int i = 0; i < iCount; i++)
			{
				stringBuilder.Append("0123456789ABCDEF"[arrByte[i + index] / 16]);
				stringBuilder.Append("0123456789ABCDEF"[arrByte[i + index] % 16]);
				if (split != 0)
				{
					stringBuilder.Append(split);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Uppercases the text, then decodes it two characters at a time. It stops at the first
		/// pair holding a non-hex character and ignores an odd trailing character, so 1fZ0 yields
		/// only {0x1F}.
		/// </summary>
		public static byte[] HexToBytes(string strHex)
		{
			byte[] chars = Encoding.ASCII.GetBytes(strHex.ToUpper());
			int count = chars.Length / 2;
			int i;
			for (i = 0; i < count; i++)
			{
				byte value;
				if (chars[2 * i] >= 'A' && chars[2 * i] <= 'F')
				{
					value = (byte)((chars[2 * i] - 'A' + 10) * 16);
				}
				else
				{
					if (chars[2 * i] < '0' || chars[2 * i] > '9')
					{
						break;
					}
					value = (byte)((chars[2 * i] - '0') * 16);
				}
				if (chars[2 * i + 1] >= 'A' && chars[2 * i + 1] <= 'F')
				{
					value += (byte)(chars[2 * i + 1] - 'A' + 10);
				}
				else
				{
					if (chars[2 * i + 1] < '0' || chars[2 * i + 1] > '9')
					{
						break;
					}
					value += (byte)(chars[2 * i + 1] - '0');
				}
				// The decoded byte can be written back into chars because position i never passes
				// 2i, the next character still to be read.
				chars[i] = value;
			}
			byte[] result = new byte[i];
			Array.Copy(chars, 0, result, 0, i);
			return result;
		}

		/// <summary>
		/// The new tab's text is the original's text, a dash, text and five spaces. Every copied
		/// control gets id appended to its name, so no copied name equals the original's.
		/// </summary>
		public static TabPage CloneTabPage(string id, string text, string name, TabPage original)
		{
			TabPage clonedTabPage = new TabPage();

			clonedTabPage.Text = original.Text + "-" + text + "     ";
			clonedTabPage.Name = name;

			CopyControls(id, original.Controls, clonedTabPage.Controls);

			return clonedTabPage;
		}

		/// <summary>
		/// Copies only the controls directly in the collection, making one new instance per control
		/// through its parameterless constructor. Every writable public property is copied except
		/// Name, WindowTarget, Parent, Site and Columns. A property whose copy throws is skipped
		/// silently.
		/// </summary>
		private static void CopyControls(string text, Control.ControlCollection originalControls, Control.ControlCollection newControls)
		{
			foreach (Control originalControl in originalControls)
			{
				Control newControl = (Control)Activator.CreateInstance(originalControl.GetType());

				PropertyInfo[] propertyInfos = originalControl.GetType().GetProperties();
				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					if ((propertyInfo.CanWrite) && !propertyInfo.Name.Equals("Name") && !propertyInfo.Name.Equals("WindowTarget")
						 && !propertyInfo.Name.Equals("Parent")
						 && !propertyInfo.Name.Equals("Site") && !propertyInfo.Name.Equals("Columns"))
					{
						try
						{
							propertyInfo.SetValue(newControl, propertyInfo.GetValue(originalControl, null), null);
						}
						catch (Exception)
						{
						}
					}
				}
				if (originalControl is DataGridView originalGrid && newControl is DataGridView newGrid)
				{
					// The copy shares the original grid's DataSource object, but its columns are
					// rebuilt rather than shared.
					newGrid.DataSource = originalGrid.DataSource;
					CopyDataGridViewColumns(originalGrid, newGrid);
					newGrid.AllowUserToAddRows = originalGrid.AllowUserToAddRows;
					newGrid.AllowUserToDeleteRows = originalGrid.AllowUserToDeleteRows;
					newGrid.AutoSizeColumnsMode = originalGrid.AutoSizeColumnsMode;
				}
				// A control on a page that is not shown reads Visible as false, so each copy is
				// set visible explicitly.
				newControl.Visible = true;
				newControl.Name = originalControl.Name + text;
				newControls.Add(newControl);
			}
		}

		/// <summary>
		/// Copies only header text, data property name, width, visibility, frozen state and display
		/// order, and gives each new name a _Copy suffix.
		/// </summary>
		private static void CopyDataGridViewColumns(DataGridView source, DataGridView destination)
		{
			destination.Columns.Clear();
			foreach (DataGridViewColumn sourceColumn in source.Columns)
			{
				DataGridViewColumn newColumn = (DataGridViewColumn)Activator.CreateInstance(sourceColumn.GetType());

				newColumn.HeaderText = sourceColumn.HeaderText;
				newColumn.Name = sourceColumn.Name + "_Copy";
				newColumn.DataPropertyName = sourceColumn.DataPropertyName;
				newColumn.Width = sourceColumn.Width;
				newColumn.Visible = sourceColumn.Visible;
				newColumn.Frozen = sourceColumn.Frozen;
				newColumn.DisplayIndex = sourceColumn.DisplayIndex;
				destination.Columns.Add(newColumn);
			}
		}


		/// <summary>
		/// Writes an .xls file with one header cell per grid column after the row-number column
		/// (each item's Export starts at cell 0), then one row per item, starting at row 1. Any
		/// existing file at path is overwritten.
		/// </summary>
		public static void Export<T>(DataGridView view, string path, List<T> datas) where T : IViewEntity
		{
			HSSFWorkbook workbook = new HSSFWorkbook();
			var sheet = workbook.CreateSheet("Sheet1");
			var row = sheet.CreateRow(0);
			NPOI.SS.UserModel.ICell cell;
			for (int i = 1; i < view.Columns.Count; i++)
			{
				cell = row.CreateCell(i - 1);
				cell.SetCellType(NPOI.SS.UserModel.CellType.String);
				cell.SetCellValue(view.Columns[i].HeaderText);
				sheet.SetColumnWidth(i - 1, 5000d);
			}
			for (int i = 0; i < datas.Count; i++)
			{
				var dataRow = sheet.CreateRow(i + 1);
				datas[i].Export(dataRow);
			}

			using (var fs = new FileStream(path, FileMode.Create))
			{
				workbook.Write(fs, false);
			}
		}

		   /// <summary>
		   /// Counts whole months between two dates in either order. It takes the year and month
		   /// difference, less one when the later date's day-of-month is smaller. Start on day 20
		   /// of month 3 and end on day 10 of month 5 a year later: 12 + 2 = 14, minus 1 = 13. Only
		   /// Year, Month and Day are read, so times of day do not count.
		   /// </summary>
		   public static int CalculateMonthDifference(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            if (startDate > endDate)
            {
                // 如果开始日期晚于结束日期，则交换它们的顺序
                return CalculateMonthDifference(endDate, startDate);
            }

            int yearDifference = (endDate.Year - startDate.Year) * 12;
            int monthDifference = endDate.Month - startDate.Month;

            int totalMonths = yearDifference + monthDifference;

            // 检查是否需要减去一个月，如果结束日期的天数小于开始日期的天数
            if (endDate.Day < startDate.Day)
            {
                totalMonths--;
            }

            return totalMonths;
        }
    }
}
