namespace IxviNo
{
	/// <summary>
	/// Link table between devices and task types, keyed by the pair (TaskTypeId, DeviceId).
	/// </summary>
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="DeviceTaskType")]
	public class DeviceTaskTypeEntity
	{
		[NHibernate.Mapping.Attributes.CompositeIdAttribute(Name="Id",ClassType=typeof(DeviceTaskTypePKCompositeId))]
		[NHibernate.Mapping.Attributes.KeyPropertyAttribute(Name="TaskTypeId")]
		[NHibernate.Mapping.Attributes.KeyPropertyAttribute(Name="DeviceId")]
		public virtual DeviceTaskTypePKCompositeId Id {get; set; }
		/// <summary>
		/// Read-only pass-through to the key, so it is not mapped as a separate column.
		/// </summary>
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


	[System.Serializable]
	public class DeviceTaskTypePKCompositeId
	{
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int TaskTypeId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}

		/// <summary>
		/// Uses reference equality and the default hash, so two keys with the same values do not
		/// compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
