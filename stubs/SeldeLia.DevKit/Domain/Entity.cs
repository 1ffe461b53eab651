// Stand-in for the SeldeLia.DevKit framework: the entity base, its timestamp and the repository contract.
using MongoDB.Bson;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Domain.Entities
{
    public abstract class Entity
    {
        protected Entity()
        {
            Id = ObjectId.GenerateNewId().ToString();
            CreationTime = Timestamp.CreateUtcNow();
        }

        public string Id { get; private set; }
        public Timestamp CreationTime { get; private set; }

        protected void SetId(string id) => Id = id;
    }
}

namespace SeldeLia.DevKit.Domain.ValueObjects
{
    /// <summary>A UTC time stored with its year, month and day beside it, so they can be grouped on.</summary>
    public class Timestamp
    {
        private Timestamp() { }

        public DateTime DateTime { get; private set; }
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }

        public static Timestamp CreateUtcNow()
        {
            var now = DateTime.UtcNow;
            return new Timestamp { DateTime = now, Year = now.Year, Month = now.Month, Day = now.Day };
        }
    }
}

namespace SeldeLia.DevKit.Domain.Services
{
    public interface IBaseRepository<T> where T : Entities.Entity
    {
        T GetById(string id);
        Task<T> GetByIdAsync(string id);
        Task<IEnumerable<T>> GetListAsync();
        void Add(T entity);
        void Update(T entity);
        Task UpdateAsync(T entity);
        void AddOrUpdate(T entity);
        Task AddOrUpdateAsync(T entity);
        Task DeleteAsync(string id);
    }
}
