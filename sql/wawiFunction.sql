-- wawiFunction: helpers for the procedures of wawiProcedure, in the JTL-Wawi database (one batch, no GO, created only
-- when missing). The code calls no Wawi function itself.

-- The ids of a list such as '1, 2, 3' (the form the code sends to the ...Multi... procedures), one row each;
-- empty pieces are skipped.
IF OBJECT_ID('draderel_fSplitIds') IS NULL
EXEC('
CREATE FUNCTION draderel_fSplitIds (@cList VARCHAR(MAX))
RETURNS @ids TABLE (kId BIGINT)
AS
BEGIN
	DECLARE @nPos INT
	DECLARE @cId VARCHAR(50)
	SET @cList = ISNULL(@cList, '''') + '',''
	SET @nPos = CHARINDEX('','', @cList)
	WHILE @nPos > 0
	BEGIN
		SET @cId = LTRIM(RTRIM(LEFT(@cList, @nPos - 1)))
		IF @cId <> ''''
			INSERT INTO @ids (kId) VALUES (CAST(@cId AS BIGINT))
		SET @cList = SUBSTRING(@cList, @nPos + 1, LEN(@cList))
		SET @nPos = CHARINDEX('','', @cList)
	END
	RETURN
END
');
