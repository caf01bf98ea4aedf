using System;

namespace Draderel.Wawi.JTL.Trigger
{
    /// <summary>
    /// Holds the trigger source as a string, which is run as a statement when the trigger is
    /// created.
    /// </summary>
    public static class Wawi
    {
        /// <summary>
        /// After every update of tShop, puts the connector's own entry back to its fixed values.
        /// Only rows whose old API key was 'draderel' and whose nTyp was 3 are handled. A cursor
        /// walks DELETED, so updates that touch several rows are all covered. Each field is written
        /// only when it differs, so a repeated firing caused by these UPDATEs finds nothing to
        /// change and stops. With ANSI_NULLS ON, a NULL new value makes the != test unknown, so
        /// that field is left as it is. The user name is restored only when the old one contained
        /// CHANGE and the new one does not. The entry is always set back to nGesperrt = 1.
        /// </summary>
        public static String trShop = @"
            CREATE TRIGGER dbo.draderel_trShop
                ON dbo.tShop
                AFTER UPDATE
                AS 
	            SET NOCOUNT ON;
	            SET ANSI_NULLS ON;
	            SET ANSI_NULL_DFLT_ON ON;
	            SET ANSI_PADDING ON;
	            SET CONCAT_NULL_YIELDS_NULL ON;
	            SET XACT_ABORT OFF;
	            BEGIN 

		            IF((SELECT COUNT(1) FROM DELETED) = 0)
		            BEGIN
			            RETURN;
		            END;

		            DECLARE @kShop INT
    	            DECLARE @cAPIKeyOld AS VARCHAR(64)
		            DECLARE @cAPIKeyNew AS VARCHAR(64)
		            DECLARE @cServerWebNew AS VARCHAR(255)
		            DECLARE @cBenutzerWebOld AS VARCHAR(32)		
		            DECLARE @cBenutzerWebNew AS VARCHAR(32)
		            DECLARE @cPasswortWebNew AS VARCHAR(255)
		            DECLARE @nGesperrtNew AS TINYINT
		            DECLARE @nTyp TINYINT

		            DECLARE shopRow CURSOR READ_ONLY FAST_FORWARD FOR SELECT DELETED.kShop, DELETED.cAPIKey, DELETED.cBenutzerWeb, DELETED.nTyp FROM DELETED
    	            OPEN shopRow
    						
    		            FETCH NEXT FROM shopRow INTO @kShop, @cAPIKeyOld, @cBenutzerWebOld, @nTyp
    		            WHILE (@@FETCH_STATUS = 0) 						
    			            BEGIN
                                IF(@cAPIKeyOld = 'draderel' AND @nTyp = 3)
					            BEGIN
						
						            SELECT @cAPIKeyNew = dbo.tShop.cAPIKey, 
							               @cServerWebNew = dbo.tShop.cServerWeb,
							               @cBenutzerWebNew = dbo.tShop.cBenutzerWeb,
							               @cPasswortWebNew = dbo.tShop.cPasswortWeb,
							               @nGesperrtNew = dbo.tShop.nGesperrt
						            FROM dbo.tShop WHERE dbo.tShop.kShop = @kShop 

						            IF(@cAPIKeyNew != 'draderel')
						            BEGIN
							            UPDATE dbo.tShop SET dbo.tShop.cAPIKey = 'draderel' WHERE dbo.tShop.kShop = @kShop;
						            END

						            IF(@cServerWebNew != 'draderel')
						            BEGIN
							            UPDATE dbo.tShop SET dbo.tShop.cServerWeb = 'draderel' WHERE dbo.tShop.kShop = @kShop;
						            END

						            IF(@cBenutzerWebOld LIKE '%CHANGE%' AND @cBenutzerWebNew NOT LIKE '%CHANGE%')
						            BEGIN
							            UPDATE dbo.tShop SET dbo.tShop.cBenutzerWeb = @cBenutzerWebOld WHERE dbo.tShop.kShop = @kShop;
						            END

						            IF(@cPasswortWebNew != 'draderel')
						            BEGIN
							            UPDATE dbo.tShop SET dbo.tShop.cPasswortWeb = 'draderel' WHERE dbo.tShop.kShop = @kShop;
						            END

						            IF(@nGesperrtNew != 1)
						            BEGIN
							            UPDATE dbo.tShop SET dbo.tShop.nGesperrt = 1 WHERE dbo.tShop.kShop = @kShop;
						            END

					            END                             		
					            FETCH NEXT FROM shopRow INTO @kShop, @cAPIKeyOld, @cBenutzerWebOld, @nTyp      
    			            END 				
    	            CLOSE shopRow
                    DEALLOCATE shopRow
				
	            END";
    }
}
