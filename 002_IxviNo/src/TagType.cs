/*
 * Plain id and name pair, with no database mapping attributes.
 */
namespace IxviNo {
    public class TagType {
        #region emum
        public int Id { get; set; }

        public string Name { get; set; }
        #endregion
    }
}
