/*
 * Stores animal types in a database table and adapts them for grid display and for JSON exchange.
 * AnimalTypeEntity is the persisted row, and AnimalType wraps one entity with a display index for
 * the grid. The static Check and Download methods read and write the table through DBService, so
 * DBService.Init must have run first.
 */
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviNo
{
    [NHibernate.Mapping.Attributes.ClassAttribute(Table = "AnimalType")]
    public class AnimalTypeEntity
    {
        /// <summary>
        /// The key is generated by the database (native generator), so new entities are saved with
        /// Id left unset.
        /// </summary>
        [NHibernate.Mapping.Attributes.Id(Name = "Id")]
        [NHibernate.Mapping.Attributes.Generator(1, Class = "native")]
        public virtual long Id { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual string Name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual string Notes { get; set; }
    }
    public class AnimalType: IViewEntity
    {
        public AnimalTypeEntity Entity { get; set; }
        internal System.Windows.Forms.DataGridViewRow Row { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// The first column is the wrapper's own Id, not Entity.Id, and the argument i plays no
        /// part.
        /// </summary>
        public object[] ToRow(int i)
        {
            var list = new List<object> { Id, Entity.Name, Entity.Notes };
            return list.ToArray();
        }
        /// <summary>
        /// Column 0 and any index other than 1 or 2 give null.
        /// </summary>
        public object ToSort(int i)
        {
            switch (i)
            {
                case 1:
                    return Entity.Name;
                case 2:
                    return Entity.Notes;
            }
            return null;
        }

        public void Export(IRow row)
        {
        }

        public void Export(ISheet sheet)
        {
        }
        /// <summary>
        /// Adds each name in the array that is not already in the table and returns true if at
        /// least one was added. Names are compared against one list loaded before the loop, so a
        /// name repeated within the array is saved once per occurrence.
        /// </summary>
        public static bool Check(JArray array)
        {
            bool ret = false;
            var list = DBService.FindAll<AnimalTypeEntity>();
            for (int i = 0; i < array.Count; i++)
            {
                JObject jo = (JObject) array[i];
                string name = (string) jo.GetValue("name");
                // An entry with a missing or empty name stops the loop with an exception, but
                // entries before it stay saved because each SaveOne commits on its own.
                if(string.IsNullOrEmpty(name))
                {
                    throw new System.Exception("Invalid params");
                }

                AnimalTypeEntity t = list.Find(a => a.Name == name);
                if(t == null)
                {
                    t = new AnimalTypeEntity
                    {
                        Name = name
                    };
                    DBService.SaveOne(t);
                    ret = true;
                }
            }


            return ret;
        }


        public static JArray Download()
        {
            var list = DBService.FindAll<AnimalTypeEntity>();
            JArray arr = new JArray();
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (t.Id < 0)
                    continue;
                JObject jo = new JObject
                {
                    { "id", t.Id },
                    { "name", t.Name },
                };
                arr.Add(jo);
            }
            return arr;
        }
    }
}
