/*
 * Maps one row of the RecordInfo table for NHibernate. All properties are virtual, as NHibernate's
 * proxies require, and the native generator lets the database assign Id when the row is saved.
 */
using NHibernate.Mapping.Attributes;

namespace IxviNo
{
	[Class(Table = "RecordInfo")]
	public class RecordEntity
	{
		[Id(Name = "Id")]
		[Generator(1, Class = "native")]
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
	}
}
