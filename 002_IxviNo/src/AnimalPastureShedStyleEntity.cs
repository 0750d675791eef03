/*
 * Read model for animal rows joined with their pasture, shed and style, mapped through NHibernate
 * attributes onto ViewAnimalPastureShedStyle. Animal wraps it for display and for device binding.
 */
namespace IxviNo
{
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="ViewAnimalPastureShedStyle")]
	public class AnimalPastureShedStyleEntity
	{
		/// <summary>
		/// Id is the identifier NHibernate maps. Every member is virtual so NHibernate can create
		/// proxies of the class.
		/// </summary>
		[NHibernate.Mapping.Attributes.IdAttribute(Name="Id")]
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

		/// <summary>
		/// State and Alarm are integer codes that Animal renders as text, with 0 shown blank.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Alarm{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long PastureId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string MappingId{ get; set;}

		/// <summary>
		/// CreateTime and Birthday are kept as text and copied unchanged by Animal.ToBinding.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string CreateTime{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday{ get; set;}

		/// <summary>
		/// Male is an integer code that ToBinding copies as it stands.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Male{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag{ get; set;}
	}
}
