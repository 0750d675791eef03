/*
 * Wraps one AnimalPastureShedStyleEntity record for display in a grid. ToRow yields the cell
 * values and ToSort yields the key a clicked column sorts by. The two private getters turn the
 * numeric alarm and state codes into text. ToBinding copies the record's identifying fields into a
 * new DeviceAnimalEntity for a given device.
 */
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo
{
	public class Animal : IViewEntity
	{
		public AnimalPastureShedStyleEntity Entity { get; set; }

		internal DataGridViewRow Row { get; set; }

		public int Id { get; set; }

		public object[] ToRow(int i)
		{
			// Order must match the grid columns; the leading true fills the checkbox column, so
			// ToSort shifts the clicked column index by one.
			List<object> objects = new List<object>() { true, Id, Entity.ShortId, Entity.Pid, Entity.Eid,
				Entity.StyleName, Entity.ShedName, Entity.PastureName,
                AlarmStr, Entity.MappingId, StateStr, Entity.Notes};
			return objects.ToArray();
		}
		
		/// <summary>
		/// Subtracting one undoes the checkbox shift, so grid column 2 (ShortId) reaches case 1.
		/// Columns 5 to 7 sort by StyleId, ShedId and PastureId rather than the names they show.
		/// Column 0 and column 1 (Id) fall to default and return null.
		/// </summary>
		public object ToSort(int i)
		{
			switch (i - 1)
			{
				case 1:
					return Entity.ShortId;
				case 2:
					return Entity.Pid;
				case 3:
					return Entity.Eid;
				case 4:
					return Entity.StyleId;
				case 5:
					return Entity.ShedId;
				case 6:
					return Entity.PastureId;
				case 7:
					return Entity.Alarm;
				case 8:
					return Entity.MappingId;
				case 9:
					return Entity.State;
				case 10:
					return Entity.Notes;
				default:
					return null;
			}
		}

		public void Export(IRow row)
		{

		}

		public void Export(ISheet sheet)
		{
		}

        /// <summary>
        /// Code 0 shows an empty cell, 1 shows a fixed label, and any other code shows its number
        /// as text; StateStr below follows the same rule.
        /// </summary>
        private string AlarmStr
        {
            get
            {
                if (Entity.Alarm == 0)
                {
                    return "";
                }
                else if (Entity.Alarm == 1)
                {
                    return "报警";
                }
                else
                {
                    return Entity.Alarm.ToString();
                }
            }
        }
        private string StateStr
        {
            get
            {
                if (Entity.State == 0)
                {
                    return "";
                }
                else if (Entity.State == 1)
                {
                    return "出栏";
                }
                else
                {
                    return Entity.State.ToString();
                }
            }
        }

        /// <summary>
        /// AnimalId comes from the entity's Id, not from this wrapper's Id. The device id and
        /// pidType come from the caller, and every other field is copied as it stands.
        /// </summary>
        public DeviceAnimalEntity ToBinding(string deviceId, int pidType)
        {
            DeviceAnimalEntity entity = new DeviceAnimalEntity()
            {
                DeviceId = deviceId,
                AnimalId = Entity.Id,
                Pid = Entity.Pid,
                Eid = Entity.Eid,
                ShortId = Entity.ShortId,
                ShedId = Entity.ShedId,
                StyleId = Entity.StyleId,
                PidType = pidType,
                Birthday = Entity.Birthday,
                Male = Entity.Male,
                Flag=Entity.Flag,
                CreateTime=Entity.CreateTime
            };
            return entity;
        }
    }
}
