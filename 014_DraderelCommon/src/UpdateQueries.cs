/*
 * Brings databases up to date by running, once per program version, lists of SQL statements kept
 * in two static dictionaries keyed by version string. CheckWawi sends each pending version's wawi
 * list to one connector. CheckUnicorn sends each unicorn statement to the unicorn, master and
 * licence connectors in turn, and afterwards runs a combined resource script on unicorn alone.
 * Both walk VersionUtils.Versions in ascending order and treat a version as pending when its
 * string is missing from a finished list held in ApplicationSettings, or when it equals
 * excludingVersion. They log and swallow every failing statement, mark each pending version
 * finished, and store the list back into the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Properties;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Common
{
    /// <summary>
    /// Holds no instance state: everything is static, so both dictionaries are built once when the
    /// type initializes, and the Check methods only read them. Because the dictionaries use
    /// collection initializers, a key written twice would throw during type initialization and make
    /// the whole class unusable, so each version string may appear only once per dictionary. Key
    /// order inside a dictionary has no effect, because execution order comes from sorting
    /// VersionUtils.Versions. Neither initializer refers to the other, so declaring
    /// unicornVersionQueries after the methods changes nothing.
    /// </summary>
    public class UpdateQueries
    {
        /// <summary>
        /// Maps a version string to the statements CheckWawi runs, in list order, on the wawi
        /// connector. CREATE VIEW and CREATE PROCEDURE must open their own batch, so here they are
        /// wrapped as IF NOT EXISTS (lookup in sysobjects) EXEC('…'). The existence test can then
        /// precede them, and a repeat run skips creation instead of failing. Inside the EXEC text
        /// every quote is doubled, so ''0'' reaches the server as '0' and '''' as an empty literal.
        /// </summary>
        private static readonly Dictionary<string, List<string>> wawiVersionQueries = new Dictionary<string, List<string>>
        {
            {
                "2.1.0.33",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "UPDATE tShop SET nTyp = 3 WHERE cAPIKEY = 'draderel'",
                    @"ALTER VIEW draderel_vKategorieStruktur 
                        AS
	                     WITH ebeneCTE (kKategorie, kEbene)
	                     AS
	                     (
		                    SELECT kKategorie, 0 AS Ebene FROM tKategorie WHERE kOberkategorie=0
		                    UNION ALL
		                    SELECT tKategorie.kKategorie, kEbene + 1 
		                    FROM tKategorie 
		                    INNER JOIN ebeneCTE ON tKategorie.kOberkategorie = ebeneCTE.kKategorie
	                     )
                            SELECT			
			                    vStandardKategorie.kKategorie AS kKategorie, 
			                    vStandardKategorie.kOberKategorie AS kOberKategorie,
			                    ROW_NUMBER() OVER(ORDER BY ebeneCTE.kEbene, vStandardKategorie.nSort, vStandardKategorie.cName) AS kUnicornSort,
			                    vStandardKategorie.cName AS cName,
			                    ebeneCTE.kEbene AS kEbene,
			                    vStandardKategorie.cAktiv AS cAktiv
		                    FROM vStandardKategorie 
		                    LEFT JOIN ebeneCTE 
			                    ON ebeneCTE.kKategorie = vStandardKategorie.kKategorie
		                    WHERE ebeneCTE.kEbene IS NOT NULL",
                    @"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vEbayPortalId')
EXEC('
    CREATE VIEW draderel_vEbayPortalId 
    AS
        SELECT 
			''ebay'' AS cMarketplace, 
			tArtikel.cBarcode AS cEan, 
			ebay_item.PrimaryCategoryId AS cPortalId1, 
			ebay_item.SecondaryCategoryId AS cPortalId2 
		FROM 
			ebay_item 
		JOIN 
			tArtikel 
		ON 
			tArtikel.kArtikel = ebay_item.kArtikel 
		WHERE 
			tArtikel.cBarcode IS NOT NULL AND 
			tArtikel.cBarcode != '''' AND 
			(ebay_item.PrimaryCategoryId > 0 OR ebay_item.SecondaryCategoryId > 0)
		GROUP BY 
			tArtikel.cBarcode, 
			ebay_item.PrimaryCategoryId, 
			ebay_item.SecondaryCategoryId;
');",
					@"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vAmazonPortalId')
EXEC('
    CREATE VIEW draderel_vAmazonPortalId 
    AS
        SELECT 
			''amazon'' as cMarketplace, 
			tArtikel.cBarcode as cEan, 
			pf_amazon_ItemMapping.cValue as cPortalId1 
		FROM 
			pf_amazon_Item 
		JOIN
			pf_amazon_ItemMapping 
		ON
			pf_amazon_ItemMapping.kItem = pf_amazon_Item.kItem
		JOIN
			tArtikel
		ON 
			tArtikel.kArtikel = pf_amazon_Item.kArtikel 
		WHERE 
			pf_amazon_ItemMapping.cKey = ''recommended_browse_nodes'' AND
			tArtikel.cBarcode IS NOT NULL AND 
			tArtikel.cBarcode != '''' AND
			pf_amazon_ItemMapping.cValue IS NOT NULL AND 
			pf_amazon_ItemMapping.cValue != '''' AND 
			pf_amazon_ItemMapping.cValue != ''0'';
');",
					@"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spAddOrUpdateProductText')
EXEC('
    CREATE PROCEDURE draderel_spAddOrUpdateProductText @kWawiArtId INT, @kSprache INT, @kPlattform INT, @kShopId INT, @nArtikelBeschreibungType TINYINT, @cText VARCHAR(MAX) 
    AS
		
		DECLARE @kWawiArtIdLocal INT
		DECLARE @kSpracheLocal INT
		DECLARE @kPlattformLocal INT
        DECLARE @kShopIdLocal INT
		DECLARE @nArtikelBeschreibungTypeLocal TINYINT
		DECLARE @cTextLocal VARCHAR(MAX)		
		
		SET @kWawiArtIdLocal = @kWawiArtId
		SET @kSpracheLocal =  @kSprache
		SET @kPlattformLocal = @kPlattform
		SET @kShopIdLocal = @kShopId
		SET @nArtikelBeschreibungTypeLocal = @nArtikelBeschreibungType
		SET @cTextLocal = @cText
		
		BEGIN TRAN
			IF EXISTS (SELECT * FROM tArtikelBeschreibung WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal)
				BEGIN
					IF(@nArtikelBeschreibungTypeLocal = 1)
						BEGIN
							UPDATE tArtikelBeschreibung SET cName = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
					IF(@nArtikelBeschreibungTypeLocal = 2)
						BEGIN
							UPDATE tArtikelBeschreibung SET cBeschreibung = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
					IF(@nArtikelBeschreibungTypeLocal = 3)
						BEGIN
							UPDATE tArtikelBeschreibung SET cKurzBeschreibung = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
				END
			ELSE
				BEGIN
					IF(@nArtikelBeschreibungTypeLocal = 1)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cName) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
					IF(@nArtikelBeschreibungTypeLocal = 2)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cBeschreibung) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
					IF(@nArtikelBeschreibungTypeLocal = 3)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cKurzBeschreibung) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
				END
		COMMIT TRAN	
');",
                }
            },
            {
                "2.1.0.32",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "UPDATE tShop SET nTyp = 3 WHERE cAPIKEY = 'draderel'",
                    @"ALTER VIEW draderel_vKategorieStruktur 
                        AS
	                     WITH ebeneCTE (kKategorie, kEbene)
	                     AS
	                     (
		                    SELECT kKategorie, 0 AS Ebene FROM tKategorie WHERE kOberkategorie=0
		                    UNION ALL
		                    SELECT tKategorie.kKategorie, kEbene + 1 
		                    FROM tKategorie 
		                    INNER JOIN ebeneCTE ON tKategorie.kOberkategorie = ebeneCTE.kKategorie
	                     )
                            SELECT			
			                    vStandardKategorie.kKategorie AS kKategorie, 
			                    vStandardKategorie.kOberKategorie AS kOberKategorie,
			                    ROW_NUMBER() OVER(ORDER BY ebeneCTE.kEbene, vStandardKategorie.nSort, vStandardKategorie.cName) AS kUnicornSort,
			                    vStandardKategorie.cName AS cName,
			                    ebeneCTE.kEbene AS kEbene,
			                    vStandardKategorie.cAktiv AS cAktiv
		                    FROM vStandardKategorie 
		                    LEFT JOIN ebeneCTE 
			                    ON ebeneCTE.kKategorie = vStandardKategorie.kKategorie
		                    WHERE ebeneCTE.kEbene IS NOT NULL",
                    @"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vEbayPortalId')
EXEC('
    CREATE VIEW draderel_vEbayPortalId 
    AS
        SELECT 
			''ebay'' AS cMarketplace, 
			tArtikel.cBarcode AS cEan, 
			ebay_item.PrimaryCategoryId AS cPortalId1, 
			ebay_item.SecondaryCategoryId AS cPortalId2 
		FROM 
			ebay_item 
		JOIN 
			tArtikel 
		ON 
			tArtikel.kArtikel = ebay_item.kArtikel 
		WHERE 
			tArtikel.cBarcode IS NOT NULL AND 
			tArtikel.cBarcode != '''' AND 
			(ebay_item.PrimaryCategoryId > 0 OR ebay_item.SecondaryCategoryId > 0)
		GROUP BY 
			tArtikel.cBarcode, 
			ebay_item.PrimaryCategoryId, 
			ebay_item.SecondaryCategoryId;
');",
					@"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vAmazonPortalId')
EXEC('
    CREATE VIEW draderel_vAmazonPortalId 
    AS
        SELECT 
			''amazon'' as cMarketplace, 
			tArtikel.cBarcode as cEan, 
			pf_amazon_ItemMapping.cValue as cPortalId1 
		FROM 
			pf_amazon_Item 
		JOIN
			pf_amazon_ItemMapping 
		ON
			pf_amazon_ItemMapping.kItem = pf_amazon_Item.kItem
		JOIN
			tArtikel
		ON 
			tArtikel.kArtikel = pf_amazon_Item.kArtikel 
		WHERE 
			pf_amazon_ItemMapping.cKey = ''recommended_browse_nodes'' AND
			tArtikel.cBarcode IS NOT NULL AND 
			tArtikel.cBarcode != '''' AND
			pf_amazon_ItemMapping.cValue IS NOT NULL AND 
			pf_amazon_ItemMapping.cValue != '''' AND 
			pf_amazon_ItemMapping.cValue != ''0'';
');",
					@"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spAddOrUpdateProductText')
EXEC('
    CREATE PROCEDURE draderel_spAddOrUpdateProductText @kWawiArtId INT, @kSprache INT, @kPlattform INT, @kShopId INT, @nArtikelBeschreibungType TINYINT, @cText VARCHAR(MAX) 
    AS
		
		DECLARE @kWawiArtIdLocal INT
		DECLARE @kSpracheLocal INT
		DECLARE @kPlattformLocal INT
      DECLARE @kShopIdLocal INT
		DECLARE @nArtikelBeschreibungTypeLocal TINYINT
		DECLARE @cTextLocal VARCHAR(MAX)		
		
		SET @kWawiArtIdLocal = @kWawiArtId
		SET @kSpracheLocal =  @kSprache
		SET @kPlattformLocal = @kPlattform
		SET @kShopIdLocal = @kShopId
		SET @nArtikelBeschreibungTypeLocal = @nArtikelBeschreibungType
		SET @cTextLocal = @cText
		
		BEGIN TRAN
			IF EXISTS (SELECT * FROM tArtikelBeschreibung WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal)
				BEGIN
					IF(@nArtikelBeschreibungTypeLocal = 1)
						BEGIN
							UPDATE tArtikelBeschreibung SET cName = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
					IF(@nArtikelBeschreibungTypeLocal = 2)
						BEGIN
							UPDATE tArtikelBeschreibung SET cBeschreibung = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
					IF(@nArtikelBeschreibungTypeLocal = 3)
						BEGIN
							UPDATE tArtikelBeschreibung SET cKurzBeschreibung = @cTextLocal WHERE kArtikel = @kWawiArtIdLocal AND kSprache = @kSpracheLocal AND kPlattform = @kPlattformLocal AND kShop = @kShopIdLocal
						END
				END
			ELSE
				BEGIN
					IF(@nArtikelBeschreibungTypeLocal = 1)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cName) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
					IF(@nArtikelBeschreibungTypeLocal = 2)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cBeschreibung) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
					IF(@nArtikelBeschreibungTypeLocal = 3)
						BEGIN
							INSERT INTO tArtikelBeschreibung (kArtikel, kSprache, kPlattform, kShop, cKurzBeschreibung) VALUES (@kWawiArtIdLocal, @kSpracheLocal, @kPlattformLocal, @kShopIdLocal, @cTextLocal)
						END
				END
		COMMIT TRAN	
');",
                }
            },
            {
                "2.1.0.31",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "UPDATE tShop SET nTyp = 3 WHERE cAPIKEY = 'draderel'",
                }
            },
            {
                "2.1.0.30",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "UPDATE tShop SET nTyp = 3 WHERE cAPIKEY = 'draderel'",
                }
            },
            {
                "2.1.0.29",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "UPDATE tShop SET nTyp = 3 WHERE cAPIKEY = 'draderel'",
                }
            },
            {
                "2.1.0.28",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleUnicornShopInactive",
                    "DROP PROCEDURE draderel_spSetAllArticleUnicornShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopActive",
                    "UPDATE tShop SET nTyp = 2 WHERE cAPIKEY = 'draderel'",
                }
            },
            {
                "2.1.0.27",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleUnicornShopInactive",
                    "DROP PROCEDURE draderel_spSetAllArticleUnicornShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopActive",
                }
            },
            {
                "2.1.0.22",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopActive",
                    @"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vKategorieStruktur')
EXEC('
    CREATE VIEW draderel_vKategorieStruktur 
    AS
	 WITH ebeneCTE (kKategorie, kEbene)
	 AS
	 (
		SELECT kKategorie, 0 AS Ebene FROM tKategorie WHERE kOberkategorie=0
		UNION ALL
		SELECT tKategorie.kKategorie, kEbene + 1 
		FROM tKategorie 
		INNER JOIN ebeneCTE ON tKategorie.kOberkategorie = ebeneCTE.kKategorie
	 )
        SELECT			
			vStandardKategorie.kKategorie AS kKategorie, 
			vStandardKategorie.kOberKategorie AS kOberKategorie,
			ROW_NUMBER() OVER(ORDER BY ebeneCTE.kEbene, vStandardKategorie.nSort, vStandardKategorie.cName) AS kUnicornSort,
			vStandardKategorie.cName AS cName,
			ebeneCTE.kEbene AS kEbene,
			vStandardKategorie.cAktiv AS cAktiv
		FROM vStandardKategorie 
		LEFT JOIN ebeneCTE 
			ON ebeneCTE.kKategorie = vStandardKategorie.kKategorie
		WHERE ebeneCTE.kEbene IS NOT NULL
');",
                }
            },
            {
                "2.1.0.21",
                new List<string>()
                {
                    "DROP PROCEDURE draderel_spSetAllArticleShopActive",
                    "DROP PROCEDURE draderel_spSetAllArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopInactive",
                    "DROP PROCEDURE draderel_spSetSpecificArticleShopActive",
                    @"IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vKategorieStruktur')
EXEC('
    CREATE VIEW draderel_vKategorieStruktur 
    AS
	 WITH ebeneCTE (kKategorie, kEbene)
	 AS
	 (
		SELECT kKategorie, 0 AS Ebene FROM tKategorie WHERE kOberkategorie=0
		UNION ALL
		SELECT tKategorie.kKategorie, kEbene + 1 
		FROM tKategorie 
		INNER JOIN ebeneCTE ON tKategorie.kOberkategorie = ebeneCTE.kKategorie
	 )
        SELECT			
			vStandardKategorie.kKategorie AS kKategorie, 
			vStandardKategorie.kOberKategorie AS kOberKategorie,
			ROW_NUMBER() OVER(ORDER BY ebeneCTE.kEbene, vStandardKategorie.nSort, vStandardKategorie.cName) AS kUnicornSort,
			vStandardKategorie.cName AS cName,
			ebeneCTE.kEbene AS kEbene,
			vStandardKategorie.cAktiv AS cAktiv
		FROM vStandardKategorie 
		LEFT JOIN ebeneCTE 
			ON ebeneCTE.kKategorie = vStandardKategorie.kKategorie
		WHERE ebeneCTE.kEbene IS NOT NULL
');",
                }
            },
            {
                "2.0.4.1",
                new List<string>()
                {
                    "ALTER TABLE draderel_tChangeCache ALTER COLUMN cStatus VARCHAR(10) NULL",
                    "ALTER TABLE draderel_tChangeCache ALTER COLUMN cType VARCHAR(50) NULL",
                    "ALTER TABLE draderel_tChangeCache ALTER COLUMN cProperty VARCHAR(50) NULL",
                    "ALTER TABLE draderel_tChangeCache ALTER COLUMN kWawiId INT NULL"
                }
            }
        };
        
        /// <summary>
        /// Applies every pending unicorn version list to three databases and then, if any statement
        /// was reached, reruns the combined resource script on unicorn. Each statement goes to
        /// unicorn, master and licence in that order, each attempt in its own try, so a failure on
        /// one connector leaves the other two attempts in place. A pending version is marked
        /// finished once its statements have been attempted, whatever their outcome, so a failed
        /// statement is not retried on a later call unless excludingVersion names that version.
        /// applicationSettings and its finished list must be non-null, or Contains throws before
        /// any work is done.
        /// </summary>
        public static void CheckUnicorn(ApplicationSettings applicationSettings, DatabaseConnector master, DatabaseConnector unicorn, DatabaseConnector licence, string excludingVersion = null)
        {
            // Read from the settings once and changed in place by the loop. The same list object
            // is assigned back at the end, so the stored value carries every version marked during
            // this call even if the getter handed out a copy.
            List<string> finishedVersions = applicationSettings.FinishedVersionQueriesUnicorn;
            // Becomes true as soon as any pending version has at least one statement in
            // unicornVersionQueries, even if every execution of that statement fails; it only
            // decides whether the resource script runs at the end. Example: with all versions
            // finished and excludingVersion null, no statement is reached, the flag stays false
            // and the script is skipped.
            bool foundSelectStatement = false;

            foreach (Version version in VersionUtils.Versions.OrderBy(v => v))
            {
                if (!finishedVersions.Contains(version.ToString()) || (TextUtils.HasContent(excludingVersion) && excludingVersion.Equals(version.ToString())))
                {
                    if (unicornVersionQueries.ContainsKey(version.ToString()))
                    {
                        // Statements run in list order, and each is sent to all three connectors
                        // before the next begins. The trAddDeleted…ToQueue triggers in these lists
                        // fire on UPDATE. For rows whose cStatus is 'Scheduled' and whose cAction
                        // is 'Del' or 'Inactive', they add a tDeletionQueue row unless one with
                        // the same key exists. The trAddDeleted…ToList triggers fire on DELETE and
                        // write tDeletedObjects only when no row of that key is left. Errors in
                        // those inserts land in empty CATCH blocks.
                        foreach (string customQuery in unicornVersionQueries[version.ToString()])
                        {
                            // Set before execution, so it records that a statement was attempted,
                            // not that any connector accepted it.
                            foundSelectStatement = true;

                            // Outer guard for the string handling that runs before the three inner
                            // tries; for example, a null entry in a list would throw at ToLower
                            // and be logged by the matching catch.
                            try
                            {
                                // A foreach iteration variable cannot be assigned in C#, so the
                                // rewrite for procedure calls works on this local; the
                                // dictionary's string stays as written for any later run.
                                string sql = customQuery;
                                // Decided once on the original text and reused for all three
                                // connectors. The text is lowercased before the test, so "EXEC",
                                // "Exec" and "exec" all count, but leading whitespace before the
                                // keyword makes it false and the text goes to Execute as an
                                // ordinary query. In the unicorn lists only the EXEC
                                // [dbo].[draderel_spTempSwitchInterface] entries start this way,
                                // and the entry just before each of them creates that procedure.
                                bool isProcedureExec = sql.ToLower().StartsWith("exec");

                                // Only procedure calls are rewritten; query text is passed on
                                // unchanged, line breaks and all.
                                if (isProcedureExec)
                                {
                                    // The keyword, semicolons and all spaces are removed so that
                                    // only the procedure name reaches ExecuteProcedure. For
                                    // example, "EXEC [dbo].[draderel_spTempSwitchInterface]"
                                    // becomes "[dbo].[draderel_spTempSwitchInterface]". Because
                                    // every space is removed, this handling only suits calls
                                    // without arguments.
                                    sql = Regex.Replace(sql, "exec", string.Empty, RegexOptions.IgnoreCase);
                                    sql = Regex.Replace(sql, "execute", string.Empty, RegexOptions.IgnoreCase);
                                    // Only ';' and ' ' characters are removed; tabs and line
                                    // breaks stay in the text, so a call written over several
                                    // lines would keep them in the name passed on.
                                    sql = sql.Replace(";", string.Empty).Replace(" ", string.Empty);
                                }

                                // Unicorn attempt first. An exception here, including a
                                // NullReferenceException when unicorn itself is null, is logged,
                                // and master and licence still get the statement.
                                try
                                {
                                    // The same isProcedureExec value picks the branch on all three
                                    // connectors, so a statement is either a procedure call
                                    // everywhere or a query everywhere.
                                    if (isProcedureExec)
                                    {
                                        // Logged before the call, so the log shows what was
                                        // attempted even when the call throws; for procedures this
                                        // is the stripped name, such as
                                        // [dbo].[draderel_spTempSwitchInterface].
                                        Log.Info("Execute as unicorn procedure: " + sql);
                                        // Receives the stripped name with the arguments null, null
                                        // and 5, identical on all three connectors.
                                        unicorn.ExecuteProcedure(sql, null, null, 5);
                                    }
                                    else
                                    {
                                        // The full statement text goes into the log unchanged, so
                                        // trigger bodies appear there in full, many lines each.
                                        Log.Info("Execute as unicorn query: " + sql);
                                        // One dictionary entry per call, so each CREATE TRIGGER or
                                        // CREATE PROCEDURE reaches the server on its own. SQL
                                        // Server requires those statements to start their own
                                        // batch, which is why each is a separate list entry rather
                                        // than part of one long text.
                                        unicorn.Execute(sql);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Two log entries per failure: a line naming the connector,
                                    // then the exception itself. Nothing is rethrown, so callers
                                    // learn of failures only from the log.
                                    Log.Warning("Executing as unicorn throw some exception:");
                                    Log.Warning(ex);
                                }

                                // Master attempt, with the same text and branch as unicorn. DROP,
                                // TRUNCATE and CREATE INDEX statements run here too, so every list
                                // is applied to all three databases, and where an object is absent
                                // on one of them the error is logged and the loop moves on.
                                try
                                {
                                    if (isProcedureExec)
                                    {
                                        Log.Info("Execute as master procedure: " + sql);
                                        master.ExecuteProcedure(sql, null, null, 5);
                                    }
                                    else
                                    {
                                        Log.Info("Execute as master query: " + sql);
                                        master.Execute(sql);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Each connector logs under its own label, so for a given
                                    // statement the log shows which of the three rejected it.
                                    Log.Warning("Executing as master throw some exception:");
                                    Log.Warning(ex);
                                }

                                // Licence attempt last; its failure is logged like the others, and
                                // the loop continues with the next statement.
                                try
                                {
                                    if (isProcedureExec)
                                    {
                                        Log.Info("Execute as licence procedure: " + sql);
                                        licence.ExecuteProcedure(sql, null, null, 5);
                                    }
                                    else
                                    {
                                        Log.Info("Execute as licence query: " + sql);
                                        licence.Execute(sql);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning("Executing as licence throw some exception:");
                                    Log.Warning(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached only by exceptions from outside the three inner tries,
                                // such as ToLower or Regex.Replace. Because that work precedes
                                // every connector call, the statement is then skipped on all three
                                // databases, not just one.
                                Log.Warning(ex);
                            }
                        }
                    }
                    
                    // Marked finished whether or not the version had statements and whether or not
                    // they succeeded. For a version forced through excludingVersion, the string is
                    // added again although already present, so the list can hold it twice;
                    // Contains gives the same answer either way.
                    finishedVersions.Add(version.ToString());
                }
            }

            if (foundSelectStatement)
            {
                try
                {
                    // All three resource texts go in one Execute call inside one try, so an
                    // exception is logged once and no part is retried on its own.
                    unicorn.Execute(GetUnicornSql());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            // Written back even when nothing was added, so the settings always end up holding the
            // list updated above.
            applicationSettings.FinishedVersionQueriesUnicorn = finishedVersions;
        }

        /// <summary>
        /// Walks the versions the same way as CheckUnicorn, but for one connector and without the
        /// procedure-call rewrite or the resource script: every statement goes to wawi.Execute as
        /// written. It keeps its own finished list, FinishedVersionQueriesWawi, so a version can be
        /// finished on the wawi side and still pending on the unicorn side, or the reverse. Failed
        /// statements are logged and not retried unless excludingVersion names their version.
        /// </summary>
        public static void CheckWawi(ApplicationSettings applicationSettings, DatabaseConnector wawi, string excludingVersion = null)
        {
            // Read once and changed in place; assigned back at the end just as the unicorn list
            // is.
            List<string> finishedVersions = applicationSettings.FinishedVersionQueriesWawi;

            foreach (Version version in VersionUtils.Versions.OrderBy(v => v))
            {
                if (!finishedVersions.Contains(version.ToString()) || (TextUtils.HasContent(excludingVersion) && excludingVersion.Equals(version.ToString())))
                {
                    // Versions without an entry skip straight to being marked finished below.
                    if (wawiVersionQueries.ContainsKey(version.ToString()))
                    {
                        // Runs the version's statements in list order, one Execute per string. The
                        // category view numbers levels with a recursive CTE: roots with
                        // kOberkategorie = 0 get level 0, and each child gets its parent's level
                        // plus 1. ROW_NUMBER then orders by level, nSort and cName, so roots A
                        // (nSort 2) and B (nSort 1) with child C under B give B = 1, A = 2, C = 3.
                        // Categories not reachable from a root get no level and are filtered out.
                        foreach (string customQuery in wawiVersionQueries[version.ToString()])
                        {
                            // Each statement has its own try, so one failure stops neither the
                            // rest of this version's list nor later versions.
                            try
                            {
                                // Logs the whole statement before running it, so a throwing
                                // statement can be matched with its text in the log.
                                Log.Info("Execute " + customQuery);
                                // The product-text procedure created from these lists looks up a
                                // row by article, language, platform and shop. If the row exists,
                                // it updates cName, cBeschreibung or cKurzBeschreibung for type 1,
                                // 2 or 3; if not, it inserts a row carrying only that one column's
                                // text. Any other type value changes nothing, though the
                                // transaction still opens and commits.
                                wawi.Execute(customQuery);
                            }
                            catch (Exception ex)
                            {
                                // Only the exception is logged here; together with the statement
                                // text logged just before, the two entries identify which
                                // statement failed.
                                Log.Warning(ex);
                            }
                        }
                    }

                    // Marked finished once its statements have been attempted, whatever their
                    // outcome.
                    finishedVersions.Add(version.ToString());
                }
            }

            // Written back so the settings hold the updated wawi list, including versions that had
            // no statements.
            applicationSettings.FinishedVersionQueriesWawi = finishedVersions;
        }

        /// <summary>
        /// Joins three resource texts in a fixed order (procedure, trigger, view) into one string,
        /// which CheckUnicorn runs on unicorn in a single call. The texts themselves come from
        /// Resources; this method contributes only the order and the line breaks between them.
        /// </summary>
        private static string GetUnicornSql()
        {
            StringBuilder sb = new StringBuilder();

            // AppendLine adds Environment.NewLine after each part, so the last line of one
            // resource never runs into the first line of the next.
            sb.AppendLine(Resources.unicornProcedure);
            sb.AppendLine(Resources.draderelTrigger);
            sb.AppendLine(Resources.draderelView);

            return sb.ToString();
        }

        /// <summary>
        /// Builds the wawi counterpart the same way from four resource texts (function, procedure,
        /// trigger, view), each followed by a line break, and returns them as one string.
        /// </summary>
        private static string GetWawiSql()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Resources.wawiFunction);
            sb.AppendLine(Resources.wawiProcedure);
            sb.AppendLine(Resources.wawiTrigger);
            sb.AppendLine(Resources.wawiView);

            return sb.ToString();
        }

        private static readonly Dictionary<string, List<string>> unicornVersionQueries = new Dictionary<string, List<string>>
        {
            {
                "2.1.0.33",
                new List<string>()
                {
                    @"DROP PROCEDURE draderel_spOptimizeDatabase",
                    @"DROP PROCEDURE draderel_spShrinkDatabase",
                    @"DROP TRIGGER trAddVariantArtikelToQueue",
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"CREATE TRIGGER trDeleteOnArtikel on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kPk INT
                            DECLARE @kShopId INT
                            DECLARE @cType VARCHAR(50)
        
                            DECLARE del8 CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kWawiArtId, deleted.kShopId, deleted.cType FROM deleted
    		
                            OPEN del8 
                            FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType
        
		                        WHILE (@@FETCH_STATUS = 0) 						
		                            BEGIN              
                                    IF(@cType = 'Artikel')
                                        BEGIN
						                    IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType = 'Artikel')
							                    BEGIN
								                    DELETE FROM tArtikel              WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType != @cType
								                    DELETE FROM tMapping              WHERE kArtId     = @kPk AND kShopId = @kShopId
								                    DELETE FROM tArtikelbeschreibung  WHERE kWawiArtId = @kPk AND kShopId = @kShopId  
								                    DELETE FROM tVariant              WHERE kWawiArtId = @kPk AND kShopId = @kShopId 
							                    END
                                        END                                                                            		
                                    FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType		        
		                            END 				            
                    
                            CLOSE del8
                            DEALLOCATE del8",
                    @"DROP TRIGGER trAddDeletedArtikelToList",
                    @"CREATE TRIGGER trAddDeletedArtikelToList on tArtikel
		                FOR DELETE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @bPlayground BIT
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId FROM deleted WHERE deleted.cType = 'Artikel'
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN  
						                IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = 'Artikel')
							                BEGIN
                                                BEGIN TRY
								                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, 'Artikel', @kWawiArtId, @kSubWawiArtId, GETDATE() )     
                                                END TRY
								                BEGIN CATCH
								                END CATCH							                
                                            END			                    		
						                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId     
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedVariantToList",
                    @"CREATE TRIGGER trAddDeletedVariantToList on tVariant
		                FOR DELETE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @bPlayground BIT
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			                DECLARE @kSubSubWawiArtId INT
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId, deleted.kSubSubWawiArtId FROM deleted WHERE deleted.cType = 'VakoArtikel'
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN  
						                IF NOT EXISTS (SELECT * FROM tVariant WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = 'VakoArtikel' AND kSubWawiArtId = @kSubWawiArtId)
							                BEGIN
                                                BEGIN TRY
								                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, kSubSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, 'VakoArtikel', @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId, GETDATE())     
                                                END TRY
								                BEGIN CATCH
								                END CATCH							                
                                            END			                    		
						                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId      
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"TRUNCATE TABLE tDeletionQueue",
                    @"TRUNCATE TABLE tStorage",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tDeletionQueue_Unique ON tDeletionQueue (""kShopId"", ""cType"", ""kWawiId"", ""kSubWawiId"", ""cOption1"", ""cOption2"")",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tArtikel_Unique ON tArtikel (""kShopId"", ""cType"", ""kWawiArtId"", ""kSubWawiArtId"", ""bPlayground"")",
                    @"ALTER TABLE tStorage ALTER COLUMN cLink VARCHAR (150) NULL",
                    @"CREATE PROCEDURE [dbo].[draderel_spTempSwitchInterface]
                        AS
                            UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%, Interface%'
                            UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] as VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%Draderel.Interface.%'
                            UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%, Interface%'
                            UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%Draderel.Interface.%'",
                    @"EXEC [dbo].[draderel_spTempSwitchInterface]",
                    @"DROP TRIGGER trAddDeletedArtikelToQueue",
                    @"CREATE TRIGGER trAddDeletedArtikelToQueue on tArtikel
		                    FOR UPDATE
		                    AS        
			                    DECLARE @kShopId INT
			                    DECLARE @cType AS VARCHAR(50)
			                    DECLARE @kWawiArtId INT
			                    DECLARE @kSubWawiArtId INT
			                    DECLARE @cShopArtId AS VARCHAR(255)
			
			                    DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = 'Artikel' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                    OPEN ins 
			                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
			
				                    WHILE (@@FETCH_STATUS = 0) 						
					                    BEGIN      
						                    BEGIN TRY
							                    IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
								                    BEGIN
									                    INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE()) 	
								                    END						 
						                    END TRY
						                    BEGIN CATCH
						                    END CATCH					
					                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId       
					                    END 				            
						
			                    CLOSE ins
			                    DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedVariantToQueue",
                    @"CREATE TRIGGER trAddDeletedVariantToQueue on tVariant
		                FOR UPDATE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @cType AS VARCHAR(50)
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			                DECLARE @cShopArtId AS VARCHAR(255)
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = 'VakoArtikel' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN
						                BEGIN TRY
							                IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
								                BEGIN
									                INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE()) 
								                END						 
						                END TRY
						                BEGIN CATCH
						                END CATCH					
					                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId       
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedKategorieToQueue",
                    @"CREATE TRIGGER trAddDeletedKategorieToQueue on tKategorie
		                FOR UPDATE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @cType AS VARCHAR(50)
			                DECLARE @kWawiKatId INT
			                DECLARE @cShopKatId AS VARCHAR(255)
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiKatId, inserted.cShopKatId FROM inserted WHERE inserted.cType = 'Kategorie' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN   
						                BEGIN TRY
							                IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiKatId))
								                BEGIN
									                INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiKatId, @cShopKatId, GETDATE()) 
								                END						 
						                END TRY
						                BEGIN CATCH
						                END CATCH					
					                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId     
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tPortalNeu_Unique ON tPortalNeu
                    (
	                    ""cMarketplace"",
                        ""cEan"",
                        ""cPortalId""
                        )",
                     "UPDATE tBestellung SET bFinished = 1 WHERE bCanceled = 1 OR (bPaid = 1 and bSend = 1)",
                    @"CREATE TABLE tLog (

                    ""kId"" INT PRIMARY KEY NONCLUSTERED IDENTITY,
                    ""kLogType"" TINYINT NOT NULL,
                    ""dOccurred"" DATETIME NOT NULL DEFAULT GETDATE(),
                    ""cMessage"" VARCHAR(8000) NOT NULL,
                    ""kMarketplaceId"" TINYINT NULL,
                    ""kShopId"" INT NULL,
                    ""cShopName"" VARCHAR(200) NULL,
                    ""bUploaded"" BIT NOT NULL DEFAULT '0'
                    )",
                }
            },
            {
                "2.1.0.32",
                new List<string>()
                {
                    @"DROP PROCEDURE draderel_spOptimizeDatabase",
                    @"DROP PROCEDURE draderel_spShrinkDatabase",
                    @"DROP TRIGGER trAddVariantArtikelToQueue",
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"CREATE TRIGGER trDeleteOnArtikel on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kPk INT
                            DECLARE @kShopId INT
                            DECLARE @cType VARCHAR(50)
        
                            DECLARE del8 CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kWawiArtId, deleted.kShopId, deleted.cType FROM deleted
    		
                            OPEN del8 
                            FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType
        
		                        WHILE (@@FETCH_STATUS = 0) 						
		                            BEGIN              
                                    IF(@cType = 'Artikel')
                                        BEGIN
						                    IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType = 'Artikel')
							                    BEGIN
								                    DELETE FROM tArtikel              WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType != @cType
								                    DELETE FROM tMapping              WHERE kArtId     = @kPk AND kShopId = @kShopId
								                    DELETE FROM tArtikelbeschreibung  WHERE kWawiArtId = @kPk AND kShopId = @kShopId  
								                    DELETE FROM tVariant              WHERE kWawiArtId = @kPk AND kShopId = @kShopId 
							                    END
                                        END                                                                            		
                                    FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType		        
		                            END 				            
                    
                            CLOSE del8
                            DEALLOCATE del8",
                    @"DROP TRIGGER trAddDeletedArtikelToList",
                    @"CREATE TRIGGER trAddDeletedArtikelToList on tArtikel
		                FOR DELETE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @bPlayground BIT
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId FROM deleted WHERE deleted.cType = 'Artikel'
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN  
						                IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = 'Artikel')
							                BEGIN
                                                BEGIN TRY
								                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, 'Artikel', @kWawiArtId, @kSubWawiArtId, GETDATE() )     
                                                END TRY
								                BEGIN CATCH
								                END CATCH							                
                                            END			                    		
						                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId     
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedVariantToList",
                    @"CREATE TRIGGER trAddDeletedVariantToList on tVariant
		                FOR DELETE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @bPlayground BIT
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			                DECLARE @kSubSubWawiArtId INT
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId, deleted.kSubSubWawiArtId FROM deleted WHERE deleted.cType = 'VakoArtikel'
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN  
						                IF NOT EXISTS (SELECT * FROM tVariant WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = 'VakoArtikel' AND kSubWawiArtId = @kSubWawiArtId)
							                BEGIN
                                                BEGIN TRY
								                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, kSubSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, 'VakoArtikel', @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId, GETDATE())     
                                                END TRY
								                BEGIN CATCH
								                END CATCH							                
                                            END			                    		
						                FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId      
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"TRUNCATE TABLE tDeletionQueue",
                    @"TRUNCATE TABLE tStorage",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tDeletionQueue_Unique ON tDeletionQueue (""kShopId"", ""cType"", ""kWawiId"", ""kSubWawiId"", ""cOption1"", ""cOption2"")",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tArtikel_Unique ON tArtikel (""kShopId"", ""cType"", ""kWawiArtId"", ""kSubWawiArtId"", ""bPlayground"")",
                    @"ALTER TABLE tStorage ALTER COLUMN cLink VARCHAR (150) NULL",
                    @"CREATE PROCEDURE [dbo].[draderel_spTempSwitchInterface]
                        AS
                            UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%, Interface%'
                            UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] as VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%Draderel.Interface.%'
                            UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%, Interface%'
                            UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%Draderel.Interface.%'",
                    @"EXEC [dbo].[draderel_spTempSwitchInterface]",
                    @"DROP TRIGGER trAddDeletedArtikelToQueue",
                    @"CREATE TRIGGER trAddDeletedArtikelToQueue on tArtikel
		                    FOR UPDATE
		                    AS        
			                    DECLARE @kShopId INT
			                    DECLARE @cType AS VARCHAR(50)
			                    DECLARE @kWawiArtId INT
			                    DECLARE @kSubWawiArtId INT
			                    DECLARE @cShopArtId AS VARCHAR(255)
			
			                    DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = 'Artikel' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                    OPEN ins 
			                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
			
				                    WHILE (@@FETCH_STATUS = 0) 						
					                    BEGIN      
						                    BEGIN TRY
							                    IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
								                    BEGIN
									                    INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE()) 	
								                    END						 
						                    END TRY
						                    BEGIN CATCH
						                    END CATCH					
					                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId       
					                    END 				            
						
			                    CLOSE ins
			                    DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedVariantToQueue",
                    @"CREATE TRIGGER trAddDeletedVariantToQueue on tVariant
		                FOR UPDATE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @cType AS VARCHAR(50)
			                DECLARE @kWawiArtId INT
			                DECLARE @kSubWawiArtId INT
			                DECLARE @cShopArtId AS VARCHAR(255)
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = 'VakoArtikel' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN
						                BEGIN TRY
							                IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
								                BEGIN
									                INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE()) 
								                END						 
						                END TRY
						                BEGIN CATCH
						                END CATCH					
					                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId       
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"DROP TRIGGER trAddDeletedKategorieToQueue",
                    @"CREATE TRIGGER trAddDeletedKategorieToQueue on tKategorie
		                FOR UPDATE
		                AS        
			                DECLARE @kShopId INT
			                DECLARE @cType AS VARCHAR(50)
			                DECLARE @kWawiKatId INT
			                DECLARE @cShopKatId AS VARCHAR(255)
			
			                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiKatId, inserted.cShopKatId FROM inserted WHERE inserted.cType = 'Kategorie' AND inserted.cStatus = 'Scheduled' AND (inserted.cAction = 'Del' OR inserted.cAction = 'Inactive')
				
			                OPEN ins 
			                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId
			
				                WHILE (@@FETCH_STATUS = 0) 						
					                BEGIN   
						                BEGIN TRY
							                IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiKatId))
								                BEGIN
									                INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiKatId, @cShopKatId, GETDATE()) 
								                END						 
						                END TRY
						                BEGIN CATCH
						                END CATCH					
					                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId     
					                END 				            
						
			                CLOSE ins
			                DEALLOCATE ins",
                    @"CREATE UNIQUE NONCLUSTERED INDEX tPortalNeu_Unique ON tPortalNeu
                    (
	                    ""cMarketplace"",
                        ""cEan"",
                        ""cPortalId""
                        )",
                     "UPDATE tBestellung SET bFinished = 1 WHERE bCanceled = 1 OR (bPaid = 1 AND bSend = 1)",
                    @"CREATE TABLE tLog (

                    ""kId"" INT PRIMARY KEY NONCLUSTERED IDENTITY,
                    ""kLogType"" TINYINT NOT NULL,
                    ""dOccurred"" DATETIME NOT NULL DEFAULT GETDATE(),
                    ""cMessage"" VARCHAR(8000) NOT NULL,
                    ""kMarketplaceId"" TINYINT NULL,
                    ""kShopId"" INT NULL,
                    ""cShopName"" VARCHAR(200) NULL,
                    ""bUploaded"" BIT NOT NULL DEFAULT '0'
                    )",
                }
            },
           {
                "2.1.0.22",
                new List<string>()
                {
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"DELETE FROM tArtikel WHERE cAction IS NULL",
                    @"DELETE FROM tKategorie WHERE cAction IS NULL",
                    @"DELETE FROM tVariant WHERE cAction IS NULL",
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"CREATE TRIGGER trDeleteOnArtikel on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kPk INT
                            DECLARE @kShopId INT
                            DECLARE @cType VARCHAR(50)

                            DECLARE del8 CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kWawiArtId, deleted.kShopId, deleted.cType FROM deleted

                            OPEN del8
                            FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                    IF(@cType = 'Artikel')
                                        BEGIN
                                            DELETE FROM tArtikel              WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType != @cType
                                            DELETE FROM tMapping              WHERE kArtId     = @kPk AND kShopId = @kShopId
                                            DELETE FROM tArtikelbeschreibung  WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                            DELETE FROM tVariant              WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                        END
                                    FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType
                                    END

                            CLOSE del8
                            DEALLOCATE del8",
                    @"DELETE FROM tEinstellungen WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungen T1, tEinstellungen T2
                                    WHERE T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenShop WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenShop T1, tEinstellungenShop T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.cGroup != 'ShopAccess' AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenArtikel WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenArtikel T1, tEinstellungenArtikel T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.kWawiArtId = T2.kWawiArtId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenKategorie WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenKategorie T1, tEinstellungenKategorie T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.kWawiKatId = T2.kWawiKatId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenMarketplace WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenMarketplace T1, tEinstellungenMarketplace T2
                                    WHERE T1.kMarketplaceId = T2.kMarketplaceId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                }
            },
            {
                "2.1.0.21",
                new List<string>()
                {
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"DELETE FROM tArtikel WHERE cAction IS NULL",
                    @"DELETE FROM tKategorie WHERE cAction IS NULL",
                    @"DELETE FROM tVariant WHERE cAction IS NULL",
                    @"DROP TRIGGER trDeleteOnArtikel",
                    @"CREATE TRIGGER trDeleteOnArtikel on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kPk INT
                            DECLARE @kShopId INT
                            DECLARE @cType VARCHAR(50)

                            DECLARE del8 CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kWawiArtId, deleted.kShopId, deleted.cType FROM deleted

                            OPEN del8
                            FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                    IF(@cType = 'Artikel')
                                        BEGIN
                                            DELETE FROM tArtikel              WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType != @cType
                                            DELETE FROM tMapping              WHERE kArtId     = @kPk AND kShopId = @kShopId
                                            DELETE FROM tArtikelbeschreibung  WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                            DELETE FROM tVariant              WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                        END
                                    FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType
                                    END

                            CLOSE del8
                            DEALLOCATE del8",
                    @"DELETE FROM tEinstellungen WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungen T1, tEinstellungen T2
                                    WHERE T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenShop WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenShop T1, tEinstellungenShop T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.cGroup != 'ShopAccess' AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenArtikel WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenArtikel T1, tEinstellungenArtikel T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.kWawiArtId = T2.kWawiArtId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenKategorie WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenKategorie T1, tEinstellungenKategorie T2
                                    WHERE T1.kShopId = T2.kShopId AND T1.kWawiKatId = T2.kWawiKatId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                    @"DELETE FROM tEinstellungenMarketplace WHERE kId IN
                                  (
                                    SELECT T1.kId FROM tEinstellungenMarketplace T1, tEinstellungenMarketplace T2
                                    WHERE T1.kMarketplaceId = T2.kMarketplaceId AND T1.cGroup = T2.cGroup AND T1.cKey = T2.cKey AND T1.kId > T2.kId
                                  )",
                }
            },
            {
                "2.1.0.15",
                new List<string>
                {
                    "ALTER TABLE tStorage ALTER COLUMN cHash VARCHAR(255) NULL"
                }
            },
            {
                "2.1.0.14",
                new List<string>
                {
                    "ALTER TABLE tStorage ALTER COLUMN cHash VARCHAR(255) NULL"
                }
            },
            {
                "2.1.0.7",
                new List<string>()
                {
                    "ALTER TABLE tArtikel ALTER COLUMN cAction VARCHAR(20) NULL",
                    "ALTER TABLE tVariant ALTER COLUMN cAction VARCHAR(20) NULL",
                    "ALTER TABLE tKategorie ALTER COLUMN cAction VARCHAR(20) NULL"
                }
            },
            {
                "2.1.0.6",
                new List<string>()
                {
                    "ALTER TABLE tBestellung ALTER COLUMN cShopArtIds VARCHAR(5000)"
                }
            },
            {
                "2.1.0.4",
                new List<string>()
                {
                    @"CREATE NONCLUSTERED INDEX _dta_index_tTask_nc1 ON tTask
                    (
	                    ""kShopId"" ASC,
                        ""cType"" ASC,
                        ""cSyncType"" ASC,
                        ""cModulo"" ASC
                    )
                    WITH
                    (
                        SORT_IN_TEMPDB = OFF,
                        IGNORE_DUP_KEY = OFF,
                        DROP_EXISTING = OFF,
                        ONLINE = OFF
                    ) ON [PRIMARY]",
                    @"CREATE NONCLUSTERED INDEX _dta_index_tVariant_nc1 ON tVariant
                    (
	                    ""bPlayground"" ASC,
                        ""kWawiArtId"" ASC,
                        ""kSubWawiArtId"" ASC,
                        ""kSubSubWawiArtId"" ASC,
                        ""kShopId"" ASC,
                        ""cType"" ASC
                    )
                    INCLUDE
                    (
                        ""kId"",
                        ""cShopArtId"",
                        ""cMessage"",
                        ""dLastCheck"",
                        ""dLatestNextCheck"",
                        ""cHash"",
                        ""kBestand"",
                        ""fFinalPreis"",
                        ""cAction"",
                        ""cError"",
                        ""dSuppressUntil"",
                        ""kErrorCount"",
                        ""cErrorCodes"",
                        ""cFlags""
                    )
                    WITH
                    (
                        SORT_IN_TEMPDB = OFF,
                        IGNORE_DUP_KEY = OFF,
                        DROP_EXISTING = OFF,
                        ONLINE = OFF
                    ) ON [PRIMARY]",
                    @"CREATE CLUSTERED INDEX _dta_index_tEinstellungenShop ON tEinstellungenShop
                    (
	                    ""kShopId"" ASC
                    )",
                    @"DROP INDEX _dta_index_tArtikel ON tArtikel",
                    @"CREATE CLUSTERED INDEX _dta_index_tArtikel ON tArtikel
                    (
                        ""kWawiArtId"" ASC,
                        ""kShopId"" ASC,
                        ""bPlayground"" ASC,
                        ""cStatus"" ASC,
                        ""cType"" ASC,
                        ""dLatestNextCheck"" ASC
                    )",
                    @"CREATE NONCLUSTERED INDEX _dta_index_tArtikel_nc1 ON tArtikel
                    (
	                    ""bPlayground"" ASC,
                        ""kSubWawiArtId"" ASC,
                        ""kShopId"" ASC,
                        ""cArtNr"" ASC,
                        ""cType"" ASC,
                        ""cStatus"" ASC
                    )
                    INCLUDE
                    (
                        ""kId"",
                        ""kWawiArtId"",
                        ""cShopArtId"",
                        ""cMessage"",
                        ""dLastCheck"",
                        ""dLatestNextCheck"",
                        ""cHash"",
                        ""kBestand"",
                        ""fFinalPreis"",
                        ""cAction"",
                        ""cError"",
                        ""kPosition"",
                        ""dSuppressUntil"",
                        ""dLastProcess"",
                        ""kErrorCount"",
                        ""cEan"",
                        ""cErrorCodes"",
                        ""cHashArtikel"",
                        ""cFlags"",
                        ""dLastError""
                    )
                    WITH
                    (
                        SORT_IN_TEMPDB = OFF,
                        IGNORE_DUP_KEY = OFF,
                        DROP_EXISTING = OFF,
                        ONLINE = OFF
                    ) ON [PRIMARY];"
                }
            },
            {
                "2.0.4.1",
                new List<string>()
                {
                    "ALTER TABLE tEinstellungen ALTER COLUMN cValue TEXT NULL"
                }
            }
        };
    }
}
