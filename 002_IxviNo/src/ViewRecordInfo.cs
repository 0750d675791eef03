/*
 * Maps the record view, which adds animal, task and location names to each record, through
 * NHibernate and wraps each row for a grid and for spreadsheet export. ToRow, ToSort and
 * Export(IRow) share one column set. ToRow adds the leading Id, and both ToRow and Export convert
 * Temperature and format RecordTime as local time.
 */
using NHibernate.Mapping.Attributes;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;

namespace IxviNo
{
	[Class(Table = "ViewRecord")]
	public class ViewRecordEntity
	{
		[Id(Name = "Id")]
		public virtual long Id { get; set; }

		[Property]
		public virtual string TaskId { get; set; }

		[Property]
		public virtual string DeviceId { get; set; }

		[Property]
		public virtual string RecordTime { get; set; }

		[Property]
		public virtual long AnimalId { get; set; }

		[Property]
		public virtual string Pid { get; set; }

		[Property]
		public virtual string Eid { get; set; }

		[Property]
		public virtual double Temperature { get; set; }

		[Property]
		public virtual long SourceRecordId { get; set; }

		[Property]
		public virtual string StyleName { get; set; }

		[Property]
		public virtual string ShedName { get; set; }

		[Property]
		public virtual string PastureName { get; set; }

		[Property]
		public virtual string Notes { get; set; }

		[Property]
		public virtual string ShortId { get; set; }

		[Property]
		public virtual int State { get; set; }

		[Property]
		public virtual int TaskTypeId { get; set; }

		[Property]
		public virtual string TaskTypeName { get; set; }

		[Property]
		public virtual string CreateTime { get; set; }
	}

	public class ViewRecordInfo : IViewEntity
	{
		public int Id { get; set; }

		internal System.Windows.Forms.DataGridViewRow Row
		{
			get;
			set;
		}

		public ViewRecordEntity Entity
		{
			get;
			set;
		}

		/// <summary>
		/// Display form is the animal's ShortId followed by the local date of CreateTime in
		/// parentheses. A CreateTime that does not parse throws.
		/// </summary>
		private string ShortId
		{
			get
			{
				return string.Format("{0}({1:yyyy-MM-dd})", Entity.ShortId, DateTimeOffset.Parse(Entity.CreateTime).ToLocalTime());
			}
		}

		/// <summary>
		/// Temperature is shown as (raw - 27315) / 100, so a stored 31015 displays as 37.
		/// RecordTime is parsed and shown in local time, and it throws if unparsable.
		/// </summary>
		public object[] ToRow(int i)
		{
			return new List<object>
			{
				Id,
				ShortId,
				Entity.Pid,
				Entity.Eid,
				Entity.TaskId,
				Entity.TaskTypeName,
				Entity.DeviceId,
				DateTimeOffset.Parse(Entity.RecordTime).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
				(Entity.Temperature - 27315.0) / 100.0,
				Entity.StyleName,
				Entity.ShedName,
				Entity.PastureName
			}.ToArray();
		}

		/// <summary>
		/// Sorts by raw stored values: column 1 by ShortId without the date suffix, column 7 by the
		/// RecordTime string and column 8 by the unconverted Temperature. Column 0 and indexes past
		/// 11 return null.
		/// </summary>
		public object ToSort(int i)
		{
			switch (i)
			{
				case 1:
					return Entity.ShortId;
				case 2:
					return Entity.Pid;
				case 3:
					return Entity.Eid;
				case 4:
					return Entity.TaskId;
				case 5:
					return Entity.TaskTypeName;
				case 6:
					return Entity.DeviceId;
				case 7:
					return Entity.RecordTime;
				case 8:
					return Entity.Temperature;
				case 9:
					return Entity.StyleName;
				case 10:
					return Entity.ShedName;
				case 11:
					return Entity.PastureName;
				default:
					return null;
			}
		}

		/// <summary>
		/// Spreadsheet cells start at 0 with ShortId and leave out ToRow's Id column, as the headers
		/// do.
		/// </summary>
		public void Export(IRow row)
		{
			row.CreateCell(0).SetCellValue(Entity.ShortId);
			row.CreateCell(1).SetCellValue(Entity.Pid);
			row.CreateCell(2).SetCellValue(Entity.Eid);
			row.CreateCell(3).SetCellValue(Entity.TaskId);
			row.CreateCell(4).SetCellValue(Entity.TaskTypeName);
			row.CreateCell(5).SetCellValue(Entity.DeviceId);
			row.CreateCell(6).SetCellValue(DateTimeOffset.Parse(Entity.RecordTime).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
			// Uses the same conversion as ToRow, so the exported cell holds the displayed value
			// (e.g. 37) as a number, not the raw stored one.
			row.CreateCell(7).SetCellValue((Entity.Temperature - 27315.0) / 100.0);
			row.CreateCell(8).SetCellValue(Entity.StyleName);
			row.CreateCell(9).SetCellValue(Entity.ShedName);
			row.CreateCell(10).SetCellValue(Entity.PastureName);
		}

		public void Export(ISheet sheet)
		{
		}
	}
}
