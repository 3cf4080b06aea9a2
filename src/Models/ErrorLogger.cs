/*
 * Writes an exception's full text and the current time as one row of the Errors table. It does
 * this only when the errorLogger configuration section exists and is active, and the return value
 * tells whether a row was written.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using CyteTor.VALROVAN.LORRILIA.ConfigurationSections;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class Error
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        public DateTime DateTime { get; set; }

        public string Message { get; set; }
    }

    public class ErrorLogger
    {
        // Načte konfiguraci error loggeru.
        private static ErrorLoggerConfiguration config = (ErrorLoggerConfiguration)ConfigurationManager.GetSection("errorLoggerGroup/errorLogger");

        public static bool LogError(Exception e)
        {
            if (e == null || config == null || !config.Active)
                return false;

            // A context of its own is opened and saved, so the error row is stored without saving
            // any caller's pending changes.
            using (StandardDbContext dbContext = new StandardDbContext())
            {
                dbContext.Errors.Add(new Error { DateTime = DateTime.Now, Message = e.ToString() });
                dbContext.SaveChanges();
            }

            return true;
        }
    }
}
