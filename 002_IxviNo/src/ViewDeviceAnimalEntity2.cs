/*
 * NHibernate maps this class through its attributes, which NHibernateHelper serializes from the
 * assembly into the configuration. FormMain.ShowDevice loads its rows filtered by DeviceId and
 * wraps each one in a ViewDeviceAnimal2 for the binding grid of a device tab. The properties are
 * virtual because NHibernate proxies entities. Each PropertyAttribute without a name maps the
 * column that has the property's name.
 */
namespace IxviNo
{
	/// <summary>
	/// View row of one binding joined to its animal (PC side) and its style, shed and pasture; the
	/// fields ending in 2 are the device side. Id is negative when the animal no longer exists, and
	/// the PC fields then repeat the device side.
	/// </summary>
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="ViewDeviceAnimal2")]
	public class ViewDeviceAnimalEntity2
	{
		/// <summary>
		/// As the mapped key, it must differ between rows, or NHibernate would return one object
		/// for several rows within a session.
		/// </summary>
		[NHibernate.Mapping.Attributes.IdAttribute(Name="Id")]
		public virtual long Id{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}
		/// <summary>
		/// Carried apart from Id, so the binding and animal keys stay readable whatever sign Id
		/// has.
		/// </summary>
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
		/// <summary>
		/// Nullable, unlike PastureId, so a row may carry no shed or no style id.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long? ShedId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long? StyleId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long PastureId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Alarm{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string MappingId{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string CreateTime{ get; set;}
		/// <summary>
		/// Male, Flag and Birthday have no device-side copy in this row, unlike Pid, Eid and
		/// ShortId.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Male{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Pid2{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Eid2{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShortId2{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName2{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName2{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName2{ get; set;}
		/// <summary>
		/// Nullable while State is not, so a row can have a PC state but no device-side state.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int? State2{ get; set;}
	}
}
