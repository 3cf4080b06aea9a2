using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Mail;
using System.Configuration;
using CyteTor.VALROVAN.LORRILIA.Models;
using CyteTor.VALROVAN.LORRILIA.ConfigurationSections;

namespace CyteTor.VALROVAN.LORRILIA.Services
{
    /// <summary>
    /// Třída, která zapouzdřuje volání tříd knihoven .NET poskytujících služby poštovního klienta.  
    /// </summary>
    public class Mailer
    {
        // Načte konfiguraci k mailovacímu systému.
        private static MailerConfiguration mailerConfig = (MailerConfiguration)ConfigurationManager.GetSection("mailerGroup/mailer");

        /// <summary>Booleovská proměnná, která určuje, zda je služba poštovního systému předepsaná v konfiguračním souboru zapnuta.</summary>
        public static bool IsServiceOn
        {
            // Assumes the mailerGroup/mailer section exists. If it does not, mailerConfig is null
            // and every member here throws.
            get { return mailerConfig.Active; }
        }

        /// <summary>
        /// Odešle mail jednomu příjemci.        
        /// </summary>
        /// <param name="from">E-mailová adresa odesílatele poštovní zprávy.</param>
        /// <param name="to">E-mailová adresa přijemce poštovní zprávy.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendOne(string from, string to, string subject, string body, bool isBodyHtml = false)
        {
            // Ověří, jestli je mailovací služba zapnutá, pokud nastavení in the configuration is to false (mailerConfig.Active) is false. 
            // Plus ověří, jestli sou parametry from/to neprázdné.
            if (!mailerConfig.Active || String.IsNullOrEmpty(from) || String.IsNullOrEmpty(to))
                return false;

            bool isSuccessfulSend = false;

            // From here on, a malformed address rejected by the MailMessage constructor and any
            // SMTP error are logged and turned into false.
            try
            {
                // The parameterless SmtpClient takes its host, port and credentials from the
                // application's system.net mailSettings configuration.
                using (MailMessage mail = new MailMessage(from, to, subject, body))
                using (SmtpClient SmtpServer = new SmtpClient())
                {
                    mail.IsBodyHtml = isBodyHtml;
                    SmtpServer.Send(mail);
                    // Set only after Send returns without throwing.
                    isSuccessfulSend = true;
                }
            }
            catch (Exception e) { isSuccessfulSend = false; ErrorLogger.LogError(e); }

            // True means the SMTP server accepted the message, not that it was delivered.
            return isSuccessfulSend;
        }

        /// <summary>
        /// Odešle mail jednomu příjemci jménem e-mailové adresy podporovatele akce nastavené v konfiguračním souboru.        
        /// </summary>
        /// <param name="to">E-mailová adresa přijemce poštovní zprávy.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendOne(string to, string subject, string body, bool isBodyHtml = false)
        {
            // The sender comes from configuration. If FromAdress is empty, nothing is sent and
            // false is returned.
            return SendOne(mailerConfig.FromAdress, to, subject, body, isBodyHtml);
        }

        /// <summary>
        /// Odešle mail více příjemcům.        
        /// </summary>
        /// <param name="from">E-mailová adresa odesílatele poštovní zprávy.</param>
        /// <param name="to">E-mailová adresa přijemce poštovní zprávy.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendMany(string from, IList<string> to, string subject, string body, bool isBodyHtml = false)
        {
            // Ověří, jestli je mailovací služba zapnutá, pokud nastavení in c configuration is to false (mailerConfig.Active) is false. 
            // Ověří jestli je seznam mailovách adres příjemců poštovní zprávy prázdný, pokud ja, nemůže se nic zaslat. 
            // Plus ověří, jestli sou parametry from/to neprázdné.
            if (!mailerConfig.Active || to.Count == 0 || String.IsNullOrEmpty(from))
                return false;

            // The recipient list must not be null, because the Count check above runs outside the
            // try and would throw.
            bool isSuccessfulSend = false;

            try
            {
                using (MailMessage mail = new MailMessage())
                using (SmtpClient SmtpServer = new SmtpClient())
                {
                    // A malformed sender address throws FormatException here, inside the try, so
                    // it is logged and false is returned.
                    mail.From = new MailAddress(from);
                    mail.Subject = subject;
                    mail.Body = body;
                    // All recipients go into one To header, so each recipient sees the others.
                    // SendManyBcc hides them.
                    foreach(string maTo in to)
                        // Přidá příjemce pošty do kolekce příjemců.
                        // Kontroluje se, jestli jsou mailové adresy neprázdné, protoze ne všichni zadali svoje mailové adresy.
                        if (!String.IsNullOrEmpty(maTo))
                            mail.To.Add(maTo);
                    mail.IsBodyHtml = isBodyHtml;

                    // If every address was empty, no recipient was added and Send throws
                    // InvalidOperationException, which is logged and yields false.
                    SmtpServer.Send(mail);
                    isSuccessfulSend = true;
                }
            }
            catch (Exception e) { isSuccessfulSend = false; ErrorLogger.LogError(e); }

            return isSuccessfulSend;
        }

