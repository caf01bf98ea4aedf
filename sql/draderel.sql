-- DRADEREL: the product's own tables, one guarded block per TableObject class of 014 (columns in registration order).
-- One batch, no GO; the schema repair of 004 Update.cs and 013 CoreService.DatabaseUpdate.cs reads these blocks line by line.
USE DRADEREL;

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tArtikel')
CREATE TABLE "tArtikel" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"bPlayground" BIT NULL,
"kWawiArtId" INT NULL,
"kSubWawiArtId" INT NULL,
"cArtNr" VARCHAR(255) NULL,
"cEan" VARCHAR(50) NULL,
"cShopArtId" VARCHAR(255) NULL,
"kShopId" INT NULL,
"cType" VARCHAR(50) NULL,
"cAction" VARCHAR(20) NULL,
"cStatus" VARCHAR(50) NULL,
"cError" VARCHAR(50) NULL,
"cMessage" VARCHAR(MAX) NULL,
"dLastCheck" DATETIME NULL,
"dLatestNextCheck" DATETIME NULL,
"cHash" VARCHAR(255) NULL,
"kBestand" INT NULL,
"fFinalPreis" DECIMAL(18,4) NULL,
"kPosition" INT NULL,
"dSuppressUntil" DATETIME NULL,
"dLastProcess" DATETIME NULL,
"kErrorCount" INT NULL,
"cErrorCodes" VARCHAR(MAX) NULL,
"cHashArtikel" VARCHAR(255) NULL,
"cFlags" VARCHAR(1000) NULL,
"dLastError" DATETIME NULL,
"bEmulated" BIT NULL,
"cScheduledReason" VARCHAR(MAX) NULL,
"cInactiveReason" VARCHAR(MAX) NULL,
"cPortalId" VARCHAR(255) NULL,
"cCondition" VARCHAR(50) NULL,
"cOption1" VARCHAR(255) NULL,
"cOption2" VARCHAR(255) NULL,
"bPortalIdSync" BIT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tVariant')
CREATE TABLE "tVariant" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"bPlayground" BIT NULL,
"kWawiArtId" INT NULL,
"kSubWawiArtId" INT NULL,
"kSubSubWawiArtId" INT NULL,
"cShopArtId" VARCHAR(255) NULL,
"kShopId" INT NULL,
"cOriginId" VARCHAR(255) NULL,
"cOriginName" VARCHAR(255) NULL,
"cOriginBoth" VARCHAR(255) NULL,
"cType" VARCHAR(50) NULL,
"cAction" VARCHAR(20) NULL,
"cStatus" VARCHAR(50) NULL,
"cError" VARCHAR(50) NULL,
"cMessage" VARCHAR(MAX) NULL,
"dLastCheck" DATETIME NULL,
"dLatestNextCheck" DATETIME NULL,
"cHash" VARCHAR(255) NULL,
"kBestand" INT NULL,
"fFinalPreis" DECIMAL(18,4) NULL,
"dSuppressUntil" DATETIME NULL,
"kErrorCount" INT NULL,
"cErrorCodes" VARCHAR(MAX) NULL,
"cFlags" VARCHAR(1000) NULL,
"cScheduledReason" VARCHAR(MAX) NULL,
"cInactiveReason" VARCHAR(MAX) NULL,
"cOption1" VARCHAR(255) NULL,
"cOption2" VARCHAR(255) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tKategorie')
CREATE TABLE "tKategorie" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"bPlayground" BIT NULL,
"kWawiKatId" INT NULL,
"cShopKatId" VARCHAR(255) NULL,
"kShopId" INT NULL,
"cType" VARCHAR(50) NULL,
"cAction" VARCHAR(20) NULL,
"cStatus" VARCHAR(50) NULL,
"cError" VARCHAR(50) NULL,
"cMessage" VARCHAR(MAX) NULL,
"dLastCheck" DATETIME NULL,
"cHash" VARCHAR(255) NULL,
"cErrorCodes" VARCHAR(MAX) NULL,
"dSuppressUntil" DATETIME NULL,
"kErrorCount" INT NULL,
"cScheduledReason" VARCHAR(MAX) NULL,
"kOberKatId" INT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tBestellung')
CREATE TABLE "tBestellung" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"bPlayground" BIT NULL,
"cMarketplace" VARCHAR(50) NULL,
"kShopId" INT NULL,
"cWawiOrderId" VARCHAR(50) NULL,
"cMarketplaceOrderId" VARCHAR(255) NULL,
"dOrderDate" DATETIME NULL,
"fValue" DECIMAL(18,4) NULL,
"bSend" BIT NULL,
"bPaid" BIT NULL,
"bCanceled" BIT NULL,
"bFinished" BIT NULL,
"bStatistic" BIT NULL,
"bFeedback" BIT NULL,
"bOrderConfirmation" BIT NULL,
"cKdNrMarketplace" VARCHAR(255) NULL,
"cShopArtIds" VARCHAR(5000) NULL,
"bTracking" BIT NULL,
"bInLogistics" BIT NULL,
"bLocked" BIT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tShop')
CREATE TABLE "tShop" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kMarketplaceId" INT NULL,
"cName" VARCHAR(255) NULL,
"bIsLogistican" BIT NULL,
"bIsRestoreable" BIT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEinstellungen')
CREATE TABLE "tEinstellungen" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cGroup" NVARCHAR(255) NULL,
"cKey" NVARCHAR(255) NULL,
"cValue" TEXT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEinstellungenShop')
CREATE TABLE "tEinstellungenShop" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cGroup" NVARCHAR(255) NULL,
"cKey" NVARCHAR(255) NULL,
"cValue" TEXT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEinstellungenArtikel')
CREATE TABLE "tEinstellungenArtikel" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kWawiArtId" BIGINT NULL,
"kShopId" INT NULL,
"cGroup" NVARCHAR(255) NULL,
"cKey" NVARCHAR(255) NULL,
"cValue" NVARCHAR(4000) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEinstellungenKategorie')
CREATE TABLE "tEinstellungenKategorie" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kWawiKatId" BIGINT NULL,
"kShopId" INT NULL,
"cGroup" NVARCHAR(255) NULL,
"cKey" NVARCHAR(255) NULL,
"cValue" NVARCHAR(4000) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEinstellungenMarketplace')
CREATE TABLE "tEinstellungenMarketplace" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kMarketplaceId" INT NULL,
"cGroup" NVARCHAR(255) NULL,
"cKey" NVARCHAR(255) NULL,
"cValue" NVARCHAR(4000) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tTask')
CREATE TABLE "tTask" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cType" VARCHAR(255) NULL,
"cSyncType" VARCHAR(50) NULL,
"cModulo" INT NULL,
"cExecutor" VARCHAR(255) NULL,
"cStatus" VARCHAR(50) NULL,
"cCurrentThread" VARCHAR(255) NULL,
"dLastUpdate" DATETIME NULL,
"cCurrentJob" VARCHAR(500) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tLog')
CREATE TABLE "tLog" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kLogType" TINYINT NOT NULL DEFAULT 0,
"dOccurred" DATETIME NOT NULL DEFAULT GETDATE(),
"cMessage" VARCHAR(8000) NOT NULL DEFAULT '',
"kMarketplaceId" TINYINT NULL,
"kShopId" INT NULL,
"cShopName" VARCHAR(200) NULL,
"bUploaded" BIT NOT NULL DEFAULT 0
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tLastError')
CREATE TABLE "tLastError" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"dDateTime" DATETIME NULL,
"kType" INT NULL,
"cMessage" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tStorage')
CREATE TABLE "tStorage" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cHash" VARCHAR(255) NULL,
"cLink" VARCHAR(150) NULL,
"cType" VARCHAR(50) NULL,
"dValidTill" DATETIME NULL,
"kWawiPicId" INT NULL,
"kSize" BIGINT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tLinkCache')
CREATE TABLE "tLinkCache" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cUrl" VARCHAR(2000) NULL,
"bOnline" BIT NULL,
"dValidTill" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tMapping')
CREATE TABLE "tMapping" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kArtId" INT NULL,
"cArtNr" VARCHAR(255) NULL,
"kShopId" INT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tMonitor')
CREATE TABLE "tMonitor" (
"kShopId" INT NULL,
"kCount" INT NULL,
"dDatetime" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tNamen')
CREATE TABLE "tNamen" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cName" VARCHAR(100) NULL,
"cSex" VARCHAR(10) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tPortal')
CREATE TABLE "tPortal" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kEAN" VARCHAR(50) NULL,
"bSync" BIT NULL,
"cMarketplace" VARCHAR(255) NULL,
"cPortalID" VARCHAR(255) NULL,
"cPortalName" VARCHAR(255) NULL,
"cMPN" VARCHAR(255) NULL,
"cHersteller" VARCHAR(255) NULL,
"cArtNr" VARCHAR(255) NULL,
"cArtikelname" VARCHAR(255) NULL,
"cKategorie" VARCHAR(255) NULL,
"cSuchbegriffe" VARCHAR(255) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tPortalNeu')
CREATE TABLE "tPortalNeu" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cMarketplace" VARCHAR(50) NULL,
"cPortalId" VARCHAR(255) NULL,
"cEan" VARCHAR(50) NULL,
"bSync" BIT NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tEAN')
CREATE TABLE "tEAN" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kEAN" VARCHAR(50) NULL,
"bSync" VARCHAR(1) NULL,
"cMPN" VARCHAR(255) NULL,
"cHersteller" VARCHAR(255) NULL,
"cProduktbezeichnung" VARCHAR(MAX) NULL,
"cKurzbeschreibung" VARCHAR(MAX) NULL,
"cLangbeschreibung" VARCHAR(MAX) NULL,
"cAttribute" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tTemplate')
CREATE TABLE "tTemplate" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"bActive" BIT NULL,
"cTemplateName" VARCHAR(255) NULL,
"cTemplateCode" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tTemplateVars')
CREATE TABLE "tTemplateVars" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cVariable" VARCHAR(255) NULL,
"cWert" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tTranslation')
CREATE TABLE "tTranslation" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cHash" VARCHAR(255) NULL,
"cLanguage" VARCHAR(50) NULL,
"cText" NVARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tVersand')
CREATE TABLE "tVersand" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cWawiOrderId" VARCHAR(50) NULL,
"cMarketplaceOrderId" VARCHAR(255) NULL,
"cWawiVersandId" VARCHAR(50) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tLabel')
CREATE TABLE "tLabel" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"kWawiId" INT NULL,
"cLieferscheinNr" VARCHAR(255) NULL,
"dDateTime" DATETIME NULL,
"cComputerName" VARCHAR(255) NULL,
"bInProcess" BIT NULL,
"bAbort" BIT NULL,
"bPrint" BIT NULL,
"bError" BIT NULL,
"xLabel" VARBINARY(MAX) NULL,
"cMessage" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tFilterArtikel')
CREATE TABLE "tFilterArtikel" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"kPosition" INT NULL,
"cFilter" INT NULL,
"cActive" VARCHAR(1) NULL,
"cAction" VARCHAR(255) NULL,
"cOption1" VARCHAR(255) NULL,
"cOption2" VARCHAR(255) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tKurs')
CREATE TABLE "tKurs" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cWaehrung" VARCHAR(10) NULL,
"fKurs" DECIMAL(18,6) NULL,
"dLastCheck" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tDeletedObjects')
CREATE TABLE "tDeletedObjects" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"bPlayground" BIT NULL,
"cType" VARCHAR(50) NULL,
"kWawiArtId" INT NULL,
"kSubWawiArtId" INT NULL,
"kSubSubWawiArtId" INT NULL,
"dDeletionDate" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tDeletionQueue')
CREATE TABLE "tDeletionQueue" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cType" VARCHAR(50) NULL,
"kWawiId" INT NULL,
"kSubWawiId" INT NULL,
"cShopId" VARCHAR(255) NULL,
"cOption1" VARCHAR(255) NULL,
"cOption2" VARCHAR(255) NULL,
"dAddedToQueue" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tBenachrichtigung')
CREATE TABLE "tBenachrichtigung" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cMarketplace" VARCHAR(50) NULL,
"kShopId" INT NULL,
"cWawiOrderId" VARCHAR(50) NULL,
"cMarketplaceOrderId" VARCHAR(255) NULL,
"dOrderDate" DATETIME NULL,
"cLogistiker" VARCHAR(50) NULL,
"cIdentCode" VARCHAR(255) NULL,
"cSMS" VARCHAR(50) NULL,
"cEMail" VARCHAR(255) NULL,
"dSendDate" DATETIME NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tArtikelbeschreibung')
CREATE TABLE "tArtikelbeschreibung" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kWawiArtId" INT NULL,
"kShopId" INT NULL,
"cOriginalHash" VARCHAR(255) NULL,
"cReplaced" VARCHAR(MAX) NULL,
"cSpinned" VARCHAR(MAX) NULL
);

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tBinariesShop')
CREATE TABLE "tBinariesShop" (
"kId" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"kShopId" INT NULL,
"cKey" VARCHAR(255) NULL,
"xBinary" VARBINARY(MAX) NULL,
"cVersion" VARCHAR(50) NULL
);
