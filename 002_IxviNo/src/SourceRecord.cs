using DeviceSDK2;
using Newtonsoft.Json.Linq;
using NHibernate.Mapping.Attributes;
using NPOI.SS.UserModel;
using System.Windows.Forms;

namespace IxviNo {
    /// <summary>
    /// One raw read from a reader. RecordTime is stored as a string, so ordering by it is textual.
    /// </summary>
    [Class(Table = "SourceRecord")]
    public class SourceRecordEntity {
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
        /// <summary>
        /// Stored as an int here, while ViewSourceRecordEntity reads Temperature as a double.
        /// </summary>
        [Property]
        public virtual int Temperature { get; set; }
        [Property]
        public virtual string Source { get; set; }
        [Property]
        public virtual int State { get; set; }

    }
    /// <summary>
    /// Read-only record shape that adds animal, shed, pasture and task details alongside the raw
    /// fields. Id has no generator, so records are written through SourceRecordEntity.
    /// </summary>
    [Class(Table = "ViewSourceRecord")]
    public class ViewSourceRecordEntity {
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
        public virtual string Source { get; set; }
        [Property]
        public virtual int State { get; set; }
        [Property]
        public virtual int AnimalState { get; set; }
        [Property]
        public virtual string StyleName { get; set; }
        [Property]
        public virtual string ShedName { get; set; }
        [Property]
        public virtual string PastureName { get; set; }
        [Property]
        public virtual string Notes { get; set; }
        [Property]
        public virtual string AnimalPid { get; set; }
        [Property]
        public virtual string AnimalEid { get; set; }
        [Property]
        public virtual string ShortId { get; set; }
        [Property]
        public virtual string TaskName { get; set; }
    }
}
