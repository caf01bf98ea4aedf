-- DRADEREL procedures, called by 014 Database/Unicorn (Procedures/Unicorn.cs, UArtikel, UVariant, UKategorie, UMonitor,
-- ULabel) with BIGINT and NVARCHAR parameters. One batch, no GO: each is created once through EXEC; draderelClear
-- drops them so that the next run creates them anew.
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spMonitorActvity')
EXEC('CREATE PROCEDURE draderel_spMonitorActvity @ShopId BIGINT AS
    INSERT INTO tMonitor (kShopId, kCount, dDatetime)
    SELECT @ShopId, COUNT(*), GETDATE() FROM tArtikel WHERE kShopId = @ShopId AND cStatus = ''Scheduled''');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spDeleteOldMonitor')
EXEC('CREATE PROCEDURE draderel_spDeleteOldMonitor AS
    DELETE FROM tMonitor WHERE dDatetime IS NULL OR dDatetime < DATEADD(day, -30, GETDATE())');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spDeleteOldLabels')
EXEC('CREATE PROCEDURE draderel_spDeleteOldLabels AS
    DELETE FROM tLabel WHERE (dDateTime IS NULL OR dDateTime < DATEADD(day, -30, GETDATE())) AND ISNULL(bInProcess, 0) = 0');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetModScheduled')
EXEC('CREATE PROCEDURE draderel_spSetModScheduled @Type NVARCHAR(50), @WawiId BIGINT, @ShopId BIGINT AS
    UPDATE tArtikel
    SET cAction = CASE WHEN ISNULL(cAction, ''None'') IN (''None'', ''Add'') AND ISNULL(cStatus, '''') <> ''Uploaded'' THEN ''Add'' ELSE ''Mod'' END,
        cStatus = ''Scheduled'', cScheduledReason = ''draderel_spSetModScheduled''
    WHERE kShopId = @ShopId AND cType = @Type AND (@WawiId = 0 OR kWawiArtId = @WawiId)
        AND ISNULL(cStatus, '''') <> ''InProgress'' AND ISNULL(cAction, '''') NOT IN (''Del'', ''Inactive'')');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetArtikelMod')
EXEC('CREATE PROCEDURE draderel_spSetArtikelMod @ShopId BIGINT AS
    UPDATE o SET o.cAction = ''Mod'', o.cStatus = ''Scheduled'', o.cScheduledReason = ''draderel_spSetArtikelMod''
    FROM tArtikel o
    INNER JOIN tArtikel a ON a.kShopId = o.kShopId AND a.kWawiArtId = o.kWawiArtId AND ISNULL(a.bPlayground, 0) = ISNULL(o.bPlayground, 0)
    WHERE o.kShopId = @ShopId AND o.cType NOT IN (''Artikel'', ''Kategorie'') AND a.cType = ''Artikel''
        AND a.cAction = ''Mod'' AND a.cStatus = ''Scheduled''
        AND ISNULL(o.cStatus, '''') NOT IN (''Scheduled'', ''InProgress'') AND ISNULL(o.cAction, '''') NOT IN (''Del'', ''Inactive'')');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spSetArtikelModVariants')
EXEC('CREATE PROCEDURE draderel_spSetArtikelModVariants @ShopId BIGINT AS
    UPDATE v SET v.cAction = ''Mod'', v.cStatus = ''Scheduled'', v.cScheduledReason = ''draderel_spSetArtikelModVariants''
    FROM tVariant v
    INNER JOIN tArtikel a ON a.kShopId = v.kShopId AND a.kWawiArtId = v.kWawiArtId AND ISNULL(a.bPlayground, 0) = ISNULL(v.bPlayground, 0)
    WHERE v.kShopId = @ShopId AND a.cType = ''Artikel'' AND a.cAction = ''Mod'' AND a.cStatus = ''Scheduled''
        AND ISNULL(v.cStatus, '''') NOT IN (''Scheduled'', ''InProgress'') AND ISNULL(v.cAction, '''') NOT IN (''Del'', ''Inactive'')');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spReScheduleArtikel')
EXEC('CREATE PROCEDURE draderel_spReScheduleArtikel AS
    UPDATE tArtikel SET cStatus = ''Scheduled'', cScheduledReason = ''draderel_spReScheduleArtikel'' WHERE cStatus = ''InProgress''');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spReScheduleKategorie')
EXEC('CREATE PROCEDURE draderel_spReScheduleKategorie AS
    UPDATE tKategorie SET cStatus = ''Scheduled'', cScheduledReason = ''draderel_spReScheduleKategorie'' WHERE cStatus = ''InProgress''');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spReScheduleVariant')
EXEC('CREATE PROCEDURE draderel_spReScheduleVariant AS
    UPDATE tVariant SET cStatus = ''Scheduled'', cScheduledReason = ''draderel_spReScheduleVariant'' WHERE cStatus = ''InProgress''');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spReScheduleOldArtikel')
EXEC('CREATE PROCEDURE draderel_spReScheduleOldArtikel AS
    UPDATE tArtikel SET cAction = ''Mod'', cStatus = ''Scheduled'', cScheduledReason = ''draderel_spReScheduleOldArtikel''
    WHERE cType = ''Artikel'' AND cStatus = ''Uploaded'' AND ISNULL(cAction, '''') NOT IN (''Del'', ''Inactive'')
        AND (dLastCheck IS NULL OR dLastCheck < DATEADD(day, -7, GETDATE())) AND (dSuppressUntil IS NULL OR dSuppressUntil < GETDATE())');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spReScheduleOldVariant')
EXEC('CREATE PROCEDURE draderel_spReScheduleOldVariant AS
    UPDATE tVariant SET cAction = ''Mod'', cStatus = ''Scheduled'', cScheduledReason = ''draderel_spReScheduleOldVariant''
    WHERE cStatus = ''Uploaded'' AND ISNULL(cAction, '''') NOT IN (''Del'', ''Inactive'')
        AND (dLastCheck IS NULL OR dLastCheck < DATEADD(day, -7, GETDATE())) AND (dSuppressUntil IS NULL OR dSuppressUntil < GETDATE())');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spClearOldEntries')
EXEC('CREATE PROCEDURE draderel_spClearOldEntries @ShopId BIGINT AS
    DELETE FROM tDeletedObjects WHERE kShopId = @ShopId AND dDeletionDate < DATEADD(day, -1, GETDATE())
    DELETE FROM tMonitor WHERE kShopId = @ShopId AND dDatetime < DATEADD(day, -30, GETDATE())');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spShrinkDatabase')
EXEC('CREATE PROCEDURE draderel_spShrinkDatabase @Mandant NVARCHAR(128), @Speicherort NVARCHAR(260) AS
    DECLARE @sql NVARCHAR(400)
    SET @sql = N''DBCC SHRINKDATABASE ('' + QUOTENAME(@Mandant) + N'')''
    EXEC (@sql)');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_spOptimizeDatabase')
EXEC('CREATE PROCEDURE draderel_spOptimizeDatabase @RecoveryMode BIGINT AS
    DECLARE @sql NVARCHAR(600)
    DECLARE @table NVARCHAR(300)
    SET @sql = N''ALTER DATABASE '' + QUOTENAME(DB_NAME()) + N'' SET RECOVERY ''
        + CASE @RecoveryMode WHEN 1 THEN N''FULL'' WHEN 2 THEN N''BULK_LOGGED'' ELSE N''SIMPLE'' END
    EXEC (@sql)
    DECLARE tables CURSOR LOCAL FAST_FORWARD FOR
        SELECT QUOTENAME(SCHEMA_NAME(t.schema_id)) + N''.'' + QUOTENAME(t.name) FROM sys.tables t
        WHERE EXISTS (SELECT * FROM sys.indexes i WHERE i.object_id = t.object_id AND i.index_id > 0)
    OPEN tables
    FETCH NEXT FROM tables INTO @table
    WHILE @@FETCH_STATUS = 0
    BEGIN
        SET @sql = N''ALTER INDEX ALL ON '' + @table + N'' REBUILD''
        EXEC (@sql)
        FETCH NEXT FROM tables INTO @table
    END
    CLOSE tables
    DEALLOCATE tables
    EXEC sp_updatestats');
