/*
 * Stores device records and adapts them for a grid, with static helpers that raise or reset the
 * ServerSyncId counter through DBService.Update. ViewDevice wraps a DeviceEntity with a display
 * index. Its columns resolve the type code to a name through FormMain.DeviceTypeList and the state
 * number to a label. Each sync helper loads the targeted rows, changes ServerSyncId in memory and
 * saves them in one transaction.
 */
using NHibernate.Criterion;
using System.Collections.Generic;
using System.Linq;

namespace IxviNo
{
    [NHibernate.Mapping.Attributes.ClassAttribute(Table = "Device")]
    public class DeviceEntity
    {
        /// <summary>
        /// The key is assigned by the application (assigned generator), so Id must be set before
        /// saving.
        /// </summary>
        [NHibernate.Mapping.Attributes.Id(Name = "Id")]
        [NHibernate.Mapping.Attributes.Generator(1, Class = "assigned")]
        public virtual string Id { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual string DeviceType { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual string Notes { get; set; }
        /// <summary>
        /// 0-正常 1-报废
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual int State { get; set; }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual string UpdateT { get; set; }
        /// <summary>
        /// 最后下载时间
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual string DownloadT { get; set; }

        /// <summary>
        /// 服务器操作频率
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual int ServerSyncId { get; set; }

        /// <summary>
        /// 手机端操作频率
        /// </summary>
        [NHibernate.Mapping.Attributes.Property]
        public virtual int MobileSyncId { get; set; }

    }

    public class ViewDevice: IViewEntity
    {
        public DeviceEntity Entity { get; set; }
        internal System.Windows.Forms.DataGridViewRow Row { get; set; }
        public int Id { get; set; }

        public object[] ToRow(int i)
        {
            // Column order is display index, device Id, resolved type name, state label, then
            // notes; the argument i plays no part.
            var list = new List<object> { Id, Entity.Id, DeviceType, StateStr, Entity.Notes };
            return list.ToArray();
        }
        /// <summary>
        /// Sorting uses raw entity values, so column 2 sorts by type code and column 3 by state
        /// number, not by the text shown.
        /// </summary>
        public object ToSort(int i)
        {
            switch (i)
            {
                case 1:
                    return Entity.Id;
                case 2:
                    return Entity.DeviceType;
                case 3:
                    return Entity.State;
                case 4:
                    return Entity.Notes;
            }
            return null;
        }

        public void Export(NPOI.SS.UserModel.IRow row)
        {
        }

        private string DeviceType
        {
            get
            {
                // Falls back to the raw code when the list is null or holds no entry with a
                // matching Id.
                DeviceType t = FormMain.DeviceTypeList?.Find(a => a.Id == Entity.DeviceType);
                if (t != null)
                {
                    return t.Name;
                }
                else
                {
                    return Entity.DeviceType;
                }

                
            }
        }
        private string StateStr
        {
            get
            {
                // State 0 shows as blank, 1 as a fixed label, and any other value as its number,
                // e.g. 2 shows "2".
                if (Entity.State == 0)
                {
                    return "";
                }
                else if (Entity.State == 1) 
                {
                    return "报废";
                }
                else
                {
                    return Entity.State.ToString();
                }
            }
        }

        /// <summary>
        /// Increments ServerSyncId of the device with this Id; an unknown Id matches nothing and
        /// changes no row.
        /// </summary>
        public static void UpdateServerSyncId(string deviceId)
        {
            Conjunction conj = Restrictions.Conjunction();
            conj.Add(Restrictions.Eq("Id", deviceId));
            DBService.Update<DeviceEntity>(conj, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    // The entities were loaded in this same session, so the new value is flushed
                    // when the transaction commits.
                    l[i].ServerSyncId++;
                    s.Update(l[i]);
                }
            });

        }
        /// <summary>
        /// 更新设备同步频率
        /// </summary>
        /// <param name="deviceId"></param>
        public static void UpdateServerSyncIdInit(string deviceId)
        {
            // Resets the matching device's counter to 0 instead of incrementing it.
            Conjunction conj = Restrictions.Conjunction();
            conj.Add(Restrictions.Eq("Id", deviceId));
            DBService.Update<DeviceEntity>(conj, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i].ServerSyncId = 0;
                    s.Update(l[i]);
                }
            });

        }
        /// <summary>
        /// 全部同步频率更新
        /// </summary>
        /// <param name="deviceId"></param>
        public static void UpdateSyncIdAll(string deviceId)
        {
            // Passing null as the junction selects every device, so each device's ServerSyncId
            // goes up by one.
            DBService.Update<DeviceEntity>(null, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i].ServerSyncId++;
                    s.Update(l[i]);
                }
            });
        }
        /// <summary>
        /// 服务器同步频率更新
        /// </summary>
        public static void UpdateServerSyncIdAll()
        {
            // Every device's counter goes up by one, e.g. counters 4 and 7 become 5 and 8.
            DBService.Update<DeviceEntity>(null, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i].ServerSyncId++;
                    s.Update(l[i]);
                }
            });
        }

        /// <summary>
        /// 更新其他设备同步频率
        /// </summary>
        /// <param name="id"></param>
        public static void UpdateServerSyncIdOther(string id)
        {
            DBService.Update<DeviceEntity>(null, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    // The device with the given id is skipped, so only the other devices' counters
                    // rise; with an unknown id every device rises.
                    if (l[i].Id == id)
                        continue;

                    l[i].ServerSyncId++;
                    s.Update(l[i]);
                }
            });
        }


        /// <summary>
        /// 更新同步频率
        /// </summary>
        public static void UpdateServerSyncIdAll(string deviceId)
        {
            // Only the device with this Id matches, so a single counter goes up by one.
            Conjunction conj = Restrictions.Conjunction();
            conj.Add(Restrictions.Eq("Id", deviceId));
            DBService.Update<DeviceEntity>(conj, (l, s) =>
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i].ServerSyncId++;
                    s.Update(l[i]);
                }
            });
        }

    }
}
