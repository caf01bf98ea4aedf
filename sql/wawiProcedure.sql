-- wawiProcedure: the product's procedures in the JTL-Wawi database. Run at every Core start for every JTL access (one
-- batch, no GO), so each procedure is created only when missing. The code sends id lists as one text ('1, 2, 3', at
-- most 50 ids), split by draderel_fSplitIds (wawiFunction); its callers retry a failed call themselves.
-- The code creates draderel_spSetSpecific..., draderel_spSetAll... and draderel_BackgroundWorker itself (018 Procedures/Unicorn.cs).

-- One change-cache row (the code's draderel_trVersand calls it).
IF OBJECT_ID('draderel_spAddChangedWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spAddChangedWithRetry @cStatus VARCHAR(10), @cType VARCHAR(50), @kWawiId INT
AS
	SET NOCOUNT ON
	INSERT INTO draderel_tChangeCache (cStatus, cType, kWawiId, dChangedDate) VALUES (@cStatus, @cType, @kWawiId, GETDATE())
');

-- Handled change-cache rows, by the id of the changed object (018 Views/VChangeCache.cs Delete).
IF OBJECT_ID('draderel_spDelChangedWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spDelChangedWithRetry @kWawiId BIGINT
AS
	SET NOCOUNT ON
	DELETE FROM draderel_tChangeCache WHERE kWawiId = @kWawiId
');

IF OBJECT_ID('draderel_spDelChangedMultiWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spDelChangedMultiWithRetry @kWawiIdList VARCHAR(MAX)
AS
	SET NOCOUNT ON
	DELETE FROM draderel_tChangeCache WHERE kWawiId IN (SELECT kId FROM dbo.draderel_fSplitIds(@kWawiIdList))
');

-- Change-cache rows without a valid object id, by their own kId (018 Views/VChangeCache.cs DeleteNonValid).
IF OBJECT_ID('draderel_spDelNonValidWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spDelNonValidWithRetry @kId BIGINT
AS
	SET NOCOUNT ON
	DELETE FROM draderel_tChangeCache WHERE kId = @kId
');

IF OBJECT_ID('draderel_spDelNonValidMultiWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spDelNonValidMultiWithRetry @kIdList VARCHAR(MAX)
AS
	SET NOCOUNT ON
	DELETE FROM draderel_tChangeCache WHERE kId IN (SELECT kId FROM dbo.draderel_fSplitIds(@kIdList))
');

-- Shop mode: the shop's article and category rows that were handled are marked done (018 NewTable/TArtikelShop.cs and
-- TKategorieShop.cs SetFinish; their readers take cInet = 'Y').
IF OBJECT_ID('draderel_spFinishMultiWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spFinishMultiWithRetry @kWawiIdList VARCHAR(MAX), @kShopId INT
AS
	SET NOCOUNT ON
	UPDATE tArtikelShop SET cInet = ''N'', nAktion = 0
	WHERE kShop = @kShopId AND kArtikel IN (SELECT kId FROM dbo.draderel_fSplitIds(@kWawiIdList))
');

IF OBJECT_ID('draderel_spFinishMultiKatWithRetry') IS NULL
EXEC('
CREATE PROCEDURE draderel_spFinishMultiKatWithRetry @kWawiIdList VARCHAR(MAX), @kShopId INT
AS
	SET NOCOUNT ON
	UPDATE tKategorieShop SET cInet = ''N''
	WHERE kShop = @kShopId AND kKategorie IN (SELECT kId FROM dbo.draderel_fSplitIds(@kWawiIdList))
');

-- A new product shop gets every category and every active article, to be uploaded (018 NewTable/TShop.cs CreateShop;
-- the rows as TArtikelShop.AddArtikelToShop writes one).
IF OBJECT_ID('draderel_spAddKategorieShop') IS NULL
EXEC('
CREATE PROCEDURE draderel_spAddKategorieShop @kShopId INT
AS
	SET NOCOUNT ON
	INSERT INTO tKategorieShop (kKategorie, kShop, cInet, cDelInet, nInBearbeitung)
	SELECT tkategorie.kKategorie, @kShopId, ''Y'', ''N'', 0
	FROM tkategorie
	WHERE NOT EXISTS (SELECT * FROM tKategorieShop WHERE tKategorieShop.kKategorie = tkategorie.kKategorie AND tKategorieShop.kShop = @kShopId)
');

IF OBJECT_ID('draderel_spAddArtikelShop') IS NULL
EXEC('
CREATE PROCEDURE draderel_spAddArtikelShop @kShopId INT
AS
	SET NOCOUNT ON
	INSERT INTO tArtikelShop (kArtikel, kShop, cInet, cDelInet, nAktion, nInBearbeitung)
	SELECT tArtikel.kArtikel, @kShopId, ''Y'', ''N'', 1, 0
	FROM tArtikel
	WHERE tArtikel.cAktiv = ''Y''
	AND NOT EXISTS (SELECT * FROM tArtikelShop WHERE tArtikelShop.kArtikel = tArtikel.kArtikel AND tArtikelShop.kShop = @kShopId)
');

-- Parent articles leave the shop when the product emulates variants (TaskDetectChangeCache, RemoveShopFromFather).
IF OBJECT_ID('draderel_spRemoveShopFromFather') IS NULL
EXEC('
CREATE PROCEDURE draderel_spRemoveShopFromFather @kShopId INT
AS
	SET NOCOUNT ON
	DELETE FROM tArtikelShop
	WHERE kShop = @kShopId AND kArtikel IN (SELECT kVaterArtikel FROM tArtikel WHERE kVaterArtikel > 0)
');

-- Name (1), description (2) or short description (3) of an article per language, platform and shop
-- (018 NewTable/TArtikelBeschreibung.cs); the text of the version statements (014 UpdateQueries.cs, 2.1.0.32).
IF OBJECT_ID('draderel_spAddOrUpdateProductText') IS NULL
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
	SET @kSpracheLocal = @kSprache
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
');
