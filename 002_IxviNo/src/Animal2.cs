/*
 * Wraps one ViewAnimalEntity2 record for a grid and for spreadsheet export. The record carries a
 * first set of values and a second set with a 2 suffix. The private getters show the first value
 * with a trailing * when the second is present and differs, and IsError reports whether any of
 * eight such pairs disagree. ToRow and ToSort share one column order, while the row Export and the
 * static header Export share a different order of twelve cells, so those two Export methods must
 * change together.
 */
using NPOI.SS.UserModel;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo
{
	public class Animal2 : IViewEntity
	{
		public ViewAnimalEntity2 Entity { get; set; }

		internal DataGridViewRow Row { get; set; }

		public int Id { get; set; }
        /// <summary>
        /// Thirteen cells with no checkbox column, so ToSort uses the index directly. The eighth
        /// cell is the age in whole months between now and Birthday, or 0 when Birthday is null or
        /// empty. A non-empty Birthday that is not a date makes Parse throw.
        /// </summary>
        public object[] ToRow(int i)
        {
            List<object> objects = new List<object>() { Id, ShortId, Entity.Flag, Pid,
                Eid, Male, StyleName, string.IsNullOrEmpty(Entity.Birthday)?0:Assistant.CalculateMonthDifference(DateTimeOffset.UtcNow,DateTimeOffset.Parse(Entity.Birthday)),  ShedName, Entity.PastureName, AlarmStr, StateStr, Entity.Notes};
            return objects.ToArray();
        }
        /// <summary>
        /// Cell 7 (month age) sorts by the Birthday string, and cells 6, 8 and 9 sort by ids rather
        /// than the names shown. Column 0 (Id) returns null.
        /// </summary>
        public object ToSort(int i)
        {
            switch (i)
            {
                case 1:
                    return Entity.ShortId;
                case 2:
                    return Entity.Flag;
                case 3:
                    return Entity.Pid;
                case 4:
                    return Entity.Eid;
                case 5:
                    return Entity.Male;
                case 6:
                    return Entity.StyleId;
                case 7:
                    return Entity.Birthday;
                case 8:
                    return Entity.ShedId;
                case 9:
                    return Entity.PastureId;
                case 10:
                    return Entity.Alarm;
                case 11:
                    return Entity.State;
                case 12:
                    return Entity.Notes;
                default:
                    return null;
            }
        }

        /// <summary>
        /// ShortId, Pid and Eid go out raw without the * marker, while ShedName keeps it. Cell 1 is
        /// CreateTime in local time, cell 9 is Flag, and the grid's alarm column is left out.
        /// </summary>
        public void Export(IRow row)
        {
            row.CreateCell(0).SetCellValue(Entity.ShortId);
            ICell cell = row.CreateCell(1);
            // Parse throws if CreateTime is null or not a date.
            var t = DateTimeOffset.Parse(Entity.CreateTime);
            t = t.ToLocalTime();
            cell.SetCellValue(t.ToString("yyyy-MM-dd HH:mm:ss"));
            row.CreateCell(2).SetCellValue(Entity.Pid);
            row.CreateCell(3).SetCellValue(Entity.Eid);
            row.CreateCell(4).SetCellValue(Male);
            row.CreateCell(5).SetCellValue(Entity.StyleName);
            row.CreateCell(6).SetCellValue(string.IsNullOrEmpty(Entity.Birthday) ? 0 : Assistant.CalculateMonthDifference(DateTimeOffset.UtcNow, DateTimeOffset.Parse(Entity.Birthday)));
            row.CreateCell(7).SetCellValue(ShedName);
            row.CreateCell(8).SetCellValue(Entity.PastureName);
            row.CreateCell(9).SetCellValue(Entity.Flag);
            row.CreateCell(10).SetCellValue(StateStr);
            row.CreateCell(11).SetCellValue(Entity.Notes);
        }

        /// <summary>
        /// Builds the header for the row Export above. Most titles come from grid columns shifted
        /// by one, so cell n takes column n+1. Cell 1 is a fixed title, cell 9 takes column 2
        /// because Flag sits there in the grid, and column 10 is skipped. Every column gets width
        /// 5000.
        /// </summary>
        public static void Export(DataGridView view, ISheet sheet)
        {
            IRow row = sheet.CreateRow(0);
            var cell = row.CreateCell(0);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[1].HeaderText);
            sheet.SetColumnWidth(0, 5000d);
            cell = row.CreateCell(1);
            cell.SetCellType(CellType.String);
            cell.SetCellValue("入栏时间");
            sheet.SetColumnWidth(1, 5000d);

            cell = row.CreateCell(2);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[3].HeaderText);
            sheet.SetColumnWidth(2, 5000d);
            cell = row.CreateCell(3);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[4].HeaderText);
            sheet.SetColumnWidth(3, 5000d);
            //性别
            cell = row.CreateCell(4);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[5].HeaderText);
            sheet.SetColumnWidth(4, 5000d);
            cell = row.CreateCell(5);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[6].HeaderText);
            sheet.SetColumnWidth(5, 5000d);
            //月龄
            cell = row.CreateCell(6);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[7].HeaderText);
            sheet.SetColumnWidth(6, 5000d);
            cell = row.CreateCell(7);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[8].HeaderText);
            sheet.SetColumnWidth(7, 5000d);
            cell = row.CreateCell(8);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[9].HeaderText);
            sheet.SetColumnWidth(8, 5000d);
            cell = row.CreateCell(9);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[2].HeaderText);
            sheet.SetColumnWidth(9, 5000d);
            cell = row.CreateCell(10);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[11].HeaderText);
            sheet.SetColumnWidth(10, 5000d);
            cell = row.CreateCell(11);
            cell.SetCellType(CellType.String);
            cell.SetCellValue(view.Columns[12].HeaderText);
            sheet.SetColumnWidth(11, 5000d);
        }
        /// <summary>
        /// Shows ShortId followed by its local creation date as yyyy-MM-dd in parentheses, then a *
        /// when ShortId2 is set and differs. Parse throws on a null or malformed CreateTime.
        /// </summary>
        private string ShortId
        {
            get
            {
                var ret = $"{Entity.ShortId}({DateTimeOffset.Parse(Entity.CreateTime).ToLocalTime():yyyy-MM-dd})";
                if (Entity.ShortId2 != null && Entity.ShortId != Entity.ShortId2)
                    return ret + "*";
                return ret;
            }
        }
        private string StyleName
        {
            get
            {
                if (Entity.StyleId2 != null && Entity.StyleId != Entity.StyleId2)
                    return Entity.StyleName + "*";
                return Entity.StyleName;
            }
        }
        private string ShedName
        {
            get
            {
                if (Entity.ShedId2 != null && Entity.ShedId != Entity.ShedId2)
                    return Entity.ShedName + "*";
                return Entity.ShedName;
            }
        }
        /// <summary>
        /// An empty Pid2, not just a null one, counts as no second value. Eid below uses the same
        /// rule, while the id-based getters test only for null.
        /// </summary>
        private string Pid
        {
            get
            {
                string ret = Entity.Pid;
                if (!string.IsNullOrEmpty(Entity.Pid2) && Entity.Pid2 != Entity.Pid)
                    ret += "*";
                return ret;
            }
        }
        private string Eid
        {
            get
            {
                if (!string.IsNullOrEmpty(Entity.Eid2) && Entity.Eid2 != Entity.Eid)
                    return Entity.Eid + "*";
                return Entity.Eid;
            }
        }

        /// <summary>
        /// Code 0 gives the female label; every other value, including unexpected codes, gives the
        /// male label.
        /// </summary>
        private string Male
        {
            get
            {
                if (Entity.Male == 0)
                {
                    return "母";
                }
                else
                {
                    return "公";
                }
            }
        }
        /// <summary>
        /// Checks eight pairs in turn and returns true at the first mismatch. A pair counts only
        /// when its second value is present: non-empty for Eid and Pid, non-null for the rest. It
        /// also covers Birthday, Male and Flag, which the display getters do not mark. It ignores
        /// State2 and the name and pasture pairs.
        /// </summary>
        public bool IsError()
        {
            if (!string.IsNullOrEmpty(Entity.Eid2) && Entity.Eid2 != Entity.Eid)
                return true;
            if (!string.IsNullOrEmpty(Entity.Pid2) && Entity.Pid2 != Entity.Pid)
                return true;
            if (Entity.ShedId2 != null && Entity.ShedId != Entity.ShedId2)
                return true;
            if (Entity.StyleId2 != null && Entity.StyleId != Entity.StyleId2)
                return true;
            if (Entity.ShortId2 != null && Entity.ShortId != Entity.ShortId2)
                return true;
            if (Entity.Birthday2 != null && Entity.Birthday != Entity.Birthday2)
                return true;
            if (Entity.Male2 != null && Entity.Male != Entity.Male2)
                return true;
            if (Entity.Flag2 != null && Entity.Flag != Entity.Flag2)
                return true;

            return false;
        }
        /// <summary>
        /// Uses the same mapping as Animal: 0 is blank, 1 is a fixed label, and other codes show as
        /// numbers.
        /// </summary>
        private string AlarmStr
        {
            get
            {
                if (Entity.Alarm == 0)
                {
                    return "";
                }
                else if (Entity.Alarm == 1)
                {
                    return "报警";
                }
                else
                {
                    return Entity.Alarm.ToString();
                }
            }
        }
        private string StateStr
        {
            get
            {
                if (Entity.State == 0)
                {
                    return "";
                }
                else if (Entity.State == 1)
                {
                    return "出栏";
                }
                else
                {
                    return Entity.State.ToString();
                }
            }
        }
    }
}
