/*
 * Maps the DeviceTaskType table, which holds only the task-type and device pair. It also defines
 * the composite key class shared with ViewDeviceTaskTypeEntity.
 */
namespace IxviNo
{
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="DeviceTaskType")]
	public class DeviceTaskTypeEntity
	{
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
	}


	/// <summary>
	/// This is the key class of both DeviceTaskTypeEntity and ViewDeviceTaskTypeEntity; it is
	/// marked Serializable and compares by value.
	/// </summary>
	[System.Serializable]
	public class DeviceTaskTypePKCompositeId
	{
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int TaskTypeId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}

		/// <summary>
		/// Two keys with the same task type and device compare equal, as NHibernate needs of a
		/// composite key.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as DeviceTaskTypePKCompositeId;
			return other != null && other.TaskTypeId == TaskTypeId && other.DeviceId == DeviceId;
		}

		/// <summary>
		/// XOR of TaskTypeId and the device string's hash, with a null DeviceId adding 0, so keys
		/// that Equals calls equal always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return TaskTypeId ^ (DeviceId?.GetHashCode() ?? 0);
		}
	}
}
