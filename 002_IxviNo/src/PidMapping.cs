/*
 * Maps a table of pid and mapping-id pairs and wraps each row for display in a paged grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo {
    using NHibernate.Mapping.Attributes;

    /// <summary>
    /// Pid and MappingId are both free text; nothing here makes either one unique.
    /// </summary>
    [Class(Table = "PidMapping")]
    public class PidMappingEntity {
        #region Class

        /// <summary>
        /// Id
        /// </summary>
        [Id(Name = "Id")]
        [Generator(1, Class = "native")]
        public virtual long Id { get; set; }
        [Property]
        public virtual string Pid { get; set; }
        [Property]
        public virtual string MappingId { get; set; }
        #endregion
    }
    /// <summary>
    /// Grid cells are Id, Pid and MappingId. ToSort gives keys for columns 1 and 2 only, so any
    /// other column, including Id, gives null and cannot be sorted.
    /// </summary>
    public class ViewPidMapping : IViewEntity {
        public PidMappingEntity Entity { get; set; }
        internal DataGridViewRow Row { get; set; }
        public int Id { get; set; }
        public object[] ToRow(int i) {
            var list = new List<object> { Id
                ,
                this.Entity.Pid,
                this.Entity.MappingId,
            };
            return list.ToArray();
        }
        public object ToSort(int i) {
            switch (i) {
                case 1:
                    return this.Entity.Pid;
                case 2:
                    return this.Entity.MappingId;
                default:
                    break;
            }
            return null;
        }
        public void Export(NPOI.SS.UserModel.IRow row) {
        }
    }
}
