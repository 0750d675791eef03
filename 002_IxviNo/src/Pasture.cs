/*
 * Stores pastures by name and moves them to and from JSON arrays of pasture objects, each with a
 * name and a list of sheds. Check adds every pasture or shed named in the array that the database
 * lacks, passing each pasture's sheds to ShedPasture.Check. Download builds the same shape from
 * the stored rows, and Pasture wraps a stored row for a paged grid.
 */
using DeviceSDK;
using Newtonsoft.Json.Linq;
using NHibernate.Mapping.Attributes;
using NPOI.HSSF.Record;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo {
    [Class(Table = "Pasture")]
    public class PastureEntity {
        [Id(Name = "Id")]
        [Generator(1, Class = "native")]
        public virtual long Id { get; set; }
        [Property]
        public virtual string Name { get; set; }
        [Property]
        public virtual string Notes { get; set; }
    }
    public class Pasture : IViewEntity {
        public PastureEntity Entity { get; set; }
        internal DataGridViewRow Row { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Cells are Id, Name and Notes, in column order; ToSort uses the same indices, and 0 gives
        /// no key.
        /// </summary>
        public object[] ToRow(int i) {
            var list = new List<object> { Id
                ,
                this.Entity.Name,
                this.Entity.Notes
            };
            return list.ToArray();
        }
        public object ToSort(int i) {
            switch (i) {
                case 1:
                    return this.Entity.Name;
                case 2:
                    return this.Entity.Notes;
                default:
                    break;
            }
            return null;
        }
        public void Export(IRow row) {

        }
        /// <summary>
        /// Returns true if any pasture or shed was added. Both tables are read once at the start.
        /// New pastures are appended to the loaded list, so a name repeated in the array is saved
        /// only once, and the same shed list is shared by every ShedPasture.Check call.
        /// </summary>
        public static bool Check(JArray array, string deviceId) {
            bool have = false;
            var pastures = DBService.FindAll<PastureEntity>();
            var sheds = DBService.FindAll<ShedEntity>();
            for (int i = 0; i < array.Count; i++) {
                var pasture = (JObject)array[i];
                var pastureName = (string)pasture.GetValue("name");
                // Objects with a missing or empty name are skipped, together with their sheds.
                if (string.IsNullOrEmpty(pastureName)) continue;
                var entity = pastures.Find(a => a.Name == pastureName);
                if (entity == null) {
                    entity = new PastureEntity {
                        Name = pastureName
                    };
                    // Saved before its sheds are checked, because ShedPasture.Check matches and
                    // creates sheds by pasture.Id.
                    DBService.SaveOne(entity);
                    pastures.Add(entity);
                    have = true;
                }

                var shedArray = (JArray)pasture.GetValue("sheds");
                var h = ShedPasture.Check(shedArray, sheds, entity, deviceId);
                if (h) have = true;
            }
            return have;
        }
        /// <summary>
        /// Produces [{"name":..., "sheds":[{"name":...}]}], the shape Check reads. Notes are not
        /// included, and pastures with a negative Id are left out.
        /// </summary>
        public static JArray Download() {
            var pastures = DBService.FindAll<PastureEntity>();
            var sheds = DBService.FindAll<ShedEntity>();
            JArray array = new JArray();
            for (int i = 0; i < pastures.Count; i++) {
                var pasture = pastures[i];
                if (pasture.Id < 0) continue;
                var shedList = sheds.FindAll(a => a.PastureId == pasture.Id);
                JObject obj = new JObject();
                JArray sheddatas = new JArray();
                for (int j = 0; j < shedList.Count; j++) {
                    var shed = shedList[j];
                    JObject shedobj = new JObject();
                    shedobj.Add("name", shed.Name);
                    sheddatas.Add(shedobj);
                }
                obj.Add("name", pasture.Name);
                obj.Add("sheds", sheddatas);
                array.Add(obj);
            }
            return array;
        }
    }
}
