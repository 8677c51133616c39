// Stand-in for combit List & Label's repository types (combit.Reporting.Repository): the interface a report
// repository implements and the item it stores. The stand-in keeps an item's display name as its descriptor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace combit.Reporting.Repository
{
    public interface IRepository
    {
        bool ContainsItem(string id);
        void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream);
        void DeleteItem(string id);
        IEnumerable<RepositoryItem> GetAllItems();
        RepositoryItem GetItem(string id);
        void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken);
        bool LockItem(string id);
        void UnlockItem(string id);
    }

    public class RepositoryItem
    {
        public RepositoryItem(string internalID, string descriptor, string type, DateTime lastModificationUTC)
        {
            InternalID = internalID;
            Descriptor = descriptor;
            Type = type;
            LastModificationUTC = lastModificationUTC;
        }

        public string InternalID { get; }
        public string Descriptor { get; set; }
        public string Type { get; }
        public DateTime LastModificationUTC { get; set; }

        public string ExtractDisplayName(int languageIndex)
        {
            return Descriptor;
        }
    }
}

namespace combit.ListLabel28
{
    // The callers import this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
