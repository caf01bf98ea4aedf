-- wawiClear: drops the views, procedures, triggers and functions that wawiView, wawiProcedure, wawiTrigger and
-- wawiFunction create in the JTL-Wawi database (run by the updater and by Core before they are created again). No
-- table is dropped, so the change cache and the version history keep their rows; the objects the code creates itself
-- (draderel_trVersand, draderel_trShop, draderel_spSetSpecific..., draderel_spSetAll..., draderel_BackgroundWorker) stay.
IF OBJECT_ID('draderel_trArtikel') IS NOT NULL DROP TRIGGER draderel_trArtikel;
IF OBJECT_ID('draderel_trBestand') IS NOT NULL DROP TRIGGER draderel_trBestand;
IF OBJECT_ID('draderel_trPreis') IS NOT NULL DROP TRIGGER draderel_trPreis;
IF OBJECT_ID('draderel_trPreisDetail') IS NOT NULL DROP TRIGGER draderel_trPreisDetail;
IF OBJECT_ID('draderel_trArtikelSonderpreis') IS NOT NULL DROP TRIGGER draderel_trArtikelSonderpreis;
IF OBJECT_ID('draderel_trSonderpreis') IS NOT NULL DROP TRIGGER draderel_trSonderpreis;
IF OBJECT_ID('draderel_trKategorie') IS NOT NULL DROP TRIGGER draderel_trKategorie;
IF OBJECT_ID('draderel_trKundengruppe') IS NOT NULL DROP TRIGGER draderel_trKundengruppe;
IF OBJECT_ID('draderel_trVersion') IS NOT NULL DROP TRIGGER draderel_trVersion;

IF OBJECT_ID('draderel_spAddChangedWithRetry') IS NOT NULL DROP PROCEDURE draderel_spAddChangedWithRetry;
IF OBJECT_ID('draderel_spDelChangedWithRetry') IS NOT NULL DROP PROCEDURE draderel_spDelChangedWithRetry;
IF OBJECT_ID('draderel_spDelChangedMultiWithRetry') IS NOT NULL DROP PROCEDURE draderel_spDelChangedMultiWithRetry;
IF OBJECT_ID('draderel_spDelNonValidWithRetry') IS NOT NULL DROP PROCEDURE draderel_spDelNonValidWithRetry;
IF OBJECT_ID('draderel_spDelNonValidMultiWithRetry') IS NOT NULL DROP PROCEDURE draderel_spDelNonValidMultiWithRetry;
IF OBJECT_ID('draderel_spFinishMultiWithRetry') IS NOT NULL DROP PROCEDURE draderel_spFinishMultiWithRetry;
IF OBJECT_ID('draderel_spFinishMultiKatWithRetry') IS NOT NULL DROP PROCEDURE draderel_spFinishMultiKatWithRetry;
IF OBJECT_ID('draderel_spAddKategorieShop') IS NOT NULL DROP PROCEDURE draderel_spAddKategorieShop;
IF OBJECT_ID('draderel_spAddArtikelShop') IS NOT NULL DROP PROCEDURE draderel_spAddArtikelShop;
IF OBJECT_ID('draderel_spRemoveShopFromFather') IS NOT NULL DROP PROCEDURE draderel_spRemoveShopFromFather;
IF OBJECT_ID('draderel_spAddOrUpdateProductText') IS NOT NULL DROP PROCEDURE draderel_spAddOrUpdateProductText;

IF OBJECT_ID('draderel_vArtikel') IS NOT NULL DROP VIEW draderel_vArtikel;
IF OBJECT_ID('draderel_vArtikelQuick') IS NOT NULL DROP VIEW draderel_vArtikelQuick;
IF OBJECT_ID('draderel_vKategorie') IS NOT NULL DROP VIEW draderel_vKategorie;
IF OBJECT_ID('draderel_vKundengruppe') IS NOT NULL DROP VIEW draderel_vKundengruppe;
IF OBJECT_ID('draderel_vVersand') IS NOT NULL DROP VIEW draderel_vVersand;
IF OBJECT_ID('draderel_vExistingArtikel') IS NOT NULL DROP VIEW draderel_vExistingArtikel;
IF OBJECT_ID('draderel_vNotExistingArtikel') IS NOT NULL DROP VIEW draderel_vNotExistingArtikel;
IF OBJECT_ID('draderel_vExistingShopArtikel') IS NOT NULL DROP VIEW draderel_vExistingShopArtikel;
IF OBJECT_ID('draderel_vKategorieStruktur') IS NOT NULL DROP VIEW draderel_vKategorieStruktur;
IF OBJECT_ID('draderel_vEbayPortalId') IS NOT NULL DROP VIEW draderel_vEbayPortalId;
IF OBJECT_ID('draderel_vAmazonPortalId') IS NOT NULL DROP VIEW draderel_vAmazonPortalId;
IF OBJECT_ID('draderel_vUnhandledWawiVersionUpdate') IS NOT NULL DROP VIEW draderel_vUnhandledWawiVersionUpdate;
IF OBJECT_ID('vWaitingTasks') IS NOT NULL DROP VIEW vWaitingTasks;

IF OBJECT_ID('draderel_fSplitIds') IS NOT NULL DROP FUNCTION draderel_fSplitIds;
