using MongoDB.Bson;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PowerAutomateFlowGenerator.Services
{
    /// <summary>
    /// Process-wide holder for the MongoDB database handle. Instance only builds the object;
    /// InitializeAsync must run before GetCollection or logs, or _database is still null.
    /// </summary>
    public class MongoDbContext
    {
        // Singleton instance
        private static MongoDbContext instance;
        private static readonly object lockObject = new object();
        private MongoDB.Driver.IMongoDatabase _database;
        public MongoDB.Driver.IMongoDatabase Database => _database;

        // Store logger
        public static Logs logger = new Logs();

        /// <summary>
        /// Throws on a null or empty connection string. Any other failure is shown in a message box
        /// and thrown on, so the caller knows _database was not set.
        /// </summary>
        public async Task InitializeAsync(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {

                // You can throw a specific exception or handle it accordingly
                throw new InvalidOperationException("Connection string is empty.");

            }

            try
            {
                var client = new MongoClient(connectionString);

                // The database name is fixed; the connection string chooses only the server.
                _database = client.GetDatabase("poweriq");


            }
            catch (Exception ex)
            {
                // The second argument of MessageBox.Show is the caption, so the exception text
                // appears in the title bar.
                MessageBox.Show("Failed to connect to the database", ex.Message);
                throw;
            }

        }

        // Private constructor to initialize the MongoDB client
        private MongoDbContext() { }





        /// <summary>
        /// Writes one error record synchronously to the Errorlogs collection. Before a database
        /// is set there is nowhere to write, and the record is dropped.
        /// </summary>
        public void logs(ErrorLogs errorLog)
        {
            if (_database == null)
                return;
            var collection = GetCollection<ErrorLogs>("Errorlogs");

            collection.InsertOne(errorLog);
        }

        public IMongoCollection<T> GetCollection<T>(string name)
        {
            return _database.GetCollection<T>(name);
        }

        // Public property to access the singleton instance
        public static MongoDbContext Instance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner test stops two threads that both passed the outer test from each
                // creating one.
                if (instance == null)
                {
                    // For thread safety, use lock()
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new MongoDbContext();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
