-- DRADEREL views, read through the View classes of 014 (Database/Views). One batch, no GO: each view is created
-- once through EXEC; draderelClear drops them so that the next run creates them anew.
IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'vEinstellungen')
EXEC('CREATE VIEW vEinstellungen AS SELECT kId, cGroup, cKey, cValue FROM tEinstellungen');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'vSonderpreisDatum')
EXEC('CREATE VIEW vSonderpreisDatum AS SELECT * FROM tArtikel WHERE dLatestNextCheck IS NOT NULL AND dLatestNextCheck <= GETDATE() AND (cStatus IS NULL OR cStatus NOT IN (''Scheduled'', ''InProgress''))');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'vMostErrors')
EXEC('CREATE VIEW vMostErrors AS SELECT kShopId, cMessage, COUNT(*) AS nRecords FROM tArtikel WHERE cMessage IS NOT NULL AND cMessage <> '''' GROUP BY kShopId, cMessage');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'vWaitingTasks')
EXEC('CREATE VIEW vWaitingTasks AS SELECT session_id, wait_type, wait_duration_ms FROM sys.dm_os_waiting_tasks');
