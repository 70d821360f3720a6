/*
 * Turns exceptions or plain messages into ErrorLogs records, each stamped with a new ObjectId and
 * the UTC time, and hands every record to the shared MongoDbContext.Instance through its logs
 * method.
 */
using MongoDB.Driver;
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Windows;
using PowerAutomateFlowGenerator.Models;

namespace PowerAutomateFlowGenerator.Services
{
    public class Logs
    {
        private IMongoCollection<ErrorLogs> _errorLogs;

        public IMongoCollection<ErrorLogs> ErrorLog
        {
            get { return _errorLogs; }
        }

        public MongoDbContext _dbContext;

        /// <summary>
        /// Stores the exception's Message and StackTrace, with createdBy as the Source. The
        /// singleton context is fetched on every call, so this instance needs no setup before
        /// logging.
        /// </summary>
        public void LogError(Exception exception, string createdBy)
        {
            var errorLog = new ErrorLogs
            {
                ErrorID = ObjectId.GenerateNewId(), // Generate a new ObjectId for the errorId
                ErrorMessage = exception.Message,
                Description = exception.StackTrace, // Stack trace can be useful for detailed logs
                CreatedOn = DateTime.UtcNow, // Log the timestamp
                Source = createdBy // Assuming 'createdBy' can be the identifier for the logging user or system
            };

            _dbContext = MongoDbContext.Instance;
            _dbContext.logs(errorLog);      
        }

        /// <summary>
        /// Puts the one text into message, description and source alike, since there is no
        /// exception to draw details from.
        /// </summary>
        public void LogNormalError(string createdBy)
        {
            var errorLog = new ErrorLogs
            {
                ErrorID = ObjectId.GenerateNewId(), // Generate a new ObjectId for the errorId
                ErrorMessage = createdBy,
                Description = createdBy,
                CreatedOn = DateTime.UtcNow, // Log the timestamp
                Source = createdBy // Assuming 'createdBy' can be the identifier for the logging user or system
            };

            _dbContext = MongoDbContext.Instance;
            _dbContext.logs(errorLog);
        }

        /// <summary>
        /// Informational messages take the same path, so they are stored as error log records.
        /// </summary>
        public void LogInformation(string message)
        {
            LogNormalError(message);
        }
    }
}
