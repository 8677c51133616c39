// Stands in for the XD ERP's SDK: the entity providers. They keep what they are given in the
// ERP's caches (GlobalVars), assign ids to new records, date what they save (DtAlt) and hand the
// records back.
using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.Entities;
using XDPeople.Utils;

namespace XDPeople.Data
{
    public interface IProvider<T>
    {
        bool Save(T entity, bool isNew);
        bool Delete(T entity);
    }

    /// <summary>A provider over one cached list: records are matched by key, new ones get the next free id.</summary>
    public abstract class CacheProvider<T> : IProvider<T> where T : class
    {
        private readonly Func<List<T>> _store;
        private readonly Func<T, object> _key;
        private readonly Func<T, int> _getId;
        private readonly Action<T, int> _setId;

        protected CacheProvider(DbUniversal db, Func<List<T>> store, Func<T, object> key, Func<T, int> getId, Action<T, int> setId)
        {
            Database = db;
            _store = store;
            _key = key;
            _getId = getId;
            _setId = setId;
        }

        protected DbUniversal Database { get; }

        protected List<T> Store => _store();

        protected T Find(Func<T, bool> match)
        {
            lock (Store) return Store.FirstOrDefault(match);
        }

        public virtual bool Save(T entity, bool isNew)
        {
            if (entity == null) return false;
            var store = Store;
            lock (store)
            {
                if (isNew && _getId(entity) == 0)
                    _setId(entity, store.Select(_getId).DefaultIfEmpty(0).Max() + 1);
                int index = IndexOf(store, entity);
                if (isNew ? index >= 0 : index < 0) return false;
                if (entity is IChangeDated dated) dated.DtAlt = DateTime.Now;
                if (isNew)
                {
                    store.Add(entity);
                    return true;
                }
                // A record saved again keeps the id it was given.
                if (_getId(entity) == 0) _setId(entity, _getId(store[index]));
                store[index] = entity;
                return true;
            }
        }

        public virtual bool Delete(T entity)
        {
            if (entity == null) return false;
            var store = Store;
            lock (store)
            {
                int index = IndexOf(store, entity);
                if (index < 0) return false;
                store.RemoveAt(index);
                return true;
            }
        }

        private int IndexOf(List<T> store, T entity)
        {
            var key = _key(entity);
            return store.FindIndex(e => Equals(_key(e), key));
        }
    }

    public class EntityProvider : IProvider<Entity>
    {
        public EntityProvider(DbUniversal db) { }

        public string GetNextFreeCustomerId()
        {
            lock (GlobalVars.GlobalDictionaryEntities)
                return (GlobalVars.GlobalDictionaryEntities.Keys.Select(k => long.TryParse(k, out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
        }

        public bool Save(Entity entity, bool isNew)
        {
            if (entity == null) return false;
            var entities = GlobalVars.GlobalDictionaryEntities;
            lock (entities)
            {
                if (string.IsNullOrEmpty(entity.KeyId))
                {
                    if (!isNew) return false;
                    entity.KeyId = GetNextFreeCustomerId();
                }
                if (entities.TryGetValue(entity.KeyId, out var existing) == isNew) return false;
                if (entity.Guid == Guid.Empty) entity.Guid = existing?.Guid ?? Guid.NewGuid();
                entity.DtAlt = DateTime.Now;
                entities[entity.KeyId] = entity;
                return true;
            }
        }

        public bool Delete(Entity entity)
        {
            lock (GlobalVars.GlobalDictionaryEntities)
                return entity?.KeyId != null && GlobalVars.GlobalDictionaryEntities.Remove(entity.KeyId);
        }
    }

    public class CurrencyProvider : CacheProvider<DocumentCurrencyBE>
    {
        public CurrencyProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalCurrencyList, e => e.KeyId, e => e.Id, (e, id) => e.Id = id) { }
    }

    public class ItemGroupProvider : CacheProvider<ItemGroupBE>
    {
        public ItemGroupProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListItemGroups, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }
    }

    public class ItemUnitProvider : CacheProvider<ItemUnitBE>
    {
        public ItemUnitProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListItemUnit, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }
    }

