/*
 * Turns one uploaded record into stored rows. Check validates it, drops it if the same device
 * already sent it, and works out which animal it belongs to. Save then stores the result along
 * with a record row linked to it. The two entity classes map the raw record table and a read-side
 * row that adds animal, shed, pasture and task names.
 */
using DeviceSDK;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using NHibernate.Mapping.Attributes;
using NPOI.SS.UserModel;
using System;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo {
    /// <summary>
    /// RecordTime holds the second-precision UTC text that Check builds and compares on.
    /// Temperature is 0 when the upload carried none.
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
        [Property]
        public virtual int Temperature { get; set; }
        [Property]
        public virtual string Source { get; set; }
        [Property]
        public virtual int State { get; set; }

    }
    /// <summary>
    /// The same record fields, plus the animal's state, pid and eid and the style, shed, pasture,
    /// task and notes text used for display.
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

    /// <summary>
    /// Turns one record uploaded by a PDA into a SourceRecordEntity and the RecordEntity the record
    /// views read. Keys: t (Unix milliseconds), id (the PDA's animal id), pid, eid, taskId,
    /// temperature (°C, kept as hundredths of a kelvin), source and state.
    /// </summary>
    public class SourceRecord {
        /// <summary>
        /// Returns the record to save, or null when this device already uploaded the same record.
        /// The animal is the one bound to the PDA's animal id, else the one with the same pid or eid.
        /// </summary>
        public static SourceRecordEntity Check(JObject record, string deviceId) {
            // t is required, because both the duplicate check and the record time depend on it.
            if (!record.ContainsKey("t")) {
                throw new Exception("Invalid params");
            }
            // A missing pid or eid becomes an empty string rather than null, so the equality
            // checks below compare against "".
            string pid = ((string)record.GetValue("pid"))?.Trim() ?? "";
            string eid = ((string)record.GetValue("eid"))?.Trim() ?? "";
            long deviceAnimalId = (long?)record.GetValue("id") ?? 0L;
            if (string.IsNullOrEmpty(pid) && string.IsNullOrEmpty(eid) && deviceAnimalId == 0L) {
                throw new Exception("Invalid params");
            }
            // UTC at seconds precision, with T and Z copied literally. Milliseconds are dropped,
            // so t = 1500 and t = 1999 both become "1970-01-01T00:00:01Z" and count as the same
            // time.
            string recordTime = DateTimeOffset.FromUnixTimeMilliseconds((long)record.GetValue("t")).ToString("yyyy-MM-ddTHH:mm:ssZ");

            // The same device, time text, pid and eid means a repeat upload. Animal id,
            // temperature and the other fields are not compared.
            Conjunction same = Restrictions.Conjunction();
            same.Add(Restrictions.Eq("DeviceId", deviceId));
            same.Add(Restrictions.Eq("RecordTime", recordTime));
            same.Add(Restrictions.Eq("Pid", pid));
            same.Add(Restrictions.Eq("Eid", eid));
            if (DBService.FindOne<SourceRecordEntity>(same) != null) {
                return null;
            }

            long animalId = 0L;
            // First choice is the device's own binding for its animal id; bindings with AnimalId 0
            // are ignored.
            if (deviceAnimalId != 0L) {
                Conjunction binding = Restrictions.Conjunction();
                binding.Add(Restrictions.Eq("DeviceId", deviceId));
                binding.Add(Restrictions.Eq("DeviceAnimalId", deviceAnimalId));
                animalId = DBService.FindAll<DeviceAnimalEntity>(binding).Find(a => a.AnimalId != 0L)?.AnimalId ?? 0L;
            }
            // Fallback: any animal whose Pid equals pid or whose Eid equals eid. Empty values are
            // left out so they cannot match blank columns. The first hit wins, and no hit leaves
            // 0.
            if (animalId == 0L && (!string.IsNullOrEmpty(pid) || !string.IsNullOrEmpty(eid))) {
                Disjunction ids = Restrictions.Disjunction();
                if (!string.IsNullOrEmpty(pid)) {
                    ids.Add(Restrictions.Eq("Pid", pid));
                }
                if (!string.IsNullOrEmpty(eid)) {
                    ids.Add(Restrictions.Eq("Eid", eid));
                }
                animalId = DBService.FindAll<AnimalEntity>(ids).Select(a => a.Id).FirstOrDefault();
            }
            // For example, 38.5 °C gives 3850 + 27315 = 31165. Math.Round rounds halves to even by
            // default.
            double? celsius = (double?)record.GetValue("temperature");
            return new SourceRecordEntity {
                TaskId = (string)record.GetValue("taskId"),
                DeviceId = deviceId,
                RecordTime = recordTime,
                AnimalId = animalId,
                Pid = pid,
                Eid = eid,
                Temperature = celsius.HasValue ? (int)Math.Round(celsius.Value * 100 + 27315) : 0,
                Source = (string)record.GetValue("source"),
                State = (int?)record.GetValue("state") ?? 0
            };
        }

        /// <summary>
        /// Does nothing for null, the duplicate case from Check. The source row is saved first
        /// because the record row reads source.Id to link back to it.
        /// </summary>
        public static void Save(SourceRecordEntity source, string deviceId) {
            if (source == null) {
                return;
            }
            DBService.SaveOne(source);
            DBService.SaveOne(new RecordEntity {
                TaskId = source.TaskId,
                DeviceId = deviceId,
                RecordTime = source.RecordTime,
                AnimalId = source.AnimalId,
                Pid = source.Pid,
                Eid = source.Eid,
                Temperature = source.Temperature,
                SourceRecordId = source.Id
            });
        }
    }
}

