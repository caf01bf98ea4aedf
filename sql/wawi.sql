-- wawi: the product's tables in the JTL-Wawi database. Run at every Core start for every JTL access (one batch, no GO),
-- so each table is created only when missing and never dropped: the change cache and the version history keep their rows.

-- Change cache: the triggers of wawiTrigger (and the code's draderel_trVersand) write one row per changed Wawi object;
-- the views of wawiView hand them to the change detection, which deletes them once handled (018 Table/TChangeCache.cs).
IF OBJECT_ID('draderel_tChangeCache') IS NULL
CREATE TABLE draderel_tChangeCache (
kId INT IDENTITY(1,1) PRIMARY KEY,
cStatus VARCHAR(10) NULL,
cType VARCHAR(50) NULL,
cProperty VARCHAR(50) NULL,
kWawiId INT NULL,
dChangedDate DATETIME NULL
);

-- Article ids the product knows for one shop, filled and truncated by TaskDetectUntrackedArtikel (018 Table/TExistingArtikel.cs).
IF OBJECT_ID('draderel_tExistingArtikel') IS NULL
CREATE TABLE draderel_tExistingArtikel (
kWawiId INT NOT NULL PRIMARY KEY
);

-- Articles the code's draderel_spSetSpecificArticleShopInactive took out of a shop (018 Procedures/Unicorn.cs).
IF OBJECT_ID('draderel_tShopDeletedArtikel') IS NULL
CREATE TABLE draderel_tShopDeletedArtikel (
kWawiId INT NULL,
kShopId INT NULL,
dDeletionDate DATETIME NULL
);

-- Wawi versions as draderel_trVersion sees them installed; bHandled = 0 rows make draderel_vUnhandledWawiVersionUpdate.
IF OBJECT_ID('draderel_tWawiVersionHistory') IS NULL
CREATE TABLE draderel_tWawiVersionHistory (
cVersion VARCHAR(50) NULL,
dInstallationDate DATETIME NULL DEFAULT GETDATE(),
bHandled BIT NOT NULL DEFAULT 0
);