    public class PaymentModeProvider : CacheProvider<PaymentModeBE>
    {
        public PaymentModeProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListPaymentMode, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }
    }

    public class UserProvider : CacheProvider<UserBE>
    {
        public UserProvider() : this(Db.CurrentDatabase) { }

        public UserProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListEmployee, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }

        /// <summary>True for an active user whose stored password matches (no password: empty).</summary>
        public bool ValidateUserCredentials(UserBE user, string password)
        {
            var stored = user == null ? null : Find(u => u.Id == user.Id);
            return stored != null && !stored.Inactive && string.Equals(stored.Password ?? string.Empty, password ?? string.Empty, StringComparison.Ordinal);
        }
    }

    public class TaxProvider : CacheProvider<XConfigTaxesBE>
    {
        public TaxProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListTaxes, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }
    }

    public class TaxRegionProvider : CacheProvider<XConfigRegionBE>
    {
        public TaxRegionProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListRegions, e => e.Id, e => e.Id, (e, id) => { e.Id = id; if (string.IsNullOrEmpty(e.KeyId)) e.KeyId = id.ToString(); }) { }
    }

    public class TaxCountryProvider : CacheProvider<XConfigCountryBE>
    {
        public TaxCountryProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListCountries, e => e.KeyId, e => e.Id, (e, id) => e.Id = id) { }

        public XConfigCountryBE Get(int id) => Find(c => c.Id == id);
    }

    public class ItemProvider : CacheProvider<ItemBE>
    {
        public ItemProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListItemBE, e => e.KeyId, e => e.Id, (e, id) => { e.Id = id; if (string.IsNullOrEmpty(e.KeyId)) e.KeyId = id.ToString(); }) { }

        public ItemBE Get(int id) => Find(i => i.Id == id);

        public ItemBE Get(string keyId) => Find(i => string.Equals(i.KeyId, keyId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Stock per item and warehouse.</summary>
    public class ItemStockProvider : CacheProvider<ItemStockBE>
    {
        internal static readonly List<ItemStockBE> Stocks = new List<ItemStockBE>();

        public ItemStockProvider(DbUniversal db)
            : base(db, () => Stocks, e => e.ItemKeyId + "|" + e.WarehouseId + "|" + string.Join(",", (e.Attributes ?? new List<ItemStockAttribute>()).Select(a => a.ItemAttributeValueId)), e => 0, (e, id) => { }) { }

        public IEnumerable<ItemStockBE> GetAllForItem(string itemKeyId)
        {
            lock (Stocks) return Stocks.Where(s => string.Equals(s.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    /// <summary>Lots; reads hand out copies, as a database read would.</summary>
    public class ItemBatchProvider
    {
        internal static readonly List<ItemBatch> Batches = new List<ItemBatch>();

        public ItemBatchProvider(DbUniversal db, bool useTransaction) { }

        public ItemBatch Get(string batchKeyId, string itemKeyId)
        {
            lock (Batches) return Batches.FirstOrDefault(b => Matches(b, batchKeyId, itemKeyId))?.Copy();
        }

        public List<ItemBatch> GetAll(string itemKeyId, string attributeCode)
        {
            lock (Batches)
                return Batches.Where(b => string.Equals(b.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase)
                                          && (string.IsNullOrEmpty(attributeCode) || b.AttributeCode == attributeCode))
                              .Select(b => b.Copy()).ToList();
        }

        public bool Save(ItemBatch batch, bool isNew)
        {
            if (batch == null || string.IsNullOrWhiteSpace(batch.KeyId) || string.IsNullOrWhiteSpace(batch.ItemKeyId)) return false;
            lock (Batches)
            {
                int index = Batches.FindIndex(b => Matches(b, batch.KeyId, batch.ItemKeyId));
                if ((index < 0) == !isNew) return false;
                if (batch.Guid == Guid.Empty) batch.Guid = Guid.NewGuid();
                var stored = batch.Copy();
                stored.IsNew = false;
                if (isNew) Batches.Add(stored); else Batches[index] = stored;
                batch.IsNew = false;
                return true;
            }
        }

        private static bool Matches(ItemBatch b, string batchKeyId, string itemKeyId)
            => string.Equals(b.KeyId, batchKeyId, StringComparison.OrdinalIgnoreCase) && string.Equals(b.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase);
    }
}

namespace XDPeople.Data.Common
{
    public class TaxGroupProvider : CacheProvider<XConfigTaxGroupBE>
    {
        public TaxGroupProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListTaxesGroups, e => e.TaxId, e => e.TaxId, (e, id) => e.TaxId = id) { }
    }
}

namespace XDPeople.Framework
{
    using XDPeople.Data;

    public static class DataOperationsManager
    {
        public static bool Save<T>(IProvider<T> provider, T entity, bool isNew) => provider.Save(entity, isNew);

        public static bool Delete<T>(IProvider<T> provider, T entity) => provider.Delete(entity);
    }
}
