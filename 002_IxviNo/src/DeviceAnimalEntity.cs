namespace IxviNo
{
	/// <summary>
	/// Binding of an animal to a device, holding the device's copy of its fields. DeviceAnimalId is
	/// the animal's id on the device; 0 means the binding was made on the PC and the device has not
	/// reported it yet.
	/// </summary>
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="DeviceAnimal")]
	public class DeviceAnimalEntity
	{
		[NHibernate.Mapping.Attributes.IdAttribute(Name="Id")]
		[NHibernate.Mapping.Attributes.GeneratorAttribute(1, Class="native")]
		public virtual long Id{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long DeviceAnimalId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long AnimalId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Pid{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Eid{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShortId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long ShedId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long StyleId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int PidType{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int MobileSyncId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string CreateTime{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Male{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday{ get; set;}
	}
}
