-- wawiTrigger: the product's change-cache triggers on the JTL-Wawi tables it watches. Run at every Core start for
-- every JTL access (one batch, no GO), so each trigger is created only when missing and only on a table the Wawi has.
-- Each writes one draderel_tChangeCache row per changed object: cType names the object ('Artikel', 'Kategorie',
-- 'Kundengruppe'), kWawiId its key, cStatus the action as 018 Views/VChangeCache.cs decodes it ('insert', 'update',
-- 'delete'; 'change' for a stock or price change, which draderel_vArtikelQuick reads apart from draderel_vArtikel).
-- The code creates draderel_trVersand and draderel_trShop itself. Shop mode drops draderel_trArtikel
-- (UsefulnessDisableTriggerName in 013's resources), as it reads article changes from tArtikelShop instead.

-- Articles: insert, update, delete.
IF OBJECT_ID('draderel_trArtikel') IS NULL AND OBJECT_ID('tArtikel', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trArtikel ON tArtikel AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	IF EXISTS (SELECT * FROM inserted)
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT CASE WHEN EXISTS (SELECT * FROM deleted) THEN ''update'' ELSE ''insert'' END, ''Artikel'', kArtikel, GETDATE() FROM inserted
	ELSE
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT ''delete'', ''Artikel'', kArtikel, GETDATE() FROM deleted
');

-- Stock of an article.
IF OBJECT_ID('draderel_trBestand') IS NULL AND OBJECT_ID('tlagerbestand', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trBestand ON tlagerbestand AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
	SELECT ''change'', ''Artikel'', kArtikel, GETDATE() FROM (SELECT kArtikel FROM inserted UNION SELECT kArtikel FROM deleted) AS changed
');

-- Prices of an article per customer group and shop (tPreis) and their amounts (tPreisDetail).
IF OBJECT_ID('draderel_trPreis') IS NULL AND OBJECT_ID('tPreis', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trPreis ON tPreis AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
	SELECT ''change'', ''Artikel'', kArtikel, GETDATE() FROM (SELECT kArtikel FROM inserted UNION SELECT kArtikel FROM deleted) AS changed
');

IF OBJECT_ID('draderel_trPreisDetail') IS NULL AND OBJECT_ID('tPreisDetail', 'U') IS NOT NULL AND OBJECT_ID('tPreis', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trPreisDetail ON tPreisDetail AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
	SELECT DISTINCT ''change'', ''Artikel'', tPreis.kArtikel, GETDATE()
	FROM (SELECT kPreis FROM inserted UNION SELECT kPreis FROM deleted) AS changed
	JOIN tPreis ON tPreis.kPreis = changed.kPreis
');

-- Special prices of an article (tArtikelSonderpreis) and their amounts per customer group and shop (tSonderpreise).
IF OBJECT_ID('draderel_trArtikelSonderpreis') IS NULL AND OBJECT_ID('tArtikelSonderpreis', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trArtikelSonderpreis ON tArtikelSonderpreis AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
	SELECT ''change'', ''Artikel'', kArtikel, GETDATE() FROM (SELECT kArtikel FROM inserted UNION SELECT kArtikel FROM deleted) AS changed
');

IF OBJECT_ID('draderel_trSonderpreis') IS NULL AND OBJECT_ID('tSonderpreise', 'U') IS NOT NULL AND OBJECT_ID('tArtikelSonderpreis', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trSonderpreis ON tSonderpreise AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
	SELECT DISTINCT ''change'', ''Artikel'', tArtikelSonderpreis.kArtikel, GETDATE()
	FROM (SELECT kArtikelSonderpreis FROM inserted UNION SELECT kArtikelSonderpreis FROM deleted) AS changed
	JOIN tArtikelSonderpreis ON tArtikelSonderpreis.kArtikelSonderpreis = changed.kArtikelSonderpreis
');

-- Categories: insert, update, delete.
IF OBJECT_ID('draderel_trKategorie') IS NULL AND OBJECT_ID('tkategorie', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trKategorie ON tkategorie AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	IF EXISTS (SELECT * FROM inserted)
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT CASE WHEN EXISTS (SELECT * FROM deleted) THEN ''update'' ELSE ''insert'' END, ''Kategorie'', kKategorie, GETDATE() FROM inserted
	ELSE
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT ''delete'', ''Kategorie'', kKategorie, GETDATE() FROM deleted
');

-- Customer groups: insert, update, delete.
IF OBJECT_ID('draderel_trKundengruppe') IS NULL AND OBJECT_ID('tKundenGruppe', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trKundengruppe ON tKundenGruppe AFTER INSERT, UPDATE, DELETE
AS
	SET NOCOUNT ON
	IF EXISTS (SELECT * FROM inserted)
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT CASE WHEN EXISTS (SELECT * FROM deleted) THEN ''update'' ELSE ''insert'' END, ''Kundengruppe'', kKundenGruppe, GETDATE() FROM inserted
	ELSE
		INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate)
		SELECT ''delete'', ''Kundengruppe'', kKundenGruppe, GETDATE() FROM deleted
');

-- A new Wawi version becomes an unhandled row of draderel_tWawiVersionHistory (draderel_vUnhandledWawiVersionUpdate).
IF OBJECT_ID('draderel_trVersion') IS NULL AND OBJECT_ID('tversion', 'U') IS NOT NULL
EXEC('
CREATE TRIGGER draderel_trVersion ON tversion AFTER INSERT, UPDATE
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tWawiVersionHistory (cVersion, dInstallationDate, bHandled)
	SELECT inserted.cVersion, GETDATE(), 0 FROM inserted
	WHERE NOT EXISTS (SELECT * FROM deleted WHERE deleted.cVersion = inserted.cVersion)
');
