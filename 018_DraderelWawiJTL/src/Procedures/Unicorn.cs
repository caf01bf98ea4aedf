/*
 * Wraps stored-procedure calls against the merchandise management database in static methods, each
 * of which builds a parameter dictionary and hands it to DatabaseConnector.ExecuteProcedure. The
 * background-task methods create the procedures behind the shop activation wrappers.
 * CreateShopBackgroundTaskSingle installs per-article and per-shop procedures whose SQL text
 * embeds the configured database name and stock limits. CreateShopBackgroundTask then adds an
 * endless worker in master that runs the all-shops deactivate procedure and then the activate
 * procedure after each delay. Deactivation records each removed article with a timestamp in
 * draderel_tShopDeletedArtikel, and activation reads that table back. DropShopBackgroundTask
 * removes the procedures and the worker again.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.Procedures
{
    /// <summary>
    /// Stored procedures provided by unicorn for JTL-Wawi
    /// </summary>
    public static class Unicorn
    {
        #region Deleter

        /// <summary>
        /// Löscht nicht gültige Queues in der Warenwirtschaft
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="id"></param>
        public static void DeleteNonValid(DatabaseConnector wawi, long id)
        {
            // The single-id overload sends the id under the key kId to the WithRetry procedure.
            // Nothing is checked or returned on the C# side, so any error surfaces only through
            // ExecuteProcedure.
            wawi.ExecuteProcedure("draderel_spDelNonValidWithRetry", new Dictionary<string, object>()
            {
                { "kId", id }
            });
            return;
        }

        /// <summary>
        /// Löscht nicht gültige Queues in der Warenwirtschaft
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="idList"></param>
        public static void DeleteNonValid(DatabaseConnector wawi, string idList)
        {
            // The list overload sends the whole idList string unchanged under kIdList to the Multi
            // variant. The caller must therefore format it the way that procedure parses it; no
            // splitting or validation happens here.
            wawi.ExecuteProcedure("draderel_spDelNonValidMultiWithRetry", new Dictionary<string, object>()
            {
                { "kIdList", idList }
            });
            return;
        }

        /// <summary>
        /// Löscht den geslockten Wert in der Warenwirtschaft
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiId"></param>
        public static void Delete(DatabaseConnector wawi, long wawiId)
        {
            // Targets the Changed procedure rather than the NonValid one that DeleteNonValid uses,
            // keyed by kWawiId. Both overloads differ only in single value versus one list string.
            wawi.ExecuteProcedure("draderel_spDelChangedWithRetry", new Dictionary<string, object>()
            {
                { "kWawiId", wawiId }
            });
            return;
        }

        /// <summary>
        /// Löscht den geslockten Wert in der Warenwirtschaft
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiIdList"></param>
        public static void Delete(DatabaseConnector wawi, string wawiIdList)
        {
            // Same list convention as the DeleteNonValid list overload, with the string passed
            // unchanged under kWawiIdList.
            wawi.ExecuteProcedure("draderel_spDelChangedMultiWithRetry", new Dictionary<string, object>()
            {
                { "kWawiIdList", wawiIdList }
            });
            return;
        }

        #endregion Deleter

        #region Shop Artikel Manager

        /// <summary>
        /// Deaktiviert einen Artikel
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        /// <param name="wawiId"></param>
        /// <param name="benutzer"></param>
        public static void SetArticleShopInactive(DatabaseConnector wawi, long wawiShop, long wawiId, long benutzer = 1)
        {
            // Runs the procedure created in CreateShopBackgroundTaskSingle. With the delete
            // trigger disabled, it removes the article's tArtikelShop row for this shop. It then
            // replaces any queued tArtikel entry with a new tQueue row (platform 140, action 2).
            // Next it rewrites the article's draderel_tShopDeletedArtikel row with the current
            // date and writes a tLog line under benutzer. benutzer defaults to 1 when the caller
            // gives none.
            wawi.ExecuteProcedure("draderel_spSetSpecificArticleShopInactive", new Dictionary<string, object>()
            {
                { "kShop", wawiShop },
                { "kArtikel", wawiId },
                { "@kBenutzer", benutzer }
            });
            return;
        }

        /// <summary>
        /// Aktiviert einen Artikel
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        /// <param name="wawiId"></param>
        /// <param name="benutzer"></param>
        public static void SetArticleShopActive(DatabaseConnector wawi, long wawiShop, long wawiId, long benutzer = 1)
        {
            // Runs the activation procedure. It deletes queued tArtikel entries for the article
            // and deletes the existing tArtikelShop row. It then inserts a fresh row with cInet
            // 'Y' and nAktion 1 while the insert and delete triggers are disabled, and removes the
            // article from draderel_tShopDeletedArtikel. Errors in that block are swallowed by the
            // procedure, which re-enables both triggers in a separate TRY and still writes the
            // tLog entry.
            wawi.ExecuteProcedure("draderel_spSetSpecificArticleShopActive", new Dictionary<string, object>()
            {
                { "kShop", wawiShop },
                { "kArtikel", wawiId },
                { "@kBenutzer", benutzer }
            });
            return;
        }

        /// <summary>
        /// Deaktiviert alle (möglichen) Artikel
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        /// <param name="benutzer"></param>
        public static void SetAllArticleShopInactive(DatabaseConnector wawi, long wawiShop, long benutzer = 1)
        {
            // Deactivates every article in the shop that has stock tracking on, does not allow
            // negative stock, and has fVerfuegbar at or below the deactivationLimit baked into the
            // procedure. If a removed article has a parent with no other children left in the
            // shop, the parent is removed too. A second cursor then removes parent articles that
            // are in the shop with no children left there. Example: with limit 0, a child at 0
            // available is removed, and if it was the last child in the shop its parent follows.
            wawi.ExecuteProcedure("draderel_spSetAllArticleShopInactive", new Dictionary<string, object>()
            {
                { "kShop", wawiShop },
                { "@kBenutzer", benutzer }
            });
            return;
        }

        /// <summary>
        /// Aktiviert alle (möglichen) Artikel
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        /// <param name="benutzer"></param>
        public static void SetAllArticleShopActive(DatabaseConnector wawi, long wawiShop, long benutzer = 1)
        {
            // Re-adds only articles recorded as deleted for this shop more than one day ago whose
            // fVerfuegbar exceeds the activationLimit baked into the procedure. A child
            // (kVaterArtikel > 0) is re-added, and its parent as well if the parent is recorded as
            // deleted. An article without a parent is re-added only when none of its own children
            // are still recorded as deleted. Example: deleted at 10:00, it qualifies no earlier
            // than 10:00 the next day.
            wawi.ExecuteProcedure("draderel_spSetAllArticleShopActive", new Dictionary<string, object>()
            {
                { "kShop", wawiShop },
                { "@kBenutzer", benutzer }
            });
            return;
        }

        /// <summary>
        /// Aktiviert alle (möglichen) Artikel über alle unicorn-Shops
        /// </summary>
        /// <param name="wawi"></param>
        public static void SetAllArticleUnicornShopActive(DatabaseConnector wawi)
        {
            // Takes no parameters. It loops over every tShop row whose cAPIKey and cServerWeb are
            // both 'draderel' and runs the per-shop activate procedure for each one. The log user
            // is the first login containing 'unicorn' from a fixed database, then from the
            // configured one, and falls back to 1.
            wawi.ExecuteProcedure("draderel_spSetAllArticleUnicornShopActive", new Dictionary<string, object>());
            return;
        }

        /// <summary>
        /// Deaktiviert alle (möglichen) Artikel über alle unicorn-Shops
        /// </summary>
        /// <param name="wawi"></param>
        public static void SetAllArticleUnicornShopInactive(DatabaseConnector wawi)
        {
            // Same shop loop and user lookup as the activate variant, but it calls the per-shop
            // deactivate procedure. The background worker runs this one before the activate one in
            // each cycle.
            wawi.ExecuteProcedure("draderel_spSetAllArticleUnicornShopInactive", new Dictionary<string, object>());
            return;
        }

        #endregion Shop Artikel Manager

        #region Shop Kategorie / Artikel Manager

        /// <summary>
        /// Fügt alle Kategorien zu Kategorie-Shop hinzu.
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        public static void AddKategorieShop(DatabaseConnector wawi, long wawiShop)
        {
            // Shop ids of zero or below return at once without touching the database; the two
            // methods that follow use the same guard.
            if (wawiShop <= 0) return;

            // Passes the shop id under kShopId, the key shared by all three methods in this
            // region.
            wawi.ExecuteProcedure("draderel_spAddKategorieShop", new Dictionary<string, object>()
            {
                { "kShopId", wawiShop }
            });
            return;
        }

        /// <summary>
        /// Fügt alle Artikel zu Artikel-Shop hinzu.
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        public static void AddArtikelShop(DatabaseConnector wawi, long wawiShop)
        {
            // Same guard as AddKategorieShop: a non-positive shop id ends the call silently.
            if (wawiShop <= 0) return;

            // Calls the article counterpart of the category procedure with the same single kShopId
            // parameter.
            wawi.ExecuteProcedure("draderel_spAddArtikelShop", new Dictionary<string, object>()
            {
                { "kShopId", wawiShop }
            });
            return;
        }

        /// <summary>
        /// Entfernt Kategorien oder Artikel aus dem zugewiesenen Shop.
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="wawiShop"></param>
        public static void RemoveShopFromFather(DatabaseConnector wawi, long wawiShop)
        {
            // Non-positive shop ids are ignored here too, so a default or unset shop id never
            // reaches the procedure.
            if (wawiShop <= 0) return;

            // Sends only the shop id; which categories or articles are removed is decided entirely
            // by draderel_spRemoveShopFromFather.
            wawi.ExecuteProcedure("draderel_spRemoveShopFromFather", new Dictionary<string, object>()
            {
                { "kShopId", wawiShop }
            });
            return;
        }

        #endregion Shop Kategorie / Artikel Manager

        #region Background Tasks

        /// <summary>
        /// Erstellt nur die Hintergrundtask für sich, ohne den Starter
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="jtlAccess"></param>
        /// <param name="deactivationLimit"></param>
        /// <param name="activationLimit"></param>
        public static void CreateShopBackgroundTaskSingle(this DatabaseConnector wawi, JTLAccess jtlAccess, int deactivationLimit, int activationLimit)
        {
            // A null connector or access object makes the method return with nothing created and
            // no warning logged, so callers cannot tell this apart from success.
            if (wawi == null || jtlAccess == null) return;

            // Each procedure is created only when sysobjects has no object of that name. An
            // existing procedure is kept unchanged even if jtlAccess.Database or the limits now
            // differ, and new values only take effect after DropShopBackgroundTask. The database
            // name and both limits are written into the SQL text as literals. Creation runs in
            // dependency order, with the per-article procedures first and the all-shops ones last.
            // All creations share one try, so the first exception skips every later one.
            try
            {
                // spSetSpecificArticleShopInactive
                wawi.Execute($@"
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetSpecificArticleShopInactive')
EXEC('
    CREATE PROCEDURE draderel_spSetSpecificArticleShopInactive @kShop INT, @kArtikel INT, @kBenutzer INT
    AS
        DECLARE @kShopLocal INT
			SET @kShopLocal = @kShop
		DECLARE @kArtikelLocal INT
			SET @kArtikelLocal = @kArtikel
        DECLARE @kBenutzerLocal INT
            SET @kBenutzerLocal = @kBenutzer
        DECLARE @kEntryCount INT

		SET DEADLOCK_PRIORITY LOW

        BEGIN TRY
		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop DISABLE TRIGGER tgr_tArtikelShop_Connector_DELETE
		    DELETE FROM {jtlAccess.Database}.dbo.tArtikelShop WHERE kShop = @kShopLocal AND kArtikel = @kArtikelLocal
		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop ENABLE TRIGGER tgr_tArtikelShop_Connector_DELETE

		    DELETE FROM {jtlAccess.Database}.dbo.tQueue WHERE kShop = @kShopLocal AND cName = ''tArtikel'' AND kWert = @kArtikelLocal

		    INSERT INTO
			    {jtlAccess.Database}.dbo.tQueue
		    WITH (ROWLOCK)
			    (kShop, kPlattform, cName, kWert, nAction, kOption1, kOption2, nInBearbeitung)
		    VALUES
			    (@kShopLocal, 140, ''tArtikel'', @kArtikelLocal, 2, null, null, 0)

            BEGIN TRY
                SET @kEntryCount = (SELECT COUNT(kWawiId) FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WHERE kShopId = @kShopLocal AND kWawiId = @kArtikelLocal)
                IF (@kEntryCount > 0)
                    BEGIN
                        DELETE FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WHERE kShopId = @kShopLocal AND kWawiId = @kArtikelLocal        
                    END
                INSERT INTO {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WITH (ROWLOCK) (kWawiId, kShopId, dDeletionDate) VALUES (@kArtikelLocal, @kShopLocal, GETDATE())
            END TRY
            BEGIN CATCH
            END CATCH

        END TRY
        BEGIN CATCH
            BEGIN TRY
                ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop ENABLE TRIGGER tgr_tArtikelShop_Connector_DELETE
            END TRY
            BEGIN CATCH
            END CATCH
        END CATCH
		INSERT INTO
			{jtlAccess.Database}.dbo.tLog
			(dDatum, kBenutzer, cLog,  nTyp,  nVorgang )
		VALUES
			(GETDATE(),  @kBenutzerLocal,  ''unicorn 2: Artikel (kArtikel: '' + CAST(@kArtikelLocal AS VARCHAR(10)) + '') aus Shop (kShop: '' + CAST(@kShopLocal AS VARCHAR(10)) + '') entfernt'', 1,  2)
');
");

                // spSetSpecificArticleShopActive
                wawi.Execute($@"
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetSpecificArticleShopActive')
EXEC('
    CREATE PROCEDURE draderel_spSetSpecificArticleShopActive @kShop INT, @kArtikel INT, @kBenutzer INT
    AS
        DECLARE @kShopLocal INT
			SET @kShopLocal = @kShop
		DECLARE @kArtikelLocal INT
			SET @kArtikelLocal = @kArtikel
        DECLARE @kBenutzerLocal INT
            SET @kBenutzerLocal = @kBenutzer

		SET DEADLOCK_PRIORITY LOW

        BEGIN TRY
		    DELETE FROM {jtlAccess.Database}.dbo.tQueue WHERE kShop = @kShopLocal AND cName = ''tArtikel'' AND kWert = @kArtikelLocal

		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop DISABLE TRIGGER tgr_tArtikelShop_Connector_DELETE
		    DELETE FROM {jtlAccess.Database}.dbo.tArtikelShop WHERE kShop = @kShopLocal AND kArtikel = @kArtikelLocal
		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop ENABLE TRIGGER tgr_tArtikelShop_Connector_DELETE

		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop DISABLE TRIGGER tgr_tArtikelShop_Connector_INSERT

		    INSERT INTO
			    {jtlAccess.Database}.dbo.tArtikelShop
		    WITH (ROWLOCK)
			    (kArtikel, kShop, cInet, cDelInet, nAktion, nInBearbeitung)
		    VALUES
			    (@kArtikelLocal, @kShopLocal, ''Y'', '' '', 1, 0)

            DELETE FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WHERE kWawiId = @kArtikelLocal AND kShopId = @kShopLocal

        END TRY
        BEGIN CATCH
        END CATCH

        BEGIN TRY
		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop ENABLE TRIGGER tgr_tArtikelShop_Connector_INSERT
		    ALTER TABLE {jtlAccess.Database}.dbo.tArtikelShop ENABLE TRIGGER tgr_tArtikelShop_Connector_DELETE
        END TRY
        BEGIN CATCH
        END CATCH

		INSERT INTO
			{jtlAccess.Database}.dbo.tLog
			(dDatum, kBenutzer, cLog,  nTyp,  nVorgang )
		VALUES
			(GETDATE(),  @kBenutzerLocal,  ''unicorn 2: Artikel (kArtikel: '' + CAST(@kArtikelLocal AS VARCHAR(10)) + '') zu Shop (kShop: '' + CAST(@kShopLocal AS VARCHAR(10)) + '') hinzugefügt'', 1,  2)
');
");

                // spSetAllArticleShopInactive
                wawi.Execute($@"
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetAllArticleShopInactive')
EXEC('
    CREATE PROCEDURE draderel_spSetAllArticleShopInactive @kShop INT, @kBenutzer INT
    AS
        DECLARE @kVaterArtikel INT
        DECLARE @kKinderCount INT
        DECLARE @kShopLocal INT
			SET @kShopLocal = @kShop
		DECLARE @kArtikelLocal INT
        DECLARE @kBenutzerLocal INT
            SET @kBenutzerLocal = @kBenutzer

		SET DEADLOCK_PRIORITY LOW
		DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT kArtikel FROM {jtlAccess.Database}.dbo.vLagerbestandEx WITH (NOLOCK) WHERE fVerfuegbar <= {deactivationLimit} AND kArtikel IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikelShop WITH (NOLOCK) WHERE kShop = @kShopLocal AND kArtikel IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE cLagerAktiv = ''Y'' AND cLagerKleinerNull = ''N''))
		OPEN ins

			FETCH NEXT FROM ins INTO @kArtikelLocal
			WHILE (@@FETCH_STATUS = 0)
				BEGIN
					EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopInactive @kShop = @kShopLocal, @kArtikel = @kArtikelLocal, @kBenutzer = @kBenutzerLocal

                    SET @kVaterArtikel = (SELECT TOP 1 kVaterArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE kArtikel = @kArtikelLocal)
                    IF (@kVaterArtikel > 0)
                        BEGIN

                            SET @kKinderCount = (SELECT COUNT(kArtikel) FROM {jtlAccess.Database}.dbo.tArtikelShop WHERE kShop = @kShopLocal AND kArtikel IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE kVaterArtikel = @kVaterArtikel))
                            IF (@kKinderCount = 0)
                                BEGIN
                                    EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopInactive @kShop = @kShopLocal, @kArtikel = @kVaterArtikel, @kBenutzer = @kBenutzerLocal
                                END
                        END

					FETCH NEXT FROM ins INTO @kArtikelLocal
				END
		CLOSE ins
		DEALLOCATE ins

        DECLARE ins2 CURSOR READ_ONLY FAST_FORWARD FOR SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikelShop WITH (NOLOCK) WHERE kShop = @kShopLocal AND kArtikel IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE cLagerAktiv = ''Y'' AND cLagerKleinerNull = ''N'') AND kArtikel IN (SELECT kVaterArtikel FROM {jtlAccess.Database}.dbo.tArtikel)
		OPEN ins2

			FETCH NEXT FROM ins2 INTO @kVaterArtikel
			WHILE (@@FETCH_STATUS = 0)
				BEGIN
                    SET @kKinderCount = (SELECT COUNT(kArtikel) FROM {jtlAccess.Database}.dbo.tArtikelShop WHERE kShop = @kShopLocal AND kArtikel IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE kVaterArtikel = @kVaterArtikel))
                    IF (@kKinderCount = 0)
                        BEGIN
                            EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopInactive @kShop = @kShopLocal, @kArtikel = @kVaterArtikel, @kBenutzer = @kBenutzerLocal
                        END

					FETCH NEXT FROM ins2 INTO @kVaterArtikel
				END
		CLOSE ins2
		DEALLOCATE ins2
');
");

                // spSetAllArticleShopActive
                wawi.Execute($@"
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetAllArticleShopActive')
EXEC('
    CREATE PROCEDURE draderel_spSetAllArticleShopActive @kShop INT, @kBenutzer INT
    AS
       DECLARE @kVaterArtikel INT
       DECLARE @kVaterCount INT
       DECLARE @kKinderCount INT
       DECLARE @kShopLocal INT
			SET @kShopLocal = @kShop
		DECLARE @kArtikelLocal INT
        DECLARE @kBenutzerLocal INT
            SET @kBenutzerLocal = @kBenutzer

		SET DEADLOCK_PRIORITY LOW

		DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT kArtikel FROM {jtlAccess.Database}.dbo.vLagerbestandEx WITH (NOLOCK) WHERE fVerfuegbar > {activationLimit} AND kArtikel IN (SELECT kWawiId FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WITH (NOLOCK) WHERE kShopId = @kShopLocal AND GETDATE() > DATEADD(day, 1, dDeletionDate))
		OPEN ins

			FETCH NEXT FROM ins INTO @kArtikelLocal
			WHILE (@@FETCH_STATUS = 0)
				BEGIN				

                    SET @kVaterArtikel = (SELECT TOP 1 kVaterArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE kArtikel = @kArtikelLocal)
                    IF (@kVaterArtikel > 0)
                        BEGIN
                            EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopActive @kShop = @kShopLocal, @kArtikel = @kArtikelLocal, @kBenutzer = @kBenutzerLocal

                            SET @kVaterCount = (SELECT COUNT(kWawiId) FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WITH (NOLOCK) WHERE kShopId = @kShopLocal AND kWawiId = @kVaterArtikel)
                            IF (@kVaterCount > 0)
                                BEGIN                                    
                                    EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopActive @kShop = @kShopLocal, @kArtikel = @kVaterArtikel, @kBenutzer = @kBenutzerLocal
                                END
                        END
                    ELSE
                        BEGIN
                            SET @kKinderCount = (SELECT COUNT(kWawiId) FROM {jtlAccess.Database}.dbo.draderel_tShopDeletedArtikel WITH (NOLOCK) WHERE kShopId = @kShopLocal AND kWawiId IN (SELECT kArtikel FROM {jtlAccess.Database}.dbo.tArtikel WHERE kVaterArtikel = @kArtikelLocal))
                            IF (@kKinderCount = 0)
                                BEGIN
                                    EXEC {jtlAccess.Database}.dbo.draderel_spSetSpecificArticleShopActive @kShop = @kShopLocal, @kArtikel = @kArtikelLocal, @kBenutzer = @kBenutzerLocal
                                END
                        END

					FETCH NEXT FROM ins INTO @kArtikelLocal
				END
		CLOSE ins
		DEALLOCATE ins
');
");


                // sp draderel_spSetAllArticleUnicornShopActive
                wawi.Execute($@"
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetAllArticleUnicornShopActive')
EXEC('
    CREATE PROCEDURE draderel_spSetAllArticleUnicornShopActive
    AS
        DECLARE @kShopLocal INT
        DECLARE @kBenutzerLocal INT
        SET @kBenutzerLocal = 0

    		SET DEADLOCK_PRIORITY LOW

                BEGIN TRY
				    SET @kBenutzerLocal = (SELECT TOP 1 kBenutzer FROM eazybusiness.dbo.tbenutzer WHERE cLogin LIKE ''%unicorn%'')
                END TRY
                BEGIN CATCH
                END CATCH
                BEGIN TRY
                    IF (@kBenutzerLocal < 1)
                        BEGIN
                            BEGIN TRY
				                SET @kBenutzerLocal = (SELECT TOP 1 kBenutzer FROM {jtlAccess.Database}.dbo.tbenutzer WHERE cLogin LIKE ''%unicorn%'')
                            END TRY
                            BEGIN CATCH
                            END CATCH
                            BEGIN TRY
                                IF (@kBenutzerLocal < 1)
                                BEGIN
                                    SET @kBenutzerLocal = 1
                                END
                            END TRY
                            BEGIN CATCH
                            END CATCH
                        END
                END TRY
                BEGIN CATCH
                END CATCH

				DECLARE uni2shop CURSOR READ_ONLY FAST_FORWARD FOR SELECT kShop FROM {jtlAccess.Database}.dbo.tShop WITH (NOLOCK) WHERE cAPIKey = ''draderel'' AND cServerWeb = ''draderel''
				OPEN uni2shop

					FETCH NEXT FROM uni2shop INTO @kShopLocal
					WHILE (@@FETCH_STATUS = 0)
						BEGIN
							EXEC {jtlAccess.Database}.dbo.draderel_spSetAllArticleShopActive @kShop = @kShopLocal, @kBenutzer = @kBenutzerLocal
							FETCH NEXT FROM uni2shop INTO @kShopLocal
						END
				CLOSE uni2shop
				DEALLOCATE uni2shop
');
");

                // sp draderel_spSetAllArticleUnicornShopInactive
                wawi.Execute($@"
                IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetAllArticleUnicornShopInactive')
                EXEC('
                    CREATE PROCEDURE draderel_spSetAllArticleUnicornShopInactive
                    AS
                        DECLARE @kShopLocal INT
                        DECLARE @kBenutzerLocal INT
                        SET @kBenutzerLocal = 0

                        SET DEADLOCK_PRIORITY LOW

                        BEGIN TRY
				            SET @kBenutzerLocal = (SELECT TOP 1 kBenutzer FROM eazybusiness.dbo.tbenutzer WHERE cLogin LIKE ''%unicorn%'')
                        END TRY
                        BEGIN CATCH
                        END CATCH
                        BEGIN TRY
                            IF (@kBenutzerLocal < 1)
                                BEGIN
                                    BEGIN TRY
				                        SET @kBenutzerLocal = (SELECT TOP 1 kBenutzer FROM {jtlAccess.Database}.dbo.tbenutzer WHERE cLogin LIKE ''%unicorn%'')
                                    END TRY
                                    BEGIN CATCH
                                    END CATCH
                                    BEGIN TRY
                                        IF (@kBenutzerLocal < 1)
                                        BEGIN
                                            SET @kBenutzerLocal = 1
                                        END
                                    END TRY
                                    BEGIN CATCH
                                    END CATCH
                                END
                        END TRY
                        BEGIN CATCH
                        END CATCH

                        DECLARE uni2shop CURSOR READ_ONLY FAST_FORWARD FOR SELECT kShop FROM {jtlAccess.Database}.dbo.tShop WITH (NOLOCK) WHERE cAPIKey = ''draderel'' AND cServerWeb = ''draderel''
                        OPEN uni2shop

                            FETCH NEXT FROM uni2shop INTO @kShopLocal
                            WHILE (@@FETCH_STATUS = 0)
                                BEGIN
                                    EXEC {jtlAccess.Database}.dbo.draderel_spSetAllArticleShopInactive @kShop = @kShopLocal, @kBenutzer = @kBenutzerLocal
                                    FETCH NEXT FROM uni2shop INTO @kShopLocal
                                END
                        CLOSE uni2shop
                        DEALLOCATE uni2shop
                ');");
            }
            catch (Exception ex)
            {
                // The exception is only logged, so CreateShopBackgroundTask goes on to create the
                // worker even when some of these procedures were not created.
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Erstellt alle notwendigen Hintergrundtasks
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="jtlAccess"></param>
        /// <param name="deactivationLimit"></param>
        /// <param name="activationLimit"></param>
        /// <param name="intervallInMinutes">Gibt die Intervall in Minuten an. Minimum ist 5 Min, das Maximum ist 1 Tag.</param>
        /// <returns></returns>
        public static bool CreateShopBackgroundTask(DatabaseConnector wawi, JTLAccess jtlAccess, int deactivationLimit, int activationLimit, int intervallInMinutes = 15)
        {
            // Stays false only if an exception reaches the outer catch below.
            bool isSuccess = false;

            // Exceptions from the worker creation are rethrown into this try, which turns them
            // into a logged warning and a false result.
            try
            {
                // Runs first so the procedures the worker calls exist before the worker is
                // created. Its own failures are logged inside it and never reach this method.
                CreateShopBackgroundTaskSingle(wawi, jtlAccess, deactivationLimit, activationLimit);

                //--------------------------------------------------------
                // Background Worker
                //--------------------------------------------------------
                // 1439 Minuten = 23 Stunden 59 Minuten -> DELAY = '23:59:00.000'
                // 900 Minuten = 15 Stunden -> DELAY = '15:00:00.000'
                // 60 Minuten = 1 Stunde -> DELAY = '01:00:00.000'
                // 15 Minuten -> DELAY = '00:15:00.000'
                var delay = String.Empty;
                // Intervals below 5 minutes are raised to 5, so 0 or negative input still yields
                // "00:05:00.000".
                if (intervallInMinutes < 5) intervallInMinutes = 5;
                // The value is clamped to 1439 because WAITFOR DELAY takes a time of day. The
                // largest interval therefore comes out as "23:59:00.000", and nothing of one
                // day or more is ever built.
                if (intervallInMinutes > 1439) intervallInMinutes = 1439;
                // Below one hour, only the minute field is filled, for example 15 gives
                // "00:15:00.000".
                if (intervallInMinutes < 60)
                {
                    // D2 pads single digits, so 5 becomes "00:05:00.000".
                    delay = $"00:{intervallInMinutes.ToString("D2")}:00.000";
                }
                else // min. 60 Minuten
                {
                    // intervallInMinutes / 60 is already integer division, so Floor leaves the
                    // value as it is. For example, 90 gives 1.
                    int hours = Convert.ToInt32(Math.Floor(Convert.ToDouble(intervallInMinutes / 60)));
                    // The remainder fills the minute field: 90 gives 30, and 1439 gives 23 hours
                    // and 59 minutes.
                    int mins = intervallInMinutes - (hours * 60);
                    // Example: 90 minutes gives "01:30:00.000", and 60 gives "01:00:00.000".
                    delay = $"{hours.ToString("D2")}:{mins.ToString("D2")}:00.000";
                }

                // draderel_BackgroundWorker
                try
                {
                    // Creates the worker in master as an endless loop that waits the computed
                    // delay and then runs the configured database's Inactive and Active
                    // procedures. Like the other procedures it is created only when absent, so a
                    // changed interval or database name has no effect on an existing worker until
                    // it is dropped.
                    wawi.Execute(
                        $@"
USE master;
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_BackgroundWorker')
EXEC('
	CREATE PROCEDURE draderel_BackgroundWorker
	AS

		SET NOCOUNT ON;
		WHILE 1 = 1
			BEGIN
				WAITFOR DELAY ''{delay}''
				EXECUTE {jtlAccess.Database}.dbo.draderel_spSetAllArticleUnicornShopInactive
				EXECUTE {jtlAccess.Database}.dbo.draderel_spSetAllArticleUnicornShopActive
			END
');");
                }
                catch
                { throw; }

                // Autostart
                ExceptionUtils.DoCatched(() =>
                {
                    // The method only sets the startup option and does not execute the worker. The
                    // loop therefore starts when the SQL Server service next starts.
                    wawi.Execute("USE master; EXEC sp_procoption @ProcName = 'draderel_BackgroundWorker' , @OptionName = 'startup', @OptionValue = 'on'");
                });

                // This becomes true once the procedures and the worker have been attempted.
                // Failures inside DoCatched do not reach the outer catch, so true does not prove
                // that the startup option was set.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // Any failure that reaches this point, including one rethrown from the worker
                // creation, is logged and leaves the result false.
                Log.Warning(ex);
            }

            // Callers get true even if the startup option could not be set.
            return isSuccess;
        }

        /// <summary>
        /// Löscht alle Background Tasks.
        /// </summary>
        /// <param name="wawi"></param>
        /// <returns></returns>
        public static bool DropShopBackgroundTask(DatabaseConnector wawi)
        {
            // Callers are dropped before the procedures they call, and the startup option is
            // cleared before the worker itself is dropped.
            try
            {
                // Each DROP is wrapped on its own, so a procedure that does not exist does not
                // stop the remaining drops.
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleUnicornShopInactive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleUnicornShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleShopInactive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetSpecificArticleShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetSpecificArticleShopInactive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("USE master; EXEC sp_procoption @ProcName = 'draderel_BackgroundWorker' , @OptionName = 'startup', @OptionValue = 'off'"));
                // This is the only unwrapped statement. If dropping the worker throws, for example
                // because it does not exist, the method returns false. The six procedures above
                // are already gone at that point, and the block below is skipped.
                wawi.Execute("USE master; DROP PROCEDURE draderel_BackgroundWorker");

                // The same six drops run once more after the worker is gone. Any that were already
                // removed in the first round just fail inside DoCatched.
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleUnicornShopInactive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleUnicornShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetAllArticleShopInactive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetSpecificArticleShopActive"));
                ExceptionUtils.DoCatched(() => wawi.Execute("DROP PROCEDURE draderel_spSetSpecificArticleShopInactive"));

                // True confirms only that the worker drop did not throw. Failed procedure drops
                // are not reported.
                return true;
            }
            catch (Exception ex)
            {
                // Only the worker drop can bring control here, since every other statement is
                // wrapped.
                Log.Warning(ex);
                // False means the worker drop threw; drops already done before it are not undone.
                return false;
            }
        }

        #endregion Background Tasks

        #region NewTable Manage

        /// <summary>
        /// Fügt einen Produkttext ein oder aktualisiert ihn
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="artikel"></param>
        /// <param name="sprache"></param>
        /// <param name="kPlattform"></param>
        /// <param name="wawiShop"></param>
        /// <param name="artikelBeschreibungType"></param>
        /// <param name="text"></param>
        public static void AddOrUpdateProductText(DatabaseConnector wawi, Artikel artikel, Sprache sprache, int kPlattform, WawiShop wawiShop, ArtikelBeschreibungType artikelBeschreibungType, string text)
        {
            // The WawiId values of artikel, sprache and wawiShop are read without null checks, so
            // a null argument throws before any database call. The description type is passed as
            // the enum value itself, and text is passed as given.
            Dictionary<string, object> prozParameter = new Dictionary<string, object>()
            {
                { "kWawiArtId", artikel.WawiId },
                { "kSprache", sprache.WawiId },
                { "kPlattform", kPlattform },
                { "kShopId", wawiShop.WawiId },
                { "nArtikelBeschreibungType", artikelBeschreibungType },
                { "cText", text }
            };

            // Runs a single call with no result. Whether an insert or an update happens is left to
            // draderel_spAddOrUpdateProductText.
            wawi.ExecuteProcedure("draderel_spAddOrUpdateProductText", prozParameter);
        }

        #endregion NewTable Manage
    }
}
