/*
 * Stores sheds that each belong to a pasture, and reads a joined shed-and-pasture row for display
 * in a paged grid. ShedPasture.Check adds missing sheds for one pasture from a JSON array.
 * Pasture.Check calls it with a shed list that it loads once and shares across all pastures.
 */
using DeviceSDK;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Mapping.Attributes;
using NPOI.SS.UserModel;
using QRCoder;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo {

    [Class(Table = "Shed")]
    public class ShedEntity {
        #region Class

        /// <summary>
        /// Id
        /// </summary>
        [Id(Name = "Id")]
        [Generator(1, Class = "native")]
        public virtual long Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Property]
        public virtual string Name { get; set; }
        [Property]
        public virtual string Notes { get; set; }
        [Property]
        public virtual long PastureId { get; set; }
        #endregion
    }
    /// <summary>
    /// Read-side row that carries the pasture's name beside the shed's own fields.
    /// </summary>
    [Class(Table = "ViewShedPasture")]
    public class ViewShedPastureEntity {
        [Id(Name = "Id")]
        public virtual long Id { get; set; }
        [Property]
        public virtual string Name { get; set; }
        [Property]
        public virtual string Notes { get; set; }
        [Property]
        public virtual long PastureId { get; set; }
        [Property]
        public virtual string PastureName { get; set; }
    }
    public class ShedPasture : IViewEntity {
        public ViewShedPastureEntity Entity { get; set; }
        internal DataGridViewRow Row { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Cells are Id, shed name, pasture name and notes; ToSort gives keys for columns 1 to 3 in
        /// the same order.
        /// </summary>
        public object[] ToRow(int i) {
            var list = new List<object> { Id
                ,
                this.Entity.Name,
                this.Entity.PastureName,
                this.Entity.Notes
            };
            return list.ToArray();
        }
        public object ToSort(int i) {
            switch (i) {
                case 1:
                    return this.Entity.Name;
                case 2:
                    return this.Entity.PastureName;
                case 3:
                    return this.Entity.Notes;
                default:
                    break;
            }
            return null;
        }
        public void Export(IRow row) {

        }
        public void Export(ISheet sheet) {
        }
        /// <summary>
        /// Returns false for a null array, which is what a pasture object without a "sheds" key
        /// gives. New sheds are saved and appended to shedEntities, so a name repeated for the same
        /// pasture is saved only once, also across later calls that share the list. pasture.Id must
        /// already be set, so the pasture has to be saved first.
        /// </summary>
        public static bool Check(JArray array,List<ShedEntity> shedEntities, PastureEntity pasture, string deviceId) {
            if(array == null) {
                return false;
            }
            bool have = false;
            for (int j = 0; j < array.Count; j++) {
                var shed = (JObject)array[j];
                var shedName = (string)shed.GetValue("name");
                if (string.IsNullOrEmpty(shedName)) continue;
                var shedEntity = shedEntities.Find(a => a.Name == shedName && a.PastureId == pasture.Id);
                if (shedEntity == null) {
                    shedEntity = new ShedEntity {
                        Name = shedName,
                        PastureId = pasture.Id
                    };
                    DBService.SaveOne(shedEntity);
                    shedEntities.Add(shedEntity);
                    have = true;
                }
            }
            return have;
        }
    }
}
