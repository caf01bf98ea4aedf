-- LICENCE: tLicence (every column but the key is read as a string) and its one starting row, left empty:
-- no licence data, key or check value; the licence checks refuse it until registration fills it.
USE LICENCE;

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'tLicence')
CREATE TABLE "tLicence" (
"id" INT IDENTITY(1,1) PRIMARY KEY NONCLUSTERED,
"cLicenceKey" VARCHAR(1000) NULL,
"cKdNr" VARCHAR(1000) NULL,
"cInhaber" VARCHAR(1000) NULL,
"cFirma" VARCHAR(1000) NULL,
"cEMail" VARCHAR(1000) NULL,
"bActive" VARCHAR(1000) NULL,
"bTrial" VARCHAR(1000) NULL,
"bStartup" VARCHAR(1000) NULL,
"cMarketplace" VARCHAR(1000) NULL,
"bBrandfree" VARCHAR(1000) NULL,
"bMultishop" VARCHAR(1000) NULL,
"bTextSpinning" VARCHAR(1000) NULL,
"ckomBASSerial" VARCHAR(1000) NULL,
"bKatalogdaten" VARCHAR(1000) NULL,
"bEANVerwaltung" VARCHAR(1000) NULL,
"bBenachrichtigung" VARCHAR(1000) NULL,
"bPreisanpassung" VARCHAR(1000) NULL,
"cInactiveReason" VARCHAR(255) NULL,
"dLastValidate" VARCHAR(1000) NULL,
"kSyncFailure" VARCHAR(1000) NULL,
"kPruefsumme" VARCHAR(1000) NULL
);

IF NOT EXISTS (SELECT * FROM tLicence)
INSERT INTO tLicence DEFAULT VALUES;
