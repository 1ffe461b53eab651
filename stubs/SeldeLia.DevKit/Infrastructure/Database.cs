// Stand-in for the SeldeLia.DevKit framework: the MongoDB context and base repository.
using System.Reflection;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Services;

namespace SeldeLia.DevKit.Infrastructure.Database
{
    public class MongoDbSettings
    {
        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
    }

    /// <summary>
    /// Sets every IMongoCollection property of the derived context to the collection named prefix + property
    /// name, then lets the derived context create its indexes.
    /// </summary>
    public abstract class MongoDbContext
    {
        private static readonly object ClassMapLock = new();

        protected MongoDbContext(MongoDbSettings settings, string collectionPrefix)
        {
            var database = new MongoClient(settings.ConnectionString).GetDatabase(settings.DatabaseName);
            var getCollection = typeof(IMongoDatabase).GetMethod(nameof(IMongoDatabase.GetCollection));

            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IMongoCollection<>)))
            {
                var documentType = property.PropertyType.GetGenericArguments()[0];
                RegisterClassMap(documentType);
                property.SetValue(this, getCollection!.MakeGenericMethod(documentType).Invoke(database, [collectionPrefix + property.Name, null]));
            }

            CreateIndexes();
        }

        protected abstract void CreateIndexes();

        /// <summary>
        /// Entities have no parameterless constructor and private setters: they are read back by creating the
        /// object uninitialized and setting every stored member.
        /// </summary>
        private static void RegisterClassMap(Type documentType)
        {
            lock (ClassMapLock)
            {
                if (BsonClassMap.IsClassMapRegistered(documentType))
                    return;

                var classMap = new BsonClassMap(documentType);
                classMap.AutoMap();
                classMap.SetCreator(() => RuntimeHelpers.GetUninitializedObject(documentType));
                BsonClassMap.RegisterClassMap(classMap);
            }
        }
    }

    public class MongoDbBaseRepository<T>(IMongoCollection<T> collection) : IBaseRepository<T> where T : Entity
    {
        public T GetById(string id) => collection.Find(e => e.Id == id).FirstOrDefault();

        public async Task<T> GetByIdAsync(string id) => await collection.Find(e => e.Id == id).FirstOrDefaultAsync();

        public async Task<IEnumerable<T>> GetListAsync() => await collection.Find(FilterDefinition<T>.Empty).ToListAsync();

        public void Add(T entity) => collection.InsertOne(entity);

        public void Update(T entity) => collection.ReplaceOne(e => e.Id == entity.Id, entity);

        public Task UpdateAsync(T entity) => collection.ReplaceOneAsync(e => e.Id == entity.Id, entity);

        public void AddOrUpdate(T entity) => collection.ReplaceOne(e => e.Id == entity.Id, entity, new ReplaceOptions { IsUpsert = true });

        public Task AddOrUpdateAsync(T entity) => collection.ReplaceOneAsync(e => e.Id == entity.Id, entity, new ReplaceOptions { IsUpsert = true });

        public Task DeleteAsync(string id) => collection.DeleteOneAsync(e => e.Id == id);
    }
}
