using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class IntegrityError
    {
      [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int ID { get; set; }

      /// <summary>
      /// Taken from DateTime.Now when the error is logged, so it is server local time, not UTC.
      /// </summary>
      public DateTime DateTime { get; set; }

      public string Message { get; set; }
  }

  public class IntegrityErrorLogger
  {
      public static bool LogIntegrityError(string message)
      {
            // Kontrola, jestli zpráva není prázdný string nebo null;
            if (string.IsNullOrEmpty(message))
                return false;

            // Vytváření Entity objektu IntegrityError;
            IntegrityError errorItem = new IntegrityError();

            // Nastavení hodnoty DateTime člena v objektu errorItem na aktuální čas;
            errorItem.DateTime = DateTime.Now;
            // Nastavení hodnoty Message člena v objektu errorItem na předanou zprávu;
            errorItem.Message = message;

            // Vlastní kontext pro každý zápis (kontext nelze sdílet mezi požadavky);
            using (StandardDbContext dbContext = new StandardDbContext())
            {
                // Pridani objektu IntegrityError do kolekce objektů IntegrityErrors;
                dbContext.IntegrityErrors.Add(errorItem);
                // Uložení změn do databáze;
                dbContext.SaveChanges();
            }

            // Reached only after SaveChanges succeeds. A database failure throws out of this
            // method rather than returning false, so false means only an empty message.
            return true;
      }
  }
}
