/*
 * Read model for animal rows from ViewAnimal2, mapped with NHibernate attributes. It carries each
 * animal's own fields plus a second set with a 2 suffix, which Animal2 compares against the first
 * to mark and detect mismatches.
 */
namespace IxviNo
{
	[NHibernate.Mapping.Attributes.ClassAttribute(Table="ViewAnimal2")]
	public class ViewAnimalEntity2
	{
		/// <summary>
		/// Id is the mapped identifier. Every member is virtual so NHibernate can proxy the class.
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

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Alarm{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string MappingId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Notes{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long PastureId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long DeviceAnimalkey{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long DeviceAnimalId{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string DeviceId{ get; set;}

		/// <summary>
		/// Pid2 and Eid2 are strings, and Animal2 treats null and empty alike as no second value.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Pid2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Eid2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShortId2{ get; set;}

		/// <summary>
		/// The nullable second ids let a row without a second value map to null, which Animal2
		/// treats as nothing to compare.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long? ShedId2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long? StyleId2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int State2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string StyleName2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string ShedName2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual long? PastureId2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string PastureName2{ get; set;}

		/// <summary>
		/// CreateTime and Birthday are text. Animal2 parses them with DateTimeOffset.Parse for the
		/// creation date shown next to ShortId and for the age in months.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string CreateTime{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday{ get; set;}

		/// <summary>
		/// Animal2 shows 0 as the female label and any other value as male.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int Male{ get; set;}

		/// <summary>
		/// Flag is shown as its own grid column and exported as cell 9.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string CreateTime2{ get; set;}

		/// <summary>
		/// IsError counts Birthday2 and Flag2 as present whenever they are non-null, even when
		/// empty.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Birthday2{ get; set;}

		/// <summary>
		/// Male2 is nullable so IsError can skip the Male check when it is missing.
		/// </summary>
		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual int? Male2{ get; set;}

		[NHibernate.Mapping.Attributes.PropertyAttribute()]
		public virtual string Flag2{ get; set;}
	}
}
