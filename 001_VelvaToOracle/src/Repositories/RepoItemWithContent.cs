/*
 * Holds one row read by GetProjectItemsWithContent, using nulls for NULL columns and keeping the
 * timestamp in DateTime.ToBinary form.
 */
namespace VelvaTo.Oracle.Repositories
{
    public class RepoItemWithContent
    {
        public string ItemID { get; set; }

        public string Type { get; set; }

        public string Descriptor { get; set; }

        public long? TimestampUTC { get; set; }

        public byte[] FileContent { get; set; }

        public int? ProjectID { get; set; }
    }
}
