-- wawiView: the product's views in the JTL-Wawi database. Run at every Core start for every JTL access (one batch,
-- no GO), so each view is created only when missing; a view over Wawi tables that a Wawi may lack (eBay, Amazon,
-- categories) is created only where they exist. wawiClear drops them, so a changed view comes in after an update.

-- Change cache, one view per kind of change, read by 018 Views/VChangeCache.cs (kWawiId is read as a long).
-- Full article changes (draderel_trArtikel: insert, update, delete).
IF OBJECT_ID('draderel_vArtikel') IS NULL
EXEC('
CREATE VIEW draderel_vArtikel AS
SELECT kId, CAST(kWawiId AS BIGINT) AS kWawiId, cStatus, dChangedDate
FROM draderel_tChangeCache
WHERE cType = ''Artikel'' AND (cStatus IS NULL OR cStatus <> ''change'')
');

-- Stock and price changes (draderel_trBestand, draderel_trPreis, draderel_trPreisDetail, draderel_trArtikelSonderpreis,
-- draderel_trSonderpreis: change).
IF OBJECT_ID('draderel_vArtikelQuick') IS NULL
EXEC('
CREATE VIEW draderel_vArtikelQuick AS
SELECT kId, CAST(kWawiId AS BIGINT) AS kWawiId, cStatus, dChangedDate
FROM draderel_tChangeCache
WHERE cType = ''Artikel'' AND cStatus = ''change''
');

IF OBJECT_ID('draderel_vKategorie') IS NULL
EXEC('
CREATE VIEW draderel_vKategorie AS
SELECT kId, CAST(kWawiId AS BIGINT) AS kWawiId, cStatus, dChangedDate
FROM draderel_tChangeCache
WHERE cType = ''Kategorie''
');

IF OBJECT_ID('draderel_vKundengruppe') IS NULL
EXEC('
CREATE VIEW draderel_vKundengruppe AS
SELECT kId, CAST(kWawiId AS BIGINT) AS kWawiId, cStatus, dChangedDate
FROM draderel_tChangeCache
WHERE cType = ''Kundengruppe''
');

-- Shipments written by the code's draderel_trVersand (logistics Wawis) and by VVersand.Insert.
IF OBJECT_ID('draderel_vVersand') IS NULL
EXEC('
CREATE VIEW draderel_vVersand AS
SELECT kId, CAST(kWawiId AS BIGINT) AS kWawiId, cStatus, dChangedDate
FROM draderel_tChangeCache
WHERE cType = ''Versand''
');

-- Wawi articles the product already knows (draderel_tExistingArtikel, filled by TaskDetectUntrackedArtikel) and
-- those it does not know yet.
IF OBJECT_ID('draderel_vExistingArtikel') IS NULL
EXEC('
CREATE VIEW draderel_vExistingArtikel AS
SELECT tArtikel.kArtikel AS kWawiId
FROM tArtikel
WHERE tArtikel.kArtikel IN (SELECT kWawiId FROM draderel_tExistingArtikel)
');

IF OBJECT_ID('draderel_vNotExistingArtikel') IS NULL
EXEC('
CREATE VIEW draderel_vNotExistingArtikel AS
SELECT tArtikel.kArtikel AS kWawiId
FROM tArtikel
WHERE tArtikel.kArtikel NOT IN (SELECT kWawiId FROM draderel_tExistingArtikel)
');

-- Shop assignments (tArtikelShop) of the articles the product knows.
IF OBJECT_ID('draderel_vExistingShopArtikel') IS NULL AND OBJECT_ID('tArtikelShop') IS NOT NULL
EXEC('
CREATE VIEW draderel_vExistingShopArtikel AS
SELECT tArtikelShop.kArtikel AS kWawiId, tArtikelShop.kShop
FROM tArtikelShop
WHERE tArtikelShop.kArtikel IN (SELECT kWawiId FROM draderel_tExistingArtikel)
');

-- The category tree with its level and a running sort number (read by 018 NewTable/TKategorie.cs).
IF OBJECT_ID('draderel_vKategorieStruktur') IS NULL AND OBJECT_ID('vStandardKategorie') IS NOT NULL
EXEC('
CREATE VIEW draderel_vKategorieStruktur AS
WITH ebeneCTE (kKategorie, kEbene)
AS
(
	SELECT kKategorie, 0 AS Ebene FROM tKategorie WHERE kOberkategorie = 0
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
');

-- Marketplace category ids per EAN, read as text by 019 WawiService (018 Views/VEbayPortalId.cs, VAmazonPortalId.cs).
IF OBJECT_ID('draderel_vEbayPortalId') IS NULL AND OBJECT_ID('ebay_item') IS NOT NULL
EXEC('
CREATE VIEW draderel_vEbayPortalId AS
SELECT
	''ebay'' AS cMarketplace,
	tArtikel.cBarcode AS cEan,
	CAST(ebay_item.PrimaryCategoryId AS VARCHAR(50)) AS cPortalId1,
	CAST(ebay_item.SecondaryCategoryId AS VARCHAR(50)) AS cPortalId2
FROM ebay_item
JOIN tArtikel ON tArtikel.kArtikel = ebay_item.kArtikel
WHERE
	tArtikel.cBarcode IS NOT NULL AND
	tArtikel.cBarcode != '''' AND
	(ebay_item.PrimaryCategoryId > 0 OR ebay_item.SecondaryCategoryId > 0)
GROUP BY
	tArtikel.cBarcode,
	ebay_item.PrimaryCategoryId,
	ebay_item.SecondaryCategoryId
');

IF OBJECT_ID('draderel_vAmazonPortalId') IS NULL AND OBJECT_ID('pf_amazon_Item') IS NOT NULL AND OBJECT_ID('pf_amazon_ItemMapping') IS NOT NULL
EXEC('
CREATE VIEW draderel_vAmazonPortalId AS
SELECT
	''amazon'' AS cMarketplace,
	tArtikel.cBarcode AS cEan,
	pf_amazon_ItemMapping.cValue AS cPortalId1
FROM pf_amazon_Item
JOIN pf_amazon_ItemMapping ON pf_amazon_ItemMapping.kItem = pf_amazon_Item.kItem
JOIN tArtikel ON tArtikel.kArtikel = pf_amazon_Item.kArtikel
WHERE
	pf_amazon_ItemMapping.cKey = ''recommended_browse_nodes'' AND
	tArtikel.cBarcode IS NOT NULL AND
	tArtikel.cBarcode != '''' AND
	pf_amazon_ItemMapping.cValue IS NOT NULL AND
	pf_amazon_ItemMapping.cValue != '''' AND
	pf_amazon_ItemMapping.cValue != ''0''
');

-- Wawi versions not handled yet (draderel_trVersion writes them; Core's version checks read and mark them).
IF OBJECT_ID('draderel_vUnhandledWawiVersionUpdate') IS NULL
EXEC('
CREATE VIEW draderel_vUnhandledWawiVersionUpdate AS
SELECT cVersion, dInstallationDate
FROM draderel_tWawiVersionHistory
WHERE bHandled = 0
');

-- The server's waiting tasks, counted by RessourcesService's load check of each Wawi (014 Database/Views/VWaitingTasks.cs).
IF OBJECT_ID('vWaitingTasks') IS NULL
EXEC('
CREATE VIEW vWaitingTasks AS
SELECT session_id, wait_type, wait_duration_ms
FROM sys.dm_os_waiting_tasks
');
