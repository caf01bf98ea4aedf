-- Drops what draderelView, unicornProcedure and draderelTrigger create (and the old trAddVariantArtikelToQueue),
-- never a table, so that the next run of those scripts creates them anew. One batch, no GO.
IF OBJECT_ID('vEinstellungen') IS NOT NULL DROP VIEW vEinstellungen;
IF OBJECT_ID('vSonderpreisDatum') IS NOT NULL DROP VIEW vSonderpreisDatum;
IF OBJECT_ID('vMostErrors') IS NOT NULL DROP VIEW vMostErrors;
IF OBJECT_ID('vWaitingTasks') IS NOT NULL DROP VIEW vWaitingTasks;
IF OBJECT_ID('draderel_spMonitorActvity') IS NOT NULL DROP PROCEDURE draderel_spMonitorActvity;
IF OBJECT_ID('draderel_spDeleteOldMonitor') IS NOT NULL DROP PROCEDURE draderel_spDeleteOldMonitor;
IF OBJECT_ID('draderel_spDeleteOldLabels') IS NOT NULL DROP PROCEDURE draderel_spDeleteOldLabels;
IF OBJECT_ID('draderel_spSetModScheduled') IS NOT NULL DROP PROCEDURE draderel_spSetModScheduled;
IF OBJECT_ID('draderel_spSetArtikelMod') IS NOT NULL DROP PROCEDURE draderel_spSetArtikelMod;
IF OBJECT_ID('draderel_spSetArtikelModVariants') IS NOT NULL DROP PROCEDURE draderel_spSetArtikelModVariants;
IF OBJECT_ID('draderel_spReScheduleArtikel') IS NOT NULL DROP PROCEDURE draderel_spReScheduleArtikel;
IF OBJECT_ID('draderel_spReScheduleKategorie') IS NOT NULL DROP PROCEDURE draderel_spReScheduleKategorie;
IF OBJECT_ID('draderel_spReScheduleVariant') IS NOT NULL DROP PROCEDURE draderel_spReScheduleVariant;
IF OBJECT_ID('draderel_spReScheduleOldArtikel') IS NOT NULL DROP PROCEDURE draderel_spReScheduleOldArtikel;
IF OBJECT_ID('draderel_spReScheduleOldVariant') IS NOT NULL DROP PROCEDURE draderel_spReScheduleOldVariant;
IF OBJECT_ID('draderel_spClearOldEntries') IS NOT NULL DROP PROCEDURE draderel_spClearOldEntries;
IF OBJECT_ID('draderel_spShrinkDatabase') IS NOT NULL DROP PROCEDURE draderel_spShrinkDatabase;
IF OBJECT_ID('draderel_spOptimizeDatabase') IS NOT NULL DROP PROCEDURE draderel_spOptimizeDatabase;
IF OBJECT_ID('trDeleteOnArtikel') IS NOT NULL DROP TRIGGER trDeleteOnArtikel;
IF OBJECT_ID('trAddDeletedArtikelToList') IS NOT NULL DROP TRIGGER trAddDeletedArtikelToList;
IF OBJECT_ID('trAddDeletedVariantToList') IS NOT NULL DROP TRIGGER trAddDeletedVariantToList;
IF OBJECT_ID('trAddDeletedArtikelToQueue') IS NOT NULL DROP TRIGGER trAddDeletedArtikelToQueue;
IF OBJECT_ID('trAddDeletedVariantToQueue') IS NOT NULL DROP TRIGGER trAddDeletedVariantToQueue;
IF OBJECT_ID('trAddDeletedKategorieToQueue') IS NOT NULL DROP TRIGGER trAddDeletedKategorieToQueue;
IF OBJECT_ID('trAddVariantArtikelToQueue') IS NOT NULL DROP TRIGGER trAddVariantArtikelToQueue;
