namespace IxviNo
{
	/// <summary>
	/// An animal kept on the PC. CreateTime is "yyyy-MM-ddTHH:mm:ssZ" text.
	/// </summary>
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="Animal")]
	public class AnimalEntity
	{
		[NHibernate.Mapping.Attributes.IdAttribute(Name="Id")]
		[NHibernate.Mapping.Attributes.GeneratorAttribute(1, Class="native")]
		public virtual long Id{ get; set;}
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
		public virtual int State{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Alarm{ get; set;}
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}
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
