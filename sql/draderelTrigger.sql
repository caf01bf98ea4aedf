-- DRADEREL triggers that fill tDeletedObjects and tDeletionQueue and keep the dependants of tArtikel in step, as
-- the version statements of 2.1.0.32 in 014 UpdateQueries.cs define them. One batch, no GO: each is created once
-- through EXEC; draderelClear drops them so that the next run creates them anew.

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trDeleteOnArtikel')
EXEC('CREATE TRIGGER trDeleteOnArtikel on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kPk INT
                            DECLARE @kShopId INT
                            DECLARE @cType VARCHAR(50)

                            DECLARE del8 CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kWawiArtId, deleted.kShopId, deleted.cType FROM deleted

                            OPEN del8
                            FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                    IF(@cType = ''Artikel'')
                                        BEGIN
                                            IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType = ''Artikel'')
                                                BEGIN
                                                    DELETE FROM tArtikel              WHERE kWawiArtId = @kPk AND kShopId = @kShopId AND cType != @cType
                                                    DELETE FROM tMapping              WHERE kArtId     = @kPk AND kShopId = @kShopId
                                                    DELETE FROM tArtikelbeschreibung  WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                                    DELETE FROM tVariant              WHERE kWawiArtId = @kPk AND kShopId = @kShopId
                                                END
                                        END
                                    FETCH NEXT FROM del8 INTO @kPk, @kShopId, @cType
                                    END

                            CLOSE del8
                            DEALLOCATE del8');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trAddDeletedArtikelToList')
EXEC('CREATE TRIGGER trAddDeletedArtikelToList on tArtikel
                        FOR DELETE
                        AS
                            DECLARE @kShopId INT
                            DECLARE @bPlayground BIT
                            DECLARE @kWawiArtId INT
                            DECLARE @kSubWawiArtId INT

                            DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId FROM deleted WHERE deleted.cType = ''Artikel''

                            OPEN ins
                            FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                        IF NOT EXISTS (SELECT * FROM tArtikel WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = ''Artikel'')
                                            BEGIN
                                                BEGIN TRY
                                                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, ''Artikel'', @kWawiArtId, @kSubWawiArtId, GETDATE() )
                                                END TRY
                                                BEGIN CATCH
                                                END CATCH
                                            END
                                        FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId
                                    END

                            CLOSE ins
                            DEALLOCATE ins');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trAddDeletedVariantToList')
EXEC('CREATE TRIGGER trAddDeletedVariantToList on tVariant
                        FOR DELETE
                        AS
                            DECLARE @kShopId INT
                            DECLARE @bPlayground BIT
                            DECLARE @kWawiArtId INT
                            DECLARE @kSubWawiArtId INT
                            DECLARE @kSubSubWawiArtId INT

                            DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT deleted.kShopId, deleted.bPlayground, deleted.kWawiArtId, deleted.kSubWawiArtId, deleted.kSubSubWawiArtId FROM deleted WHERE deleted.cType = ''VakoArtikel''

                            OPEN ins
                            FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                        IF NOT EXISTS (SELECT * FROM tVariant WHERE kWawiArtId = @kWawiArtId AND kShopId = @kShopId AND cType = ''VakoArtikel'' AND kSubWawiArtId = @kSubWawiArtId)
                                            BEGIN
                                                BEGIN TRY
                                                    INSERT INTO tDeletedObjects (kShopId, bPlayground, cType, kWawiArtId, kSubWawiArtId, kSubSubWawiArtId, dDeletionDate) VALUES (@kShopId, @bPlayground, ''VakoArtikel'', @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId, GETDATE())
                                                END TRY
                                                BEGIN CATCH
                                                END CATCH
                                            END
                                        FETCH NEXT FROM ins INTO @kShopId, @bPlayground, @kWawiArtId, @kSubWawiArtId, @kSubSubWawiArtId
                                    END

                            CLOSE ins
                            DEALLOCATE ins');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trAddDeletedArtikelToQueue')
EXEC('CREATE TRIGGER trAddDeletedArtikelToQueue on tArtikel
                            FOR UPDATE
                            AS
                                DECLARE @kShopId INT
                                DECLARE @cType AS VARCHAR(50)
                                DECLARE @kWawiArtId INT
                                DECLARE @kSubWawiArtId INT
                                DECLARE @cShopArtId AS VARCHAR(255)

                                DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = ''Artikel'' AND inserted.cStatus = ''Scheduled'' AND (inserted.cAction = ''Del'' OR inserted.cAction = ''Inactive'')

                                OPEN ins
                                FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId

                                    WHILE (@@FETCH_STATUS = 0)
                                        BEGIN
                                            BEGIN TRY
                                                IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
                                                    BEGIN
                                                        INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE())
                                                    END
                                            END TRY
                                            BEGIN CATCH
                                            END CATCH
                                        FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
                                        END

                                CLOSE ins
                                DEALLOCATE ins');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trAddDeletedVariantToQueue')
EXEC('CREATE TRIGGER trAddDeletedVariantToQueue on tVariant
                        FOR UPDATE
                        AS
                            DECLARE @kShopId INT
                            DECLARE @cType AS VARCHAR(50)
                            DECLARE @kWawiArtId INT
                            DECLARE @kSubWawiArtId INT
                            DECLARE @cShopArtId AS VARCHAR(255)

                            DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiArtId, inserted.kSubWawiArtId, inserted.cShopArtId FROM inserted WHERE inserted.cType = ''VakoArtikel'' AND inserted.cStatus = ''Scheduled'' AND (inserted.cAction = ''Del'' OR inserted.cAction = ''Inactive'')

                            OPEN ins
                            FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                        BEGIN TRY
                                            IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiArtId AND kSubWawiId = @kSubWawiArtId))
                                                BEGIN
                                                    INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, kSubWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId, GETDATE())
                                                END
                                        END TRY
                                        BEGIN CATCH
                                        END CATCH
                                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiArtId, @kSubWawiArtId, @cShopArtId
                                    END

                            CLOSE ins
                            DEALLOCATE ins');

IF NOT EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'trAddDeletedKategorieToQueue')
EXEC('CREATE TRIGGER trAddDeletedKategorieToQueue on tKategorie
                        FOR UPDATE
                        AS
                            DECLARE @kShopId INT
                            DECLARE @cType AS VARCHAR(50)
                            DECLARE @kWawiKatId INT
                            DECLARE @cShopKatId AS VARCHAR(255)

                            DECLARE ins CURSOR READ_ONLY FAST_FORWARD FOR SELECT inserted.kShopId, inserted.cType, inserted.kWawiKatId, inserted.cShopKatId FROM inserted WHERE inserted.cType = ''Kategorie'' AND inserted.cStatus = ''Scheduled'' AND (inserted.cAction = ''Del'' OR inserted.cAction = ''Inactive'')

                            OPEN ins
                            FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId

                                WHILE (@@FETCH_STATUS = 0)
                                    BEGIN
                                        BEGIN TRY
                                            IF (NOT EXISTS (SELECT * FROM tDeletionQueue WHERE kShopId = @kShopId AND cType = @cType AND kWawiId = @kWawiKatId))
                                                BEGIN
                                                    INSERT INTO tDeletionQueue (kShopId, cType, kWawiId, cShopId, dAddedToQueue) VALUES (@kShopId, @cType, @kWawiKatId, @cShopKatId, GETDATE())
                                                END
                                        END TRY
                                        BEGIN CATCH
                                        END CATCH
                                    FETCH NEXT FROM ins INTO @kShopId, @cType, @kWawiKatId, @cShopKatId
                                    END

                            CLOSE ins
                            DEALLOCATE ins');
