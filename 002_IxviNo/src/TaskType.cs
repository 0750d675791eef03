/*
 * Stores task types and exchanges them as JSON. Check adds names not yet stored, Download lists
 * the stored ones, and TaskType wraps a row for a paged grid.
 */
using Newtonsoft.Json.Linq;
using NHibernate.Mapping.Attributes;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo {

    [Class(Table = "TaskType")]
    public class TaskTypeEntity {
        #region Class

        /// <summary>
        /// Id
        /// </summary>
        [Id(Name = "Id")]
        [Generator(1, Class = "native")]
        public virtual int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual string ShortName { get; set; }
        #endregion
    }
    public class TaskType : IViewEntity {
        public TaskTypeEntity Entity { get; set; }
        internal DataGridViewRow Row { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Cells are Id, Name and ShortName; ToSort gives keys for columns 1 and 2.
        /// </summary>
        public object[] ToRow(int i) {
            var list = new List<object> { Id
                ,
                this.Entity.Name,
                this.Entity.ShortName
            };
            return list.ToArray();
        }
        public object ToSort(int i) {
            switch (i) {
                case 1:
                    return this.Entity.Name;
                case 2:
                    return this.Entity.ShortName;
                default:
                    break;
            }
            return null;
        }
        public void Export(NPOI.SS.UserModel.IRow row) {

        }
        /// <summary>
        /// Unlike the pasture and shed checks, an object without a name throws instead of being
        /// skipped. Names not found among the task types loaded at the start are saved without a
        /// short name. Returns true if any were saved.
        /// </summary>
        public static bool Check(JArray array) {
            bool have = false;
            var tasks = DBService.FindAll<TaskTypeEntity>();
            for (int i = 0; i < array.Count; i++) {
                var p = (JObject)array[i];
                var name = (string)p.GetValue("name");
                if (string.IsNullOrEmpty(name)) throw new System.Exception("Invalid params");
                var entity = tasks.Find(a => a.Name == name);
                if (entity == null) {
                    entity = new TaskTypeEntity {
                        Name = name
                    };
                    DBService.SaveOne(entity);
                    have = true;
                }
            }
            return have;
        }
        /// <summary>
        /// Each entry carries id, name and shortName; task types with a negative Id are left out.
        /// </summary>
        public static JArray Download() {
            var tasks = DBService.FindAll<TaskTypeEntity>();
            JArray array = new JArray();
            for (int i = 0; i < tasks.Count; i++) {
                var task = tasks[i];
                if (task.Id < 0) continue;
                JObject obj = new JObject();
                obj.Add("id", task.Id);
                obj.Add("name", task.Name);
                obj.Add("shortName", task.ShortName);
                array.Add(obj);
            }
            return array;
        }
    }
}
