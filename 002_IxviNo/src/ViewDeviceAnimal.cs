using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;

namespace IxviNo
{
	/// <summary>
	/// View row of an animal as a device will get it: one row per binding (Id is the binding's Id)
	/// and one per animal bound to no device (Id is minus the animal's Id, DeviceId is null).
	/// </summary>
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="ViewDeviceAnimal")]
	public class ViewDeviceAnimalEntity
	{
		[NHibernate.Mapping.Attributes.IdAttribute(Name="Id")]
		public virtual long Id{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long AnimalId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Pid{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Eid{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShortId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Male{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}
	}

	/// <summary>
	/// Grid row wrapper for the animals a device will get; columns follow the ViewDeviceAnimal grid.
	/// </summary>
	public class ViewDeviceAnimal : IViewEntity
	{
		public int Id { get; set; }

		public ViewDeviceAnimalEntity Entity { get; set; }

		public object[] ToRow(int i)
		{
			List<object> objects = new List<object>() { Id, Entity.ShortId, Entity.Flag, Entity.Pid, Entity.Eid,
				Entity.Male == 0 ? "母" : "公", Entity.StyleName,
				string.IsNullOrEmpty(Entity.Birthday) ? 0 : Assistant.CalculateMonthDifference(DateTimeOffset.UtcNow, DateTimeOffset.Parse(Entity.Birthday)),
				Entity.ShedName, Entity.PastureName, Entity.Notes };
			return objects.ToArray();
		}

		public object ToSort(int i)
		{
			switch (i)
			{
				case 1:
					return Entity.ShortId;
				case 2:
					return Entity.Flag;
				case 3:
					return Entity.Pid;
				case 4:
					return Entity.Eid;
				case 5:
					return Entity.Male;
				case 6:
					return Entity.StyleName;
				case 7:
					return Entity.Birthday;
				case 8:
					return Entity.ShedName;
				case 9:
					return Entity.PastureName;
				case 10:
					return Entity.Notes;
				default:
					return null;
			}
		}

		public void Export(IRow row)
		{
		}
	}
}
