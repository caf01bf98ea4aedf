/*
 * Runs external workflow events for orders and customers by calling a function of the configured
 * assembly through X86Caller. The constructor reads the assembly path and database access from the
 * shop settings and resolves the Wawi user id once. Auftrag and Kunde then pass these values, the
 * object's WawiId and the event number to the call. Both log errors as warnings instead of
 * throwing.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.Workflow
{
    /// <summary>
    /// Verbindung zwischen unicorn und JTL-Workflow
    /// </summary>
    public class JTLWorkflow
    {
        public const string AssemblyName = "JTLwawiExtern.dll";
        private readonly string assemblyPath;
        private readonly JTLAccess jtlAccess;
        /// <summary>
        /// Stays 1 if the unicorn user lookup in the constructor fails.
        /// </summary>
        private readonly int benutzerId = 1;

        /// <summary>
        /// Passed as its int value, so these numbers, not the member names, reach the external
        /// call.
        /// </summary>
        public enum AuftragEvent
        {
            AuftragErstellt = 1,
            AuftragGelöscht = 2,
            AuftragGeändert = 3,
            AuftragAusgeliefert = 4,
            AuftragStorniert = 5,
            AuftragZusammengefasst = 6,
            AuftragAbgesplittet = 7,
            AuftragOhneVersandAbgeschlossen = 9,
            AuftragKomplettBezahlt = 10
        }

        public enum KundeEvent
        {
            KundeErstellt = 1,
            KundeGeändert = 2,
        }

        public JTLWorkflow(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            // Assemblypath referenced local in Call
            assemblyPath = shopSettings.JTLWorkflowAssemblyPath;
            jtlAccess = shopSettings.JtlAccess;

            try
            {
                TBenutzer tBenutzer = TBenutzer.GetOrCreateUnicornBenutzer(unicorn, shop);
                // The id is narrowed to int for the external call.
                benutzerId = (int)tBenutzer.Id;
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Datei-Workflow für Aufträge ausführen
        /// </summary>
        /// <param name="bestellung"></param>
        /// <param name="eventId"></param>
        public void Auftrag(Bestellung bestellung, AuftragEvent eventId)
        {
            try
            {
                // The arguments are positional: assembly path, instance, database, user, password,
                // user id, order WawiId and event number.
                X86Caller.Call("Workflow", "JTL_WorkflowAuftrag", new object[] {assemblyPath, jtlAccess.Instance, jtlAccess.Database, jtlAccess.User, jtlAccess.Password, benutzerId, bestellung.WawiId, (int)eventId});
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Datei-Workflow für Kunden ausführen
        /// </summary>
        /// <param name="kunde"></param>
        /// <param name="eventId"></param>
        public void Kunde(Kunde kunde, KundeEvent eventId)
        {
            try
            {
                // Same argument order as Auftrag, but with the customer's WawiId and the customer
                // event number.
                X86Caller.Call("Workflow", "JTL_WorkflowKunde", new object[] {assemblyPath, jtlAccess.Instance, jtlAccess.Database, jtlAccess.User, jtlAccess.Password, benutzerId, kunde.WawiId, (int)eventId});
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }
    }
}
