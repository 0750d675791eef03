/*
 * Pairs a task type with a device. ViewDeviceTaskTypeEntity is the NHibernate read model of
 * ViewDeviceTaskType, keyed by task type and device. DeviceTaskType wraps one of these as a grid
 * row with its own Id in front.
 */
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxviNo
{
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="ViewDeviceTaskType")]
	public class ViewDeviceTaskTypeEntity
	{
		/// <summary>
		/// The composite key holds both TaskTypeId and DeviceId. The read-only properties below
		/// only forward to it, so they throw if Id is null.
		/// </summary>
		[NHibernate.Mapping.Attributes.CompositeIdAttribute(Name="Id",ClassType=typeof(DeviceTaskTypePKCompositeId))]
		[NHibernate.Mapping.Attributes.KeyPropertyAttribute(Name="TaskTypeId")]
		[NHibernate.Mapping.Attributes.KeyPropertyAttribute(Name="DeviceId")]
		public virtual DeviceTaskTypePKCompositeId Id {get; set; }
		public virtual int TaskTypeId{
			get{
				return Id.TaskTypeId;
			}
		}
		public virtual string DeviceId{
			get{
				return Id.DeviceId;
			}
		}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Name{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShortName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceType{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DownloadT{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string UpdateT{ get; set;}
	}

	public class DeviceTaskType : IViewEntity
	{
		public ViewDeviceTaskTypeEntity Entity { get; set; }

		internal DataGridViewRow Row { get; set; }
		public int Id { get; set; }

		/// <summary>
		/// Cell 0 is the wrapper's Id, so ToSort's cases 1 and 2 line up with Name and ShortName.
		/// </summary>
		public object[] ToRow(int i)
		{
			List<object> objects = new List<object>() { Id, Entity.Name, Entity.ShortName };
			return objects.ToArray();
		}

		/// <summary>
		/// Any other column, Id included, returns null.
		/// </summary>
		public object ToSort(int i)
		{
			switch (i)
			{
				case 1:
					return Entity.Name;
				case 2:
					return Entity.ShortName;
			}
			return null;
		}

		public void Export(IRow row)
		{

		}

		public void Export(ISheet sheet)
		{
		}
	}


}
