-- A merge-published database (publication named after it) with a large attachment table, for tests.
CREATE TABLE TM_TASK (TSK_ID int NOT NULL, TSK_CODE nvarchar(20) NULL);
CREATE TABLE TM_TASK_NOTE (TNO_ID int NOT NULL, TSK_ID int NOT NULL);
CREATE TABLE TM_ATTACHMENT (ATT_ID int NOT NULL, ATT_DATA nvarchar(max) NULL);
INSERT INTO TM_TASK_NOTE (TNO_ID, TSK_ID) VALUES (1, 1);
INSERT INTO TM_TASK_NOTE (TNO_ID, TSK_ID) VALUES (2, 1);
DECLARE @data nvarchar(max) = N'0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef';
SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data;
SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data; SET @data += @data;
INSERT INTO TM_ATTACHMENT (ATT_ID, ATT_DATA) VALUES (1, @data);
INSERT INTO TM_ATTACHMENT (ATT_ID, ATT_DATA) VALUES (2, @data);
EXEC sp_addmergepublication @publication = N'Published', @alt_snapshot_folder = N'\\files\snapshots';
EXEC sp_addmergearticle @publication = N'Published', @article = N'TM_TASK', @source_object = N'TM_TASK', @schema_option = 0x0000000008035FD1,
    @subset_filterclause = N'TSK_CODE = ''Open''', @identityrangemanagementoption = N'manual', @processing_order = 1;
EXEC sp_addmergearticle @publication = N'Published', @article = N'TM_TASK_NOTE', @source_object = N'TM_TASK_NOTE', @subscriber_upload_options = 2,
    @identityrangemanagementoption = N'auto';
EXEC sp_addmergefilter @publication = N'Published', @article = N'TM_TASK_NOTE', @filtername = N'TM_TASK_NOTE_TM_TASK', @join_articlename = N'TM_TASK',
    @join_filterclause = N'TM_TASK.TSK_ID = TM_TASK_NOTE.TSK_ID', @join_unique_key = 1, @filter_type = 1;
GO
CREATE PROCEDURE TK_TM_PUBLICATION_ARTICLE_CREATE @publicationName nvarchar(255) AS RETURN
GO
CREATE PROCEDURE TK_TM_PUBLICATION_CREATE @SNAPSHOT_LOCATION nvarchar(255) AS
EXEC sp_addmergepublication @publication = N'Published', @alt_snapshot_folder = @SNAPSHOT_LOCATION;
EXEC TK_TM_PUBLICATION_ARTICLE_CREATE @publicationName = N'Published';
GO
CREATE PROCEDURE TK_TM_TASK_NOTE_PURGE AS DELETE FROM TM_TASK_NOTE;
GO