        /// <summary>
        /// Odešle mail více příjemcům jménem e-mailové adresy podporovatele akce nastavené v konfiguračním souboru.        
        /// </summary>
        /// <param name="to">E-mailová adresa přijemce poštovní zprávy.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendMany(IList<string> to, string subject, string body, bool isBodyHtml = false)
        {
            // As in the overload above, an empty configured FromAdress makes this return false.
            return SendMany(mailerConfig.FromAdress, to, subject, body, isBodyHtml);
        }

        /// <summary>
        /// Odešle mail více příjemcům (příjemci budou uvedeni ve skrytém odkazu).        
        /// </summary>
        /// <param name="from">E-mailová adresa odesílatele poštovní zprávy.</param>
        /// <param name="toBcc">E-mailová adresa přijemce poštovní zprávy, která forma skrytého odkazu.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendManyBcc(string from, IList<string> toBcc, string subject, string body, bool isBodyHtml = false)
        {
            // Ověří, jestli je mailovací služba zapnutá, pokud nastavení in c configuration is to false (mailerConfig.Active) is false. 
            // Ověří jestli je seznam mailovách adres příjemců poštovní zprávy prázdný, pokud ja, nemůže se nic zaslat. 
            // Plus ověří, jestli sou parametry from/to neprázdné.
            if (!mailerConfig.Active || toBcc.Count == 0 || String.IsNullOrEmpty(from))
                return false;

            // As in SendMany, a null toBcc throws at the Count check above rather than returning
            // false.
            bool isSuccessfulSend = false;

            try
            {
                using (MailMessage mail = new MailMessage())
                using (SmtpClient SmtpServer = new SmtpClient())
                {
                    mail.From = new MailAddress(from);
                    mail.Subject = subject;
                    mail.Body = body;
                    // Recipients are added only as Bcc, so To stays empty and no recipient sees
                    // the others.
                    foreach (string maTo in toBcc)
                        // Kontroluje se, jestli jsou mailové adresy neprázdné, protoze ne všichni zadali svoje mailové adresy.
                        if (!String.IsNullOrEmpty(maTo))
                            mail.Bcc.Add(maTo);
                    mail.IsBodyHtml = isBodyHtml;

                    // If toBcc held no non-empty address, Send throws because the message has no
                    // recipients, and the catch turns that into false.
                    SmtpServer.Send(mail);
                    isSuccessfulSend = true;
                }
            }
            catch (Exception e) { isSuccessfulSend = false; ErrorLogger.LogError(e); }

            return isSuccessfulSend;
        }

        /// <summary>
        /// Odešle mail více příjemcům (skrytý odkaz) jménem e-mailové adresy podporovatele akce nastavené v konfiguračním souboru.        
        /// </summary>
        /// <param name="to">E-mailová adresa přijemce poštovní zprávy, která forma skrytého odkazu.</param>
        /// <param name="subject">Předmět poštovní zprávy.</param>
        /// <param name="body">Obsah poštovní zprávy.</param>
        /// <param name="isBodyHtml">Pokud je předaná hodnota true, tak poštovní program bude interpretovat telo poštovní zprávy jako formátovaný HTML text.</param>
        /// <returns>Metoda vrací hodnotu true, pokud odesílání proběhlo bez problému; jinak je vrácena hodnota false.</returns>
        public static bool SendManyBcc(IList<string> to, string subject, string body, bool isBodyHtml = false)
        {
            // An empty configured FromAdress makes this return false without sending.
            return SendManyBcc(mailerConfig.FromAdress, to, subject, body, isBodyHtml);
        }
    }
}
