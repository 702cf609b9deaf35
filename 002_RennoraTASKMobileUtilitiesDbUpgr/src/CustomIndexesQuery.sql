-- Every index of the database's user tables that is neither a primary key nor a unique constraint:
-- its name and the CREATE INDEX statement that makes it again.
SELECT
    i.name AS IndexName,
    'CREATE ' + CASE WHEN i.is_unique = 1 THEN 'UNIQUE ' ELSE '' END + i.type_desc + ' INDEX ' + QUOTENAME(i.name)
    + ' ON ' + QUOTENAME(s.name) + '.' + QUOTENAME(t.name) + ' ('
    + STUFF((SELECT ', ' + QUOTENAME(c.name) + CASE WHEN ic.is_descending_key = 1 THEN ' DESC' ELSE ' ASC' END
             FROM sys.index_columns ic
             INNER JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
             WHERE ic.object_id = i.object_id AND ic.index_id = i.index_id AND ic.is_included_column = 0
             ORDER BY ic.key_ordinal
             FOR XML PATH('')), 1, 2, '') + ')'
    + ISNULL(' INCLUDE (' + STUFF((SELECT ', ' + QUOTENAME(c.name)
             FROM sys.index_columns ic
             INNER JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
             WHERE ic.object_id = i.object_id AND ic.index_id = i.index_id AND ic.is_included_column = 1
             ORDER BY ic.index_column_id
             FOR XML PATH('')), 1, 2, '') + ')', '')
    + CASE WHEN i.has_filter = 1 THEN ' WHERE ' + i.filter_definition ELSE '' END AS IndexScript
FROM sys.indexes i
INNER JOIN sys.tables t ON t.object_id = i.object_id
INNER JOIN sys.schemas s ON s.schema_id = t.schema_id
WHERE i.type > 0
  AND i.is_primary_key = 0
  AND i.is_unique_constraint = 0
  AND i.is_hypothetical = 0
  AND t.is_ms_shipped = 0
ORDER BY t.name, i.name
